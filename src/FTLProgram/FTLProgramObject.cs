/*
 * Describes a program object that stores two pieces of text, its variables and its statements,
 * which are saved with the object and deep-copied when it is duplicated. It can only be placed
 * under a project object holding fewer than Common.MAX_PROGRAMS programs. It never accepts
 * children.
 */
using System;

using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;

using Zallevia.Robotics.FTLValidation;

namespace Zallevia.Robotics.FTLProgram
{
    [TypeGuid("{B68A0EE9-FF3F-4CAE-976A-B518E9D6FF2E}")]
    [StorageVersion("1.2.0.0")]
    public class FTLProgramObject : GenericValidationObjectBase, IFTLProgramObject
    {
        /// <summary>
        /// When this value is missing from storage it loads as an empty string rather than null.
        /// </summary>
        [DefaultSerialization("Variables")]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue("")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        public string Variables { get; set; }

        [DefaultSerialization("Statements")]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue("")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        public string Statements { get; set; }

        /// <summary>
        /// Both texts start empty, so neither is null on a freshly created object.
        /// </summary>
        public FTLProgramObject()
        {
            Variables = string.Empty;
            Statements = string.Empty;
        }

        public static readonly string DefaultName = "FTLProgram";

        protected override string GetDefaultName()
        {
            // Falls back to "FTLProgram" while there is no meta object or its name is empty;
            // otherwise it keeps the existing name.
            if (string.IsNullOrEmpty(MetaObject?.Name))
                return DefaultName;

            return MetaObject?.Name;
        }

        protected override bool IsValidParent(IObject parentObject)
        {
            return _IsValidParent(parentObject);
        }

        protected override bool IsValidChild(Type childObjectType)
        {
            return false;
        }

        public override bool CheckName(string stName)
        {
            // Only the boolean result of Common.IsValidName is used, and its out value is
            // discarded.
            return Common.IsValidName(stName, out _);
        }

        public static bool AcceptsParent(IObject parentObject)
        {
            return _IsValidParent(parentObject);
        }

        /// <summary>
        /// A project holding MAX_PROGRAMS or more programs refuses another program.
        /// </summary>
        public static bool _IsValidParent(IObject parentObject)
        {
            // The count is checked before the type. So a project already holding MAX_PROGRAMS
            // programs returns false even though it is an allowed parent type.
            if (APEnvironment.ObjectMgrUtilities.GetChildObjectCount(parentObject, typeof(IFTLProgramObject)) >= Common.MAX_PROGRAMS)
                return false;

            return parentObject is IFTLProjectObject;
        }
    }
}
