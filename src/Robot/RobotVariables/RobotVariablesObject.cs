/*
 * Defines the robot variables object, a stored text of variables that may sit only directly under
 * a robot object handle. At most one can exist per handle, because AcceptsParent rejects a parent
 * that already has an IRobotVariablesObject child. The object cannot be renamed or hold children,
 * and names are checked with Common.IsValidName.
 */
using System;
using System.Runtime.InteropServices;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Compiler;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.ObjectManagerUtilities;
using Zallevia.Robotics.Robot.RobotObjectHandle;
using Zallevia.Robotics.FTLValidation;

namespace Zallevia.Robotics.Robot.RobotVariables
{
    [TypeGuid("{797A3462-A3FC-4DA0-9B46-5D472C2CCF68}")]
    [StorageVersion("1.2.0.0")]
    public class RobotVariablesObject : GenericValidationObjectBase, IRobotVariablesObject
    {
        /// <summary>
        /// Serialized under the key "RobotVariables"; stored data lacking the field loads as an
        /// empty string, and duplication copies the value.
        /// </summary>
        [DefaultSerialization("RobotVariables")]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue("")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        public string RobotVariables { get; set; } = string.Empty;

        public static readonly string DefaultName = "GlobalVariables";

        protected override string GetDefaultName()
        {
            // An unnamed or detached object falls back to "GlobalVariables".
            if (string.IsNullOrEmpty(this.MetaObject?.Name))
                return DefaultName;
            
            return this.MetaObject?.Name;
        }

        public override bool CanRename => false;
        protected override bool IsValidParent(IObject parentObject) => parentObject is IRobotObjectHandle;
        protected override bool IsValidChild(Type childObjectType) => false;

        public override bool CheckName(string stName)
        {
            return IsValidName(stName);
        }

        private bool IsValidName(string name)
        {
            return Common.IsValidName(name, out _);
        }

        private static bool _IsValidParent(IObject parentObject) => parentObject is IRobotObjectHandle;

        /// <summary>
        /// Unlike IsValidParent, which checks only the parent type, this also requires the parent
        /// to have no robot variables child yet.
        /// </summary>
        public static bool AcceptsParent(IObject parentObject)
        {
            return _IsValidParent(parentObject) &&
                   APEnvironment.ObjectMgrUtilities.GetChildObjectCount(parentObject, typeof(IRobotVariablesObject)) == 0;
        }
    }
}
