/*
 * Makes the conveyor editor available to the CoDeSys view framework. It reports the editor's name,
 * description and icons from resources, accepts object types that implement IConveyorObject, and
 * returns a new ConveyorEditor on each Create call.
 */
using Zallevia.Robotics.Resources;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Views;
using System;
using System.Drawing;

namespace Zallevia.Robotics.Conveyor
{
    [TypeGuid(ClassGuid)]
    public class ConveyorEditorFactory : IModelessEditorViewFactory
    {
        public const string ClassGuid = "{B58D1A96-DA7A-4756-A269-BA151A2F6338}";

        #region IEditorFactory Members

        public string Name
        {
            get { return Resources.Resources.ConveyorEditorName; }
        }

        public string Description
        {
            get { return Resources.Resources.ConveyorEditorDescription; }
        }

        public Icon SmallIcon
        {
            get { return Resources.Resources.conveyor; }
        }

        public Icon LargeIcon
        {
            get { return Resources.Resources.conveyor; }
        }

        #endregion IEditorFactory Members

        #region IDeviceEditorFactory Members

        public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
        {
            // Embedded object types are ignored, so only the main type decides; any class
            // implementing IConveyorObject qualifies.
            return typeof(IConveyorObject).IsAssignableFrom(objectType);
        }

        public IEditorView Create() => new ConveyorEditor();

        #endregion IDeviceEditorFactory Members
    }
}
