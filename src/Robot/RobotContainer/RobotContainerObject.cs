/*
 * Defines the robot container node in the device tree. It may sit only under an application object
 * whose enclosing device passes the soft motion check, and only one may exist per application. It
 * accepts robot handles, conveyors, single axes, and at most one global variable list and one FTL
 * types object as children. Child placement lives in the serialized ChildObjects map, which
 * callers fill through AddChild, read through GetChildIndex and empty through RemoveChild or
 * ClearChildren. Variable lists, types, conveyors and single axes are pinned to fixed negative
 * indices, while other children keep the index they were added with.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using _3S.CoDeSys.ApplicationObject;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Views;
using _3S.CoDeSys.DeviceObject;
using _3S.CoDeSys.ObjectManagerUtilities;
using _3S.CoDeSys.STObject;
using Zallevia.Robotics.FTLProjectsContainer;
using Zallevia.Robotics.FTLTypes.Interface;
using Zallevia.Robotics.Helper;
using Zallevia.Robotics.Robot.RobotObjectHandle;
using Zallevia.Robotics.Resources;

#endregion

namespace Zallevia.Robotics.Robot.RobotContainer
{
    [TypeGuid("38CE9DB1-494B-4175-A03D-B9A6EA8DC41D")]
    [StorageVersion("1.2.0.0")]
    public class RobotContainerObject : GenericObjectBase, IRobotContainerObject, IOrderedSubObjects2
    {
        /// <summary>
        /// Maps each child object GUID to its sort index; it is serialized and deep-copied, so the
        /// ordering survives save, load and duplication.
        /// </summary>
        [DefaultSerialization(nameof(ChildObjects))]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Deep)]
        public readonly Dictionary<Guid, int> ChildObjects = new Dictionary<Guid, int>();

        public static string DefaultName = "Zallevia Robotics";

        /// <summary>
        /// Renaming is refused, so the container keeps the name it was created with.
        /// </summary>
        public override bool CanRename
        {
            get { return false; }
        }

        #region Dependency check methods

        /// <summary>
        /// Only a first child that is an FTL global variable list goes to the base check; any other
        /// set, including an empty array, reports 1 at once.
        /// </summary>
        public override int CheckRelationships(IObject parentObject, IObject[] childObjects)
        {
            if (childObjects.Length < 1 || !(childObjects[0] is IFTLGlobalVarList))
            {
                // Method is called at every change in the device tree
                // Performance improvement: Return success immediately if 
                // the folder can't contain global variable lists
                return 1;
            }

            return base.CheckRelationships(parentObject, childObjects);
        }

        /// <summary>
        /// Global variable lists and FTL types objects are limited to one each: such a type is
        /// accepted only while the container holds none of that kind, and the base check must pass
        /// too. The non-short-circuit &amp; means the base check always runs.
        /// </summary>
        public override bool AcceptsChildObject(Type childObjectType)
        {
            var accept = true;

            if (typeof(IFTLGlobalVarList).IsAssignableFrom(childObjectType))
            {
                accept = APEnvironment.ObjectMgrUtilities.GetChildObjectCount(MetaObject.Object, typeof(IFTLGlobalVarList)) == 0;
            }

            if (typeof(FTLTypes.Interface.IFTLTypes).IsAssignableFrom(childObjectType))
            {
                accept &= APEnvironment.ObjectMgrUtilities.GetChildObjectCount(MetaObject.Object, typeof(FTLTypes.Interface.IFTLTypes)) == 0;
            }

            return base.AcceptsChildObject(childObjectType) & accept;
        }

        /// <summary>
        /// Delegates to the static rule so this object and code outside it judge parents the same
        /// way.
        /// </summary>
        public override bool AcceptsParentObject(IObject parentObject)
        {
            return AcceptsParent(parentObject);
        }

        /// <summary>
        /// Any type not assignable to one of these five interfaces is rejected as a child.
        /// </summary>
        protected override bool IsValidChild(Type childObjectType)
        {
            return typeof(IRobotObjectHandle).IsAssignableFrom(childObjectType) ||
                   typeof(IFTLGlobalVarList).IsAssignableFrom(childObjectType) ||
                   typeof(FTLTypes.Interface.IFTLTypes).IsAssignableFrom(childObjectType) ||
                   typeof(IConveyorObject).IsAssignableFrom(childObjectType) ||
                   typeof(ISingleAxisObject).IsAssignableFrom(childObjectType);
        }

        protected override bool IsValidParent(IObject parentObject)
        {
            return _IsValidParent(parentObject);
        }

        /// <summary>
        /// Valid only under an application whose device is recognised as an Zallevia soft motion
        /// device. Any lookup failure, including no device found, counts as invalid.
        /// </summary>
        private static bool _IsValidParent(IObject parentObject)
        {
            // Stays false unless the device lookup completes and the device identifies as soft
            // motion; a missing device ends in the catch with the result still false.
            var fValidApplication = false;
            try
            {
                if (parentObject != null && parentObject.MetaObject?.ProjectHandle != null)
                {
                    var nProjHandle = parentObject.MetaObject.ProjectHandle;
                    var moDevice =
                        CoDeSysHelper.GetFirstParentOfType<IDeviceObject>(nProjHandle, parentObject.MetaObject.ObjectGuid);
                    var devObj = APEnvironment.ObjectMgr.GetObjectToRead(nProjHandle, moDevice.ObjectGuid).Object as
                        IDeviceObject;
                    if (devObj?.DeviceIdentification != null)
                    {
                        fValidApplication =
                            CoDeSysHelper.IsZalleviaSoftMotionDevice(devObj.DeviceIdentification.Type,
                                devObj.DeviceIdentification.Id);
                    }
                }
            }
            catch (Exception ex)
            {
            }

            // The parent must also be an application object itself, so a non-application parent
            // under a soft motion device still fails.
            return parentObject is IApplicationObject && fValidApplication;
        }

        /// <summary>
        /// Adds the one-per-application rule: valid only while the parent has no container child
        /// yet.
        /// </summary>
        public static bool AcceptsParent(IObject parentObject)
        {
            return _IsValidParent(parentObject) &&
                   APEnvironment.ObjectMgrUtilities.GetChildObjectCount(parentObject, typeof(IRobotContainerObject)) == 0;
        }

        #endregion

        #region IOrderedSubObjects2 Members

        /// <summary>
        /// Empties only the ordering map; the child objects themselves are not touched here.
        /// </summary>
        public void ClearChildren()
        {
            ChildObjects.Clear();
        }

        /// <summary>
        /// The index is ignored; acceptance depends only on the child type and the current child
        /// counts.
        /// </summary>
        public bool AcceptsChildObject(Type childObjectType, int nIndex)
        {
            return AcceptsChildObject(childObjectType);
        }

        /// <summary>
        /// A GUID that is not in the map reports -1.
        /// </summary>
        public int GetChildIndex(Guid subObjectGuid)
        {
            if (ChildObjects.ContainsKey(subObjectGuid))
            {
                return ChildObjects[subObjectGuid];
            }

            return -1;
        }

        public void AddChild(Guid subObjectGuid, int nIndex)
        {
            // The children live in this container's project, which need not be the primary one.
            var projectHandle = MetaObject?.ProjectHandle ?? 0;

            // The variable object could not be added with negative index because it is possible to have multiple objects with this index.
            // The ordering of variable objects must be done differently. 
            try
            {
                // Iterates over a copy of the keys because values are rewritten inside the loop,
                // which could invalidate a live key enumeration.
                foreach (var childGuid in ChildObjects.Keys.ToArray())
                {
                    // Entries whose object no longer exists in the project are left unchanged.
                    if (APEnvironment.ObjectMgr.ExistsObject(projectHandle, childGuid))
                    {
                        var child = APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, childGuid).Object;
                        // The checks are independent ifs, so a child matching several interfaces
                        // keeps the last matching value; for example, an object that is both a
                        // conveyor and a single axis ends at -2.
                        if (child is IFTLGlobalVarList)
                        {
                            if (ChildObjects[childGuid] != -5)
                                ChildObjects[childGuid] = -5;
                        }
                        if (child is FTLTypes.Interface.IFTLTypes)
                        {
                            if (ChildObjects[childGuid] != -4)
                                ChildObjects[childGuid] = -4;
                        }
                        if (child is IConveyorObject)
                        {
                            if (ChildObjects[childGuid] != -3)
                                ChildObjects[childGuid] = -3;
                        }
                        if (child is ISingleAxisObject)
                        {
                            if (ChildObjects[childGuid] != -2)
                                ChildObjects[childGuid] = -2;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

            // The new child is recorded only if it exists in this project; otherwise the call does
            // nothing.
            if (APEnvironment.ObjectMgr.ExistsObject(projectHandle, subObjectGuid))
            {
                var child = APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, subObjectGuid).Object;
                if (child is IFTLGlobalVarList)
                {
                    // A variable list is stored through the indexer, so a repeated call for the
                    // same list just overwrites its entry.
                    ChildObjects[subObjectGuid] = -5;
                }
                else if (child is FTLTypes.Interface.IFTLTypes)
                {
                    ChildObjects.Add(subObjectGuid, -4);
                }
                else if (child is IConveyorObject)
                {
                    ChildObjects.Add(subObjectGuid, -3);
                }
                else if (child is ISingleAxisObject)
                {
                    ChildObjects.Add(subObjectGuid, -2);
                }
                else
                {
                    // Any other child, such as a robot handle, keeps the index the caller
                    // supplied.
                    ChildObjects.Add(subObjectGuid, nIndex);
                }
            }
        }

        /// <summary>
        /// Removing a GUID that is not in the map does nothing.
        /// </summary>
        public void RemoveChild(IMetaObject moRemoved)
        {
            ChildObjects.Remove(moRemoved.ObjectGuid);
        }

        #endregion
    }
}
