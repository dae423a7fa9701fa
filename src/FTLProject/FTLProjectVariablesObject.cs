/*
 * Describes the project variables object: a single block of variable text that belongs to a
 * project object, cannot be renamed and has no children. It is accepted only under a project that
 * has no variables object yet.
 */
using System;

using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;

using Zallevia.Robotics.FTLValidation;

namespace Zallevia.Robotics.FTLProject
{
    [TypeGuid("{F11AEEA9-86D2-48E2-A2CB-285051399E93}")]
    [StorageVersion("1.2.0.0")]
    public class FTLProjectVariablesObject : GenericValidationObjectBase, IFTLProjectVariablesObject
    {
        public override bool CanRename
        {
            get { return false; }
        }

        public override bool CheckName(string stName)
        {
            return IsValidName(stName);
        }

        protected override bool IsValidParent(IObject parentObject)
        {
            return _IsValidParent(parentObject);
        }

        protected override bool IsValidChild(Type childObjectType)
        {
            return false;
        }

        /// <summary>
        /// Unlike IsValidParent, which checks only the type, this also requires that the project
        /// has no variables child yet.
        /// </summary>
        public override bool AcceptsParentObject(IObject parentObject)
        {
            return AcceptsParent(parentObject);
        }

        /// <summary>
        /// Starts empty, and loads as empty when missing from storage.
        /// </summary>
        [DefaultSerialization("Variables")]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue("")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        public string Variables { get; set; } = "";

        private bool IsValidName(string name)
        {
            // A null name throws instead of returning false. Otherwise any name containing a
            // non-space character passes, so " Vars " is valid and "   " is not.
            if (name == null)
                throw new ArgumentNullException(Resources.Resources.Error_NoValidNameFor_Message + " " + nameof(FTLProjectVariablesObject) + " (stName)");

            return name.Trim().Length > 0;
        }

        private static bool _IsValidParent(IObject parentObject)
        {
            return parentObject is IFTLProjectObject;
        }

        public static bool AcceptsParent(IObject parentObject)
        {
            if (!_IsValidParent(parentObject))
                return false;

            return APEnvironment.ObjectMgrUtilities.GetChildObjectCount(parentObject, typeof(IFTLProjectVariablesObject)) == 0;
        }

        public static readonly string DefaultName = "Variables";

        protected override string GetDefaultName()
        {
            // Uses the meta object's name when it has one, and "Variables" otherwise.
            if (string.IsNullOrEmpty(MetaObject?.Name))
                return DefaultName;

            return MetaObject?.Name;
        }
    }
}
