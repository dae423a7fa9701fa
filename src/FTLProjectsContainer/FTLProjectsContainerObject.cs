#pragma warning restore CS1591
using System.Collections.Generic;

namespace Zallevia.Robotics.FTLProjectsContainer
{
    using System;
    using Zallevia.Robotics.Helper;
    using Zallevia.Robotics.Robot.RobotObjectHandle;
    using _3S.CoDeSys.Core;
    using _3S.CoDeSys.Core.Components;
    using _3S.CoDeSys.Core.Objects;
    using _3S.CoDeSys.ObjectManagerUtilities;
    using _3S.CoDeSys.VarDeclObject;

    /// <summary>
    /// Represents a container for Zallevia FTL systems settings in CoDeSys project.
    /// </summary>
    [TypeGuid("{FB1CE116-A549-4DB5-845A-9FD18082EF86}")]
    [StorageVersion("1.2.0.0")]
    public class FTLProjectsContainerObject : GenericObjectBase, IFTLProjectContainerObject
    {

        #region public members
        public static string DefaultName = "FTLProjects";
        /// <summary>
        /// internal variables
        /// </summary>
        /// <value>The system variables.</value>

        [DefaultSerialization("Systemvariables")]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Deep)]
        public IVarDeclObject Systemvariables { get; set; }

        [DefaultSerialization("Projects")]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Deep)]
        public System.Collections.Generic.IEnumerable<IFTLProjectObject> Projects { get; set; }

        #region overrides
        /// <summary>
        /// Can the current object rename.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this object can rename; otherwise, <c>false</c>.
        /// </returns>
        /// <inheritdoc />
        public override bool CanRename => false;

        /// <summary>
        /// Check name is a valid name
        /// </summary>

        /// <inheritdoc />
        public override bool CheckName(string stName)
        {
            // Throws for null; any name that is not only whitespace is accepted.
            return IsValidName(stName);
        }

        /// <summary> 	Query if 'parentObject' is valid parent. </summary>
        /// <inheritdoc />
        protected override bool IsValidParent(IObject parentObject)
        {
            // Only a robot object handle can hold this container.
            return _IsValidParent(parentObject);
        }

        /// <inheritdoc />
        protected override bool IsValidChild(Type childObjectType)
        {
            // Only FTL project objects may be placed inside.
            return typeof(IFTLProjectObject).IsAssignableFrom(childObjectType);
        }

        /// <summary> 	Query if this object accepts parent object. </summary>
        /// <inheritdoc />
        public override bool AcceptsParentObject(IObject parentObject)
        {
            return AcceptsParent(parentObject);
        }

        #endregion overrides
        #endregion
        #region private members
        /// <summary>
        /// Determines whether the specified name is allowed for the systemvariables and projects containers.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>Is name is valid.</returns>
        /// <exception cref="System.ArgumentNullException"></exception>
        private bool IsValidName(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(
                    Resources.Resources.Error_NoValidNameFor_Message + " FTLProjectsContainerObject (stName)"
                );
            }

            // For example, "  " gives Length 0 after trimming and is rejected.
            return name.Trim().Length > 0;
        }

        /// <summary>
        /// Determines whether this instance is a valid parent.
        /// </summary>
        /// <param name="parentObject">The parent object.</param>
        /// <returns>Is a valid parent.</returns>
        private static bool _IsValidParent(IObject parentObject)
        {
            return parentObject is IRobotObjectHandle;
        }

        /// <summary>
        /// Allows at most one container per robot handle: the parent must be a handle with no
        /// existing container child.
        /// </summary>
        public static bool AcceptsParent(IObject parentObject)
        {
            return _IsValidParent(parentObject)
                   && (APEnvironment.ObjectMgrUtilities.GetChildObjectCount(
                         parentObject,
                         typeof(IFTLProjectContainerObject)
                     )
                == 0);
        }

        #endregion
    }
}
