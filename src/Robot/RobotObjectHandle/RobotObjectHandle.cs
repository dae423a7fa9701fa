/*
 * Creates robot handle objects and pairs each one with a separate robot object placed under the
 * enclosing application. The factory's ObjectCreated hook builds that robot and fills its
 * kinematics, limits and settings. These come either from a robot the handle already links to or
 * from the shared wizard's choices. It then gives the robot its handle's GUID and stores the robot
 * in the handle; if adding the robot fails, it removes both and reports an error. Afterwards the
 * handle keeps the pair in step: it deletes the robot when the handle is removed, renames the
 * robot along with itself, and hides the robot editor for handle types.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using _3S.CoDeSys.ApplicationObject;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Views;
using _3S.CoDeSys.DeviceObject;
using Zallevia.Robotics.Helper;
using Zallevia.Robotics.MotionObject;
using Zallevia.Robotics.Resources;
using Exception = System.Exception;

namespace Zallevia.Robotics.Robot.RobotObjectHandle
{
    [TypeGuid(ClassGuid)]
    public class RobotObjectHandleFactory : IObjectFactory
    {
        public const string ClassGuid = "{52CA105B-32F9-4971-9ACC-3EF162F00CBC}";

        public Guid Namespace => Common.GUID_POU_NAMESPACE;
        /// <summary>
        /// Uses the robot base class's default name, so handles and their robots share a base name.
        /// </summary>
        public string Name => RobotObjectBase.DefaultName;
        public string Description => Resources.Resources.RobotObjectDescription;
        public Icon SmallIcon => Resources.Resources.robot;
        public Icon LargeIcon => Resources.Resources.robot32;

        public Control WizardPage => _wizard;
        public Control ObjectNameControl => _wizard?.NameControl;
        /// <summary>
        /// Static, so one wizard is shared by every factory instance and every creation;
        /// LinkRobotObject reads its choices and then replaces it with a fresh instance so the next
        /// creation starts clean.
        /// </summary>
        private static MotionWizard _wizard = new MotionWizard();

        public string ObjectBaseName => Name;
        public Type ObjectType => typeof(RobotObjectHandle);
        public Type[] EmbeddedObjectTypes => null;

        /// <summary>
        /// Placement follows the same parent rule as robots in RobotObjectBase.
        /// </summary>
        public bool AcceptsParentObject(IObject parentObject)
        {
            return RobotObjectBase.AcceptsParent(parentObject);
        }

        public IObject Create()
        {
            return Create(new string[0]);
        }

        /// <summary>
        /// Batch arguments are ignored; the handle starts empty and is linked to a robot only in
        /// ObjectCreated.
        /// </summary>
        public IObject Create(string[] stBatchArguments)
        {
            return new RobotObjectHandle();
        }

        /// <summary>
        /// Runs once the handle exists in the project, because linking needs the handle's GUID,
        /// name and parent application.
        /// </summary>
        public void ObjectCreated(int projectHandle, Guid guidObject)
        {
            LinkRobotObject(projectHandle, guidObject);
        }

        private delegate void RemoveTempObjects(int projectHandle, Guid robotObjectHandleGuid, Guid createdRobotGuid);

        private static void LinkRobotObject(int projectHandle, Guid robotObjectHandleGuid)
        {
            // Cleanup for a failed robot creation. It removes the partly created robot if that
            // robot got a GUID, then removes the handle, falling back to removal without the
            // parent check if normal removal throws. Each step swallows its errors so the rest
            // still runs, and the wizard is reset at the end.
            RemoveTempObjects removeTempObjects = (_projectHandle, _robotObjectHandleGuid, _createdRobotGuid) =>
            {
                if (_createdRobotGuid != Guid.Empty)
                {
                    try
                    {
                        if (APEnvironment.ObjectMgr.ExistsObject(_projectHandle, _createdRobotGuid))
                        {
                            APEnvironment.ObjectMgr.RemoveObject(_projectHandle, _createdRobotGuid);
                        }
                    }
                    catch
                    {
                    }
                }

                try
                {
                    if (APEnvironment.ObjectMgr.ExistsObject(_projectHandle, _robotObjectHandleGuid))
                    {
                        APEnvironment.ObjectMgr.RemoveObject(_projectHandle, _robotObjectHandleGuid);
                    }
                }
                catch
                {
                    try
                    {
                        if (APEnvironment.ObjectMgr.ExistsObject(_projectHandle, _robotObjectHandleGuid))
                        {
                            APEnvironment.ObjectMgr.RemoveObjectWithoutParentCheck(_projectHandle, _robotObjectHandleGuid);
                        }
                    }
                    catch
                    {
                    }
                }

                _wizard = null;
                _wizard = new MotionWizard();
            };

            // The robot is created through its own registered factory so that factory's
            // ObjectCreated hook can be run once the robot is added.
            var robotFactory = APEnvironment.ObjectMgr.ObjectFactoryManager.GetFactory(new Guid(RobotObject.RobotObjectFactory.ClassGuid));
            var robot = (IRobotObject) robotFactory.Create();

            // The robot is placed beside the handle under the nearest application, not under the
            // handle; with no application the call throws before anything is created.
            var appObject = CoDeSysHelper.GetFirstParentOfType<IApplicationObject>(projectHandle, robotObjectHandleGuid);
            if (appObject == null)
                throw new Exception(Resources.Resources.Error_NoActiveApplicationFound_Message);

            // The robot takes the handle's name, which HandleRenamed later keeps in step.
            var robotObjectHandleName = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, robotObjectHandleGuid).Name;

            var createdRobotGuid = Guid.Empty;
            try
            {
                // If this add throws, createdRobotGuid is still Guid.Empty, so cleanup removes
                // only the handle; if the robot factory's ObjectCreated throws instead, both
                // objects are removed.
                createdRobotGuid = APEnvironment.ObjectMgr.AddObjectUnchecked(projectHandle, appObject.ObjectGuid, Guid.NewGuid(), robot,
                    robotObjectHandleName, -1);
                robotFactory.ObjectCreated(projectHandle, createdRobotGuid);
            }
            catch (Exception ex)
            {
                removeTempObjects(projectHandle, robotObjectHandleGuid, createdRobotGuid);

                // With no engine the error is not shown; the message carries both GUIDs and the
                // exception text.
                APEnvironment.Engine?.MessageService.Error(
                    string.Format(Resources.Resources.Error_FailedToCreateLinkedRobotObject_Message, createdRobotGuid,
                        robotObjectHandleGuid) + "\n\n" + ex.Message);
                return;
            }

            // When the handle already holds a linked robot with a non-empty GUID, the new robot
            // copies that robot's constellation. Otherwise the wizard's choices are used if the
            // wizard is enabled, and with neither the robot keeps its factory defaults.
            var robotObjectHandle =
                APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, robotObjectHandleGuid).Object as IRobotObjectHandle;
            var linkedRobotObjectGuid = robotObjectHandle?.LinkedRobotObjectGuid;
            if (linkedRobotObjectGuid.HasValue && linkedRobotObjectGuid.Value != Guid.Empty &&
                robotObjectHandle?.LinkedRobotObject != null)
            {
                // set robot constellation settings
                var linkedRobotObject = robotObjectHandle.LinkedRobotObject;

                // Limits are copied whole; an unset RepositionMode is then derived from the main
                // kinematics function block name.
                CoDeSysHelper.ModifyObject<IRobotObject>(projectHandle, createdRobotGuid, robotObjectToModify =>
                {
                    robotObjectToModify.MainKinematics = linkedRobotObject.MainKinematics;
                    robotObjectToModify.ToolKinematics = linkedRobotObject.ToolKinematics;
                    robotObjectToModify.Limits = linkedRobotObject.Limits;
                    robotObjectToModify.BaseSettings = linkedRobotObject.BaseSettings;
                    robotObjectToModify.ToolSettings = linkedRobotObject.ToolSettings;

                    // The default-linear test comes first: a block name passing it gives Linear
                    // even if it also starts with the identifier, while a name that only starts
                    // with the identifier gives PTP.
                    if (linkedRobotObject.MainKinematics?.FBName != null && robotObjectToModify.Limits?.RepositionMode == Common.RepositionModeType.None.ToString())
                    {
                        // Stays empty when the block name is neither a default-linear kinematic
                        // nor starts with the Zallevia identifier.
                        var repositionMode = "";
                        if (Common.IsDefaultRepositioningModeLinear(linkedRobotObject.MainKinematics.FBName))
                        {
                            repositionMode = Common.RepositionModeType.Linear.ToString();
                        }
                        else if (linkedRobotObject.MainKinematics.FBName.StartsWith(Common.ZALLEVIA_IDENTIFIER))
                        {
                            repositionMode = Common.RepositionModeType.PTP.ToString();
                        }

                        robotObjectToModify.Limits.RepositionMode = repositionMode;
                    }


                    return robotObjectToModify.MetaObject;
                });
            }
            else if (_wizard?.Enabled ?? false)
            {
                // Only the wizard path adds the robot variables object and the FTL projects
                // container under the handle; each helper returns early if one already exists.
                AddProjectVariablesObject(projectHandle, robotObjectHandleGuid);
                AddFTLProjectsContainer(projectHandle, robotObjectHandleGuid);

                // set robot constellation settings by wizard
                CoDeSysHelper.ModifyObject<IRobotObject>(projectHandle, createdRobotGuid, robotObjectToModify =>
                {
                    // Unlike the copy path, Limits is not replaced here: only its reduced axis
                    // speed and, below, its reposition mode are set on the robot's existing
                    // limits.
                    robotObjectToModify.MainKinematics = _wizard.MainKinematic;
                    robotObjectToModify.ToolKinematics = _wizard.ToolKinematic;
                    robotObjectToModify.Limits.ReducedAxisSpeed = _wizard.ReducedAxisSpeedSettings;

                    // Here the mode is set whenever a block name exists, without first checking
                    // for None, so a name matching neither rule sets it to the empty string.
                    if (_wizard.MainKinematic?.FBName != null)
                    {
                        var repositionMode = "";
                        if (Common.IsDefaultRepositioningModeLinear(_wizard.MainKinematic.FBName))
                        {
                            repositionMode = Common.RepositionModeType.Linear.ToString();
                        }
                        else if (_wizard.MainKinematic.FBName.StartsWith(Common.ZALLEVIA_IDENTIFIER))
                        {
                            repositionMode = Common.RepositionModeType.PTP.ToString();
                        }

                        robotObjectToModify.Limits.RepositionMode = repositionMode;
                    }

                    return robotObjectToModify.MetaObject;
                });
            }


            // Runs on every path, including when neither source applied; only robots implementing
            // INeedRobotObjectHandle receive their handle's GUID.
            CoDeSysHelper.ModifyObject<IRobotObject>(projectHandle, createdRobotGuid, robotObjectToModify =>
            {
                if (robotObjectToModify is RobotObject.INeedRobotObjectHandle needHandle)
                {
                    needHandle.SetLinkedRobotObjectHandleGuid(robotObjectHandleGuid);
                }

                return robotObjectToModify.MetaObject;
            });

            // Reads the robot back after the edits so the handle stores the updated object, not
            // the instance the factory returned.
            var modifiedRobotObject = APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, createdRobotGuid)
                .Object as IRobotObject;
            CoDeSysHelper.ModifyObject<IRobotObjectHandle>(projectHandle, robotObjectHandleGuid, handleObjectToModify =>
            {
                // If the robot cannot be read back, the handle is left without a link.
                var createdRobotObjectGuid = modifiedRobotObject?.MetaObject?.ObjectGuid ?? Guid.Empty;
                if (createdRobotObjectGuid == Guid.Empty)
                {
                    return handleObjectToModify.MetaObject;
                }

                handleObjectToModify.SetLinkedRobotObject(createdRobotObjectGuid, modifiedRobotObject);
                return handleObjectToModify.MetaObject;
            });

            // Replaces the shared wizard so the next creation starts with fresh choices.
            _wizard = null;
            _wizard = new MotionWizard();
        }

        /// <summary>
        /// Adds at most one FTL projects container under the handle, at index -2. An existing child
        /// of that type ends the call early, and a name clash while adding is ignored, leaving no
        /// new container.
        /// </summary>
        private static void AddFTLProjectsContainer(int projectHandle, Guid robotObjectHandleGuid)
        {
            foreach (var childGuid in
                APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, robotObjectHandleGuid).SubObjectGuids)
            {
                var childMetaObj = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, childGuid);
                if (typeof(IFTLProjectContainerObject).IsAssignableFrom(childMetaObj.ObjectType))
                {
                    // FTL projects container already available.
                    return;
                }
            }

            var factory =
                APEnvironment.ObjectMgr.ObjectFactoryManager.GetFactory(
                    new Guid(FTLProjectsContainer.FTLProjectsContainerObjectFactory.ClassGuid));
            var containerObject = (IFTLProjectContainerObject) factory.Create();

            try
            {
                var guidContainer = APEnvironment.ObjectMgr.AddObject(projectHandle, robotObjectHandleGuid, Guid.NewGuid(),
                    containerObject, FTLProjectsContainer.FTLProjectsContainerObject.DefaultName, -2);
                factory.ObjectCreated(projectHandle, guidContainer);
            }
            catch (ObjectNameNotUniqueException2)
            {
            }
        }
        /// <summary>
        /// Adds at most one robot variables object under the handle, at index -3, which matches the
        /// index AddChild pins variables objects to. An existing one ends the call early, and a
        /// name clash is ignored.
        /// </summary>
        private static void AddProjectVariablesObject(int projectHandle, Guid parentObjectGuid)
        {
            foreach (var childGuid in
                APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, parentObjectGuid).SubObjectGuids)
            {
                var childMetaObj = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, childGuid);
                if (typeof(IRobotVariablesObject).IsAssignableFrom(childMetaObj.ObjectType))
                {
                    // Robot variables object already available.
                    return;
                }
            }

            var factory =
                APEnvironment.ObjectMgr.ObjectFactoryManager.GetFactory(
                    new Guid(RobotVariables.RobotVariablesObjectFactory.ClassGuid));
            var varObject = (IRobotVariablesObject) factory.Create();

            try
            {
                var guidVariables = APEnvironment.ObjectMgr.AddObject(projectHandle, parentObjectGuid, Guid.NewGuid(),
                    varObject, RobotVariables.RobotVariablesObject.DefaultName, -3);
                factory.ObjectCreated(projectHandle, guidVariables);
            }
            catch (ObjectNameNotUniqueException2)
            {
            }
        }
    }


    /// <summary>
    /// Project node that stands for a robot. It stores the linked robot's GUID and object and keeps
    /// its own child ordering map. It subscribes to object removal when constructed, and Dispose
    /// undoes that subscription.
    /// </summary>
    [TypeGuid("{11A17100-AD3E-490D-A7EE-9C0E28E969C4}")]
    [StorageVersion("1.2.0.0")]
    public class RobotObjectHandle : RobotObjectBase, IRobotObjectHandle, ICustomizedEditorViewFactorySelector, IOrderedSubObjects2, IDisposable
    {
        /// <summary>
        /// Guid.Empty means no robot is linked, and removal and rename handling then do nothing.
        /// </summary>
        [DefaultSerialization(nameof(LinkedRobotObjectGuid))]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Deep)]
        public Guid LinkedRobotObjectGuid { get; private set; }

        [DefaultSerialization(nameof(LinkedRobotObject))]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Deep)]
        public IRobotObject LinkedRobotObject { get; private set; }

        /// <summary>
        /// Serialized under its own key, separate from the container's ChildObjects entry.
        /// </summary>
        [DefaultSerialization("RobotChildObjects")]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Deep)]
        public readonly Dictionary<Guid, int> ChildObjects = new Dictionary<Guid, int>();

        private readonly LocalUniqueIdGenerator _localUniqueIdGenerator = new LocalUniqueIdGenerator();

        /// <summary>
        /// A manager that is not available at construction leaves this instance unsubscribed, so
        /// its robot would not be removed along with it.
        /// </summary>
        public RobotObjectHandle()
        {
            try
            {
                if (APEnvironment.ObjectMgr != null)
                {
                    APEnvironment.ObjectMgr.ObjectRemoving += ObjectMgrOnObjectRemoving;
                }
            }
            catch (NullReferenceException ex)
            {
            }
        }

        private void ObjectMgrOnObjectRemoving(object sender, ObjectCancelEventArgs e)
        {
            // The event is raised for every object removal, so only the removal of this handle
            // itself deletes the linked robot.
            if (MetaObject != null && e.ObjectGuid == MetaObject?.ObjectGuid)
            {
                RemoveLinkedRobotObject();
            }
        }

        private void RemoveLinkedRobotObject()
        {
            if (LinkedRobotObjectGuid == Guid.Empty) return;

            // Errors during removal are swallowed, so the robot may remain if its removal fails.
            try
            {
                if (APEnvironment.ObjectMgr.ExistsObject(MetaObject.ProjectHandle, LinkedRobotObjectGuid))
                {
                    APEnvironment.ObjectMgr.RemoveObject(MetaObject.ProjectHandle, LinkedRobotObjectGuid);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Gives the linked robot the handle's new name so the pair stays named alike, as set up at
        /// creation; skipped when the handle is not attached to a project or has no link.
        /// </summary>
        public override void HandleRenamed()
        {
            if (MetaObject is null || LinkedRobotObjectGuid == Guid.Empty)
                return;
            try
            {
                if (APEnvironment.ObjectMgr.ExistsObject(MetaObject.ProjectHandle, LinkedRobotObjectGuid))
                {
                    APEnvironment.ObjectMgr.RenameObject(MetaObject.ProjectHandle, LinkedRobotObjectGuid, MetaObject.Name);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The factory sets both values together after the robot has been created and modified.
        /// </summary>
        public void SetLinkedRobotObject(Guid guid, IRobotObject robotObject)
        {
            LinkedRobotObjectGuid = guid;
            LinkedRobotObject = robotObject;
        }

        #region IOrderedSubObjects2 Members

        /// <summary>
        /// For any handle type, the robot editor factory is dropped from the offered editors, so a
        /// handle does not open in the robot's editor.
        /// </summary>
        public void EditEditorViewFactoryList(IList<Guid> editorViewFactoryGuids, Type objectType,
            Type[] embeddedObjectTypes)
        {
            if (typeof(IRobotObjectHandle).IsAssignableFrom(objectType))
            {
                editorViewFactoryGuids.Remove(new Guid(RobotObject.RobotEditorFactory.ClassGuid));
            }
        }

        public void ClearChildren()
        {
            ChildObjects.Clear();
        }

        public bool AcceptsChildObject(Type childObjectType, int nIndex)
        {
            return AcceptsChildObject(childObjectType);
        }

        public int GetChildIndex(Guid subObjectGuid)
        {
            if (ChildObjects.ContainsKey(subObjectGuid))
            {
                return ChildObjects[subObjectGuid];
            }
            else
            {
                return -1;
            }
        }

        public void AddChild(Guid subObjectGuid, int nIndex)
        {
            // The children live in this handle's project, which need not be the primary one.
            var projectHandle = MetaObject?.ProjectHandle ?? 0;

            // The variable object could not be added with negative index because it is possible to have multiple objects with this index.
            // The ordering of variable objects must be done differently. 
            try
            {
                // As in the container, a copy of the keys is walked because values are rewritten;
                // only robot variables objects are re-pinned, here to -3.
                foreach (var childGuid in ChildObjects.Keys.ToArray())
                {
                    if (APEnvironment.ObjectMgr.ExistsObject(projectHandle, childGuid) &&
                        APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, childGuid).Object is IRobotVariablesObject)
                    {
                        if (ChildObjects[childGuid] != -3)
                            ChildObjects[childGuid] = -3;
                    }
                }
            }
            catch (Exception ex)
            {
            }

            // Variables objects are stored at -3 through the indexer, any other existing child
            // keeps nIndex, and a GUID with no object in the project is not recorded.
            if (APEnvironment.ObjectMgr.ExistsObject(projectHandle, subObjectGuid))
            {
                if (APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, subObjectGuid).Object is
                    IRobotVariablesObject)
                {
                    ChildObjects[subObjectGuid] = -3;
                }
                else
                {
                    ChildObjects.Add(subObjectGuid, nIndex);
                }
            }
        }

        public void RemoveChild(IMetaObject moRemoved)
        {
            ChildObjects.Remove(moRemoved.ObjectGuid);
        }
        #endregion

        #region IDisposable Support

        /// <summary>
        /// Only detaches the removal handler; nothing else is released here.
        /// </summary>
        public void Dispose()
        {
            if (APEnvironment.ObjectMgr != null)
            {
                APEnvironment.ObjectMgr.ObjectRemoving -= ObjectMgrOnObjectRemoving;
            }
        }

        #endregion
    }
}
