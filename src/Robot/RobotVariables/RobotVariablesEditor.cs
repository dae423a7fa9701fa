/*
 * Reuses the FTL project variables editor for the robot variables object, overriding only the
 * caption, the description and the hooks that read and write the variables text.
 */
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using Zallevia.Robotics.FTLProject;

namespace Zallevia.Robotics.Robot.RobotVariables
{
    /// <summary>
    /// The FTL variables editor, editing the robot variables of a robot's GlobalVariables object.
    /// </summary>
    [TypeGuidAttribute("{1941EBB6-2AC2-4C67-98C6-C3152957B002}")]
    public class RobotVariablesEditor : FTLProjectVariablesEditor
    {
        public override string Caption => RobotVariablesObject.DefaultName;

        public override string Description => RobotVariablesObject.DefaultName;

        /// <summary>
        /// An object that is not a robot variables object reads as null, and WriteVariables below
        /// leaves such an object unchanged.
        /// </summary>
        protected override string ReadVariables(IObject variables) => (variables as IRobotVariablesObject)?.RobotVariables;

        protected override void WriteVariables(IObject variables, string text)
        {
            if (variables is IRobotVariablesObject robotVariables)
                robotVariables.RobotVariables = text;
        }
    }
}
