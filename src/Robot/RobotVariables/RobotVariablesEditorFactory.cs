/*
 * Registers the modeless editor for robot variables objects: it accepts any object type that
 * implements IRobotVariablesObject, ignoring embedded types, and returns a new
 * RobotVariablesEditor on each Create call.
 */
using System;
using System.Drawing;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Views;
using Zallevia.Robotics.Resources;

namespace Zallevia.Robotics.Robot.RobotVariables
{
    [TypeGuid("{6E7C2045-64D7-432C-80DB-5EB2EECF95DA}")]
    public class RobotVariablesEditorFactory : IModelessEditorViewFactory
    {
        public string Name => Resources.Resources.RobotVariablesEditorName;
        public string Description => Resources.Resources.RobotVariablesEditorDescription;
        public Icon SmallIcon => Resources.Resources.ftl_variables;
        public Icon LargeIcon => Resources.Resources.ftl_variables;

        public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
        {
            // Types deriving from or implementing IRobotVariablesObject also match, since
            // IsAssignableFrom checks the whole type hierarchy.
            return typeof(IRobotVariablesObject).IsAssignableFrom(objectType);
        }

        public IEditorView Create() => new RobotVariablesEditor();
    }
}
