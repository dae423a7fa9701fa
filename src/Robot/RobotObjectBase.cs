/*
 * Defines a robot object that can sit only under a robot container whose project is not connected
 * to an online device, and that holds at most one FTL project container and one robot variables
 * child. Parent checks go through _IsValidParent, which both the override and the static
 * AcceptsParent use, so the rule can be checked before an instance exists. A child is admitted
 * only if it passes the type filter in IsValidChild, the one-per-kind count in AcceptsChildObject
 * and the base class rules. Each instance owns its own id generator for its children, and names
 * are checked for emptiness, length and identifier syntax.
 */
using Zallevia.Robotics.Helper;
using _3S.CoDeSys.ObjectManagerUtilities;
using Zallevia.Robotics.Messages;
using Zallevia.Robotics.Resources;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Utilities;
using System;

namespace Zallevia.Robotics.Robot
{
    /// <summary>
    /// Provides the common default implementation of the robot project lib object.
    /// </summary>
    public class RobotObjectBase : GenericObjectBase
    {
        /// <summary>
        /// Each explicit interface member forwards to the inherited method of the same name.
        /// </summary>
        internal class LocalUniqueIdGenerator : DefaultUniqueIdGenerator, IUniqueIdGenerator
        {
            void IUniqueIdGenerator.Reset()
            {
                Reset();
            }

            long IUniqueIdGenerator.GetNext(bool bMarkAsUsed)
            {
                return GetNext(bMarkAsUsed);
            }

            void IUniqueIdGenerator.Use(long nId)
            {
                Use(nId);
            }

            bool IUniqueIdGenerator.IsUsed(long nId)
            {
                return IsUsed(nId);
            }

            void IUniqueIdGenerator.RestoreFromString(string st)
            {
                RestoreFromString(st);
            }

            string IUniqueIdGenerator.StoreToString()
            {
                return StoreToString();
            }
        }

        public static readonly string DefaultName = "Robot";

        /// <summary>
        /// One generator per instance, so child ids are drawn from this object's own sequence
        /// rather than a shared one.
        /// </summary>
        private readonly LocalUniqueIdGenerator _localUniqueIdGenerator = new LocalUniqueIdGenerator();

        /// <summary>
        /// Returns the unique id generator for the children of this interface object.
        /// </summary>
        /// <returns>Unique id generator of the children of this interface object.</returns>
        public override IUniqueIdGenerator UniqueIdGenerator
        {
            get { return _localUniqueIdGenerator; }
        }


        protected override bool IsValidParent(IObject parentObject)
        {
            return _IsValidParent(parentObject);
        }

        protected override bool IsValidChild(Type childObjectType)
        {
            return typeof(IFTLProjectContainerObject).IsAssignableFrom(childObjectType)
                || typeof(IRobotVariablesObject).IsAssignableFrom(childObjectType);
        }

        public override bool AcceptsChildObject(Type childObjectType)
        {
            // Starts true so that child types outside the two tracked kinds are decided by the
            // base class alone.
            bool accept = true;
            // maximum of 1 child of type IFTLProjectContainerObject
            if (typeof(IFTLProjectContainerObject).IsAssignableFrom(childObjectType))
            {
                // Counts the existing children of this kind: with one container already present
                // the count is 1, so a second one is refused.
                accept = APEnvironment.ObjectMgrUtilities.GetChildObjectCount(
                    MetaObject.Object, typeof(IFTLProjectContainerObject)) == 0;
            }
            else if (typeof(IRobotVariablesObject).IsAssignableFrom(childObjectType))
            {
                accept = APEnvironment.ObjectMgrUtilities.GetChildObjectCount(
                    MetaObject.Object, typeof(IRobotVariablesObject)) == 0;
            }

            // The base rules and the one-per-kind limit must both hold.
            return base.AcceptsChildObject(childObjectType) && accept;
        }

        public override int CheckRelationships(IObject parentObject, IObject[] childObjects)
        {
            // Short-circuits on an empty array before indexing it, and returns 1 without asking
            // the base class unless the first child is the FTL project container.
            if (childObjects.Length < 1 || !(childObjects[0] is IFTLProjectContainerObject))
            {
                return 1;
            }
            return base.CheckRelationships(parentObject, childObjects);
        }

        public override bool CheckName(string stName)
        {
            if (string.IsNullOrEmpty(stName))
            {
                return false;
            }

            // A name of exactly MAX_IDENTIFIER_LENGTH characters is still allowed; only longer
            // ones are refused here.
            if (stName.Length > Common.MAX_IDENTIFIER_LENGTH)
            {
                return false;
            }

            return Common.IsValidName(stName, out _);
        }

        private static bool _IsValidParent(IObject parentObject)
        {
            if (!(parentObject is IRobotContainerObject))
            {
                return false;
            }

            // When no online device is found, the null falls through to false, so the parent is
            // accepted; only a connected device blocks it.
            return !(CoDeSysHelper.GetOnlineDevice(parentObject.MetaObject.ProjectHandle)?.IsConnected ?? false);
        }

        /// <summary>
        /// Public static entry to the same parent rule, usable without an instance.
        /// </summary>
        public static bool AcceptsParent(IObject parentObject)
        {
            return _IsValidParent(parentObject);
        }
    }
}
