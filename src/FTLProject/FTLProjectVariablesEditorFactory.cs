/*
 * Tells the host which editor opens project-variables objects. AcceptsObjectType admits any type
 * that implements IFTLProjectVariablesObject, and Create builds a new FTLProjectVariablesEditor on
 * each call. The name, description and icons all come from the resource set.
 */
#pragma warning restore CS1591
#region Notes

#region using

using System;
using System.Drawing;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Views;
using Zallevia.Robotics.Resources;
using _3S.CoDeSys.Core;

#endregion

#endregion

namespace Zallevia.Robotics.FTLProject
{
    [TypeGuid("{0928FB2C-9620-46BD-9266-3C8702ADCF43}")]
    public class FTLProjectVariablesEditorFactory: IModelessEditorViewFactory
    {
        #region public members

        public string Name => Resources.Resources.FTLProjectVariablesEditorName;

        public string Description => Resources.Resources.FTLProjectVariablesEditorDescription;

        public Icon SmallIcon
        {
            get { return Resources.Resources.ftl_variables; }
        }

        public Icon LargeIcon
        {
            // Both icon properties return the same resource, so callers get identical small and
            // large icons.
            get
            {
                //zumindest die "kleine" variante des icons kann man einfügen... ;)...
                return Resources.Resources.ftl_variables;
            }
        }


        #endregion  public members

        #region IObjectEditorFactory member method

        public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
        {
            // embeddedObjectTypes is ignored. Subclasses and other implementers of the interface
            // also match.
            return typeof(IFTLProjectVariablesObject).IsAssignableFrom(objectType);
        }

        public IEditorView Create()
        {
            return new FTLProjectVariablesEditor();
        }

        #endregion IObjectEditorFactory member method
    }
}
