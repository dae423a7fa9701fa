/*
 * Supplies the editor for FTL types objects: any object type assignable to IFTLTypes is accepted,
 * embedded types are ignored, and each Create call returns a new FTLTypesEditor.
 */
using System;
using System.Drawing;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Views;
using Zallevia.Robotics.FTLTypes.Interface;
using Zallevia.Robotics.Resources;

namespace Zallevia.Robotics.FTLTypes
{
    [TypeGuid("{2257ACCE-40F9-40D2-9ABA-32239E400866}")]
    public class FTLTypesEditorFactory : IModelessEditorViewFactory
    {
        public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes) =>
            typeof(IFTLTypes).IsAssignableFrom(objectType);
        public string Name => FTLTypesObject.DefaultName;

        public string Description => Resources.Resources.FTLTypesEditorFactory_Description + " " + Name;
   
        /// <summary>
        /// Each read builds a new 16 by 16 Icon, and LargeIcon reuses it.
        /// </summary>
        public Icon SmallIcon => new Icon(Resources.Resources.ftl_types, new Size(16, 16));

        public Icon LargeIcon => SmallIcon;

        public IEditorView Create() => new FTLTypesEditor();
    }
}
