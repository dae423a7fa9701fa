/*
 * Hooks into the host's object manager so that FTL-related objects may be changed while a device
 * is online, and raises a static event once a project and all its language-model libraries have
 * finished loading. Each "-ing" handler calls AllowFTLTypeModification, which begins online
 * modification for the FTL types. The matching "-ed" handler ends it. Subscription happens in
 * OnAllSystemInstancesAvailable, and Dispose removes the same eleven handlers.
 */
namespace Zallevia.Robotics
{
    using _3S.CoDeSys.Core;
    using _3S.CoDeSys.Core.Components;
    using _3S.CoDeSys.Core.LanguageModel;
    using _3S.CoDeSys.Core.Objects;
    using _3S.CoDeSys.Core.Online;
    using _3S.CoDeSys.DeviceObject;
    using Zallevia.Robotics.FTLTypes.Interface;
    using Zallevia.Robotics.Helper;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using MessageBox = System.Windows.Forms.MessageBox;

    [SystemInterface("Zallevia.Robotics.ISystemInstance"), TypeGuid("{EC392176-3D95-4CDA-AB0B-37087758B7A6}")]
    public partial class Main : ISystemInstance, ISystemInstanceRequiresInitialization, IDisposable
    {
        #region Properties

        /// <summary>
        /// Occurs when the project load has finished.
        /// </summary>
        public static event EventHandler ProjectLoadFinished;

        #endregion Properties

        #region Methods

        /// <summary>
        /// This overload raises the class's own event, with a null sender and null args. The
        /// two-argument overload of the same name is the object manager handler.
        /// </summary>
        static void OnProjectLoadFinished()
        {
            ProjectLoadFinished?.Invoke(null, null);
        }

        public void OnAllSystemInstancesAvailable()
        {

            AttachEvents();
        }

        private void AttachEvents()
        {

            APEnvironment.ObjectMgr.ProjectLoadFinished += OnProjectLoadFinished;
            APEnvironment.LanguageModelMgr.AfterLazyLibraryLoad += OnAfterLazyLibraryLoad;
            APEnvironment.ObjectMgr.ObjectAdding += ObjectMgrOnObjectAdding;
            APEnvironment.ObjectMgr.ObjectAdded += ObjectMgrOnObjectAdded;
            APEnvironment.ObjectMgr.ObjectPropertyModifying += ObjectMgrOnObjectPropertyModifying;
            APEnvironment.ObjectMgr.ObjectModifying += ObjectMgrOnObjectModifying;
            APEnvironment.ObjectMgr.ObjectModified += ObjectMgrOnObjectModified;
            APEnvironment.ObjectMgr.ObjectRenaming += ObjectMgrOnObjectRenaming;
            APEnvironment.ObjectMgr.ObjectRenamed += ObjectMgrOnObjectRenamed;
            APEnvironment.ObjectMgr.ObjectRemoving += ObjectMgrOnObjectRemoving;
            APEnvironment.ObjectMgr.ObjectRemoved += ObjectMgrOnObjectRemoved;
        }

        private void ObjectMgrOnObjectModifying(object sender, ObjectEventArgs e)
        {
            if (!APEnvironment.ObjectMgr.ExistsObject(e.ProjectHandle, e.ObjectGuid))
            {
                return;
            }
            // Modifications are allowed whether or not a device is connected. Only the type check
            // in AllowFTLTypeModification decides.
            AllowFTLTypeModification(APEnvironment.ObjectMgr.GetObjectToRead(e.ProjectHandle, e.ObjectGuid)?.Object);
        }

        private void ObjectMgrOnObjectModified(object sender, ObjectModifiedEventArgs e)
        {
            // Before the allowance ends, a robot editor is saved with true as its argument.
            if (e?.Editor is Robot.RobotObject.RobotEditor)
            {
                (e?.Editor as Robot.RobotObject.RobotEditor)?.Save(true);
            }
            APEnvironment.OnlineUIMgr?.EndAllowOnlineModification();
        }

        private void ObjectMgrOnObjectPropertyModifying(object sender, ObjectPropertyCancelEventArgs e)
        {
            if (!APEnvironment.ObjectMgr.ExistsObject(e.ProjectHandle, e.ObjectGuid))
            {
                return;
            }
            AllowFTLTypeModification(APEnvironment.ObjectMgr.GetObjectToRead(e.ProjectHandle, e.ObjectGuid)?.Object);
        }

        private void OnAfterLazyLibraryLoad(object sender, EventArgs e)
        {
            // A library finishing its lazy load can be the last thing pending, so readiness is
            // checked again here.
            PutLMIfLoadFinished();
        }

        static void OnProjectLoadFinished(object sender, ProjectLoadFinishedEventArgs e)
        {
            // An unknown handle is ignored.
            IProject project = APEnvironment.Engine?.Projects?.GetProjectByHandle(e.ProjectHandle);
            if (project == null)
            {
                return;
            }
            if (project.HasAttribute(ProjectAttributes.ProvidesLanguageModel))
            {
                PutLMIfLoadFinished();
            }
            // When the primary project is dirty after the load, it is saved straight away, and a
            // failed save is swallowed.
            bool primaryIsDirty = APEnvironment.Engine?.Projects?.PrimaryProject?.Dirty == true;
            if (primaryIsDirty)
            {
                try
                {
                    APEnvironment.Engine?.Projects?.PrimaryProject?.Save();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// The event may be raised more than once: once per qualifying project load and once per
        /// lazy library load, whenever the conditions hold.
        /// </summary>
        static void PutLMIfLoadFinished()
        {
            if (!IsProjectLoaded())
            {
                return;
            }
            if (APEnvironment.Engine?.Projects?.PrimaryProject == null)
            {
                return;
            }
            OnProjectLoadFinished();
        }

        /// <summary>
        /// The result is false while there is no primary project, while any project that provides a
        /// language model is still loading, or while libraries are queued. For example, with two
        /// library projects of which one is still loading, the result is false. A later
        /// AfterLazyLibraryLoad or ProjectLoadFinished checks again.
        /// </summary>
        static bool IsProjectLoaded()
        {
            if (APEnvironment.Engine.Projects.PrimaryProject == null)
            {
                return false;
            }
            if (APEnvironment.Engine.Projects.Projects.Any(prj => prj.HasAttribute(ProjectAttributes.ProvidesLanguageModel) && !APEnvironment.ObjectMgr.IsLoadProjectFinished(prj.Handle, out _)))
            {
                return false;
            }
            return APEnvironment.LanguageModelMgr.PendingLibrariesInLoadQueue == 0;
        }

        static void AllowFTLTypeModification(IObject objectToChange)
        {
            // Only these five interface types begin the allowance. A null object or any other type
            // leaves the online state alone.
            bool allow = objectToChange is IFTLProgramObject || objectToChange is IFTLProjectObject || objectToChange is IFTLProjectVariablesObject
                || objectToChange is IRobotVariablesObject || objectToChange is IFTLGlobalVarList;
            if (allow)
            {
                APEnvironment.OnlineUIMgr?.BeginAllowOnlineModification();
            }
        }

        void ObjectMgrOnObjectAdding(object sender, ObjectAddingEventArgs objectAddingEventArgs)
        {
            IObject objAdding = objectAddingEventArgs?.Object;
            if (objAdding is Robot.RobotObjectHandle.IRobotObjectHandle)
            {
                Robot.RobotObjectHandle.IRobotObjectHandle robotObjectHandle = objAdding as Robot.RobotObjectHandle.IRobotObjectHandle;
                _ = robotObjectHandle.LinkedRobotObject;
                // The second test runs only if the linked robot object exists. The add is refused
                // when that robot object already sits below a device.
                bool loadRobotObjectFromCodeSys = APEnvironment.ObjectMgr.ExistsObject(objectAddingEventArgs.ProjectHandle, robotObjectHandle.LinkedRobotObjectGuid);
                bool deviceObjectExists = loadRobotObjectFromCodeSys && CoDeSysHelper.GetFirstParentOfType<IDeviceObject>(objectAddingEventArgs.ProjectHandle, robotObjectHandle.LinkedRobotObjectGuid) != null;
                if (loadRobotObjectFromCodeSys && deviceObjectExists)
                {
                    MessageBox.Show(Resources.Resources.Error_CannotAddDeviceWithRobots_Message, Resources.Resources.Error_FailedToAddObject_Message);
                    // The message box is shown and the add is also cancelled with the same message
                    // as an exception.
                    objectAddingEventArgs.Cancel(new InvalidOperationException(Resources.Resources.Error_CannotAddDeviceWithRobots_Message));
                    return;
                }
            }
            IOnlineDevice3 onlineDevice3 = CoDeSysHelper.GetOnlineDevice(objectAddingEventArgs.ProjectHandle);
            // Outside a connected online session the add goes ahead without the allowance.
            bool isLoggedInToRobot = onlineDevice3?.IsConnected == true;
            if (!isLoggedInToRobot)
            {
                return;
            }
            AllowFTLTypeModification(objectAddingEventArgs?.Object);
        }

        private void ObjectMgrOnObjectAdded(object sender, ObjectEventArgs e)
        {
            // This closes the allowance that ObjectMgrOnObjectAdding may have opened.
            APEnvironment.OnlineUIMgr?.EndAllowOnlineModification();
        }

        private void ObjectMgrOnObjectRenaming(object sender, ObjectRenamingEventArgs e)
        {
            if (!APEnvironment.ObjectMgr.ExistsObject(e.ProjectHandle, e.ObjectGuid))
            {
                return;
            }
            // Renames follow the same rule as modifications: the type alone decides.
            AllowFTLTypeModification(APEnvironment.ObjectMgr.GetObjectToRead(e.ProjectHandle, e.ObjectGuid)?.Object);
        }

        private void ObjectMgrOnObjectRenamed(object sender, ObjectRenamedEventArgs e)
        {
            APEnvironment.OnlineUIMgr?.EndAllowOnlineModification();
        }

        void ObjectMgrOnObjectRemoving(object sender, ObjectCancelEventArgs objectRemovingEventArgs)
        {
            // Removal is only restricted while logged in to a connected device. Offline, nothing
            // is done.
            IOnlineDevice3 onlineDevice3 = CoDeSysHelper.GetOnlineDevice(objectRemovingEventArgs.ProjectHandle);
            bool isLoggedInToRobot = onlineDevice3?.IsConnected == true;
            if (!isLoggedInToRobot)
            {
                return;
            }
            IObject objectToRemove = APEnvironment.ObjectMgr.GetObjectToRead(objectRemovingEventArgs.ProjectHandle, objectRemovingEventArgs.ObjectGuid).Object;
            AllowFTLTypeModification(objectToRemove);
            // Robot objects, their handles and their containers cannot be deleted while online.
            // The cancellation message includes the object's name, or an empty name if there is no
            // meta object, and the allowance is ended right away.
            bool typeBlocked = objectToRemove is IRobotObject || objectToRemove is Robot.RobotObjectHandle.IRobotObjectHandle
                || objectToRemove is IRobotContainerObject;
            if (typeBlocked)
            {
                objectRemovingEventArgs.Cancel(new OnlineManagerException(string.Format(Resources.Resources.Error_CouldNotDeleteWhileLoggedIn_Message, objectToRemove.MetaObject?.Name ?? "")));
                APEnvironment.OnlineUIMgr?.EndAllowOnlineModification();
            }
        }

        void ObjectMgrOnObjectRemoved(object sender, ObjectRemovedEventArgs objectRemovedEventArgs)
        {
            // Removing any FTL type object makes the language models of the robots that use it
            // stale, so they are rebuilt.
            bool objRemovedIsFTLObject = objectRemovedEventArgs.MetaObject.Object is IFTLTypes;
            if (objRemovedIsFTLObject)
            {
                UpdateAllRobotObjectLanguageModels(objectRemovedEventArgs.MetaObject.ProjectHandle);
            }
            APEnvironment.OnlineUIMgr?.EndAllowOnlineModification();
        }

        void UpdateAllRobotObjectLanguageModels(int projectHandle)
        {
            try
            {
                // The inner try lets one failing robot be skipped while the others are still
                // updated. The outer try covers getting the handles.
                IEnumerable<Robot.RobotObjectHandle.IRobotObjectHandle> robotObjectHandles = CoDeSysHelper.GetRobotObjectHandles(projectHandle);
                foreach (Robot.RobotObjectHandle.IRobotObjectHandle handle in robotObjectHandles)
                {
                    try
                    {
                        APEnvironment.Engine.UpdateLanguageModel(projectHandle, handle.LinkedRobotObjectGuid);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        #endregion
        public void Dispose()
        {
            // Either manager may be null here, so each one is checked before its handlers are
            // removed.
            if (APEnvironment.ObjectMgr != null)
            {
                APEnvironment.ObjectMgr.ProjectLoadFinished -= OnProjectLoadFinished;
                APEnvironment.ObjectMgr.ObjectAdding -= ObjectMgrOnObjectAdding;
                APEnvironment.ObjectMgr.ObjectAdded -= ObjectMgrOnObjectAdded;
                APEnvironment.ObjectMgr.ObjectPropertyModifying -= ObjectMgrOnObjectPropertyModifying;
                APEnvironment.ObjectMgr.ObjectModifying -= ObjectMgrOnObjectModifying;
                APEnvironment.ObjectMgr.ObjectModified -= ObjectMgrOnObjectModified;
                APEnvironment.ObjectMgr.ObjectRenaming -= ObjectMgrOnObjectRenaming;
                APEnvironment.ObjectMgr.ObjectRenamed -= ObjectMgrOnObjectRenamed;
                APEnvironment.ObjectMgr.ObjectRemoving -= ObjectMgrOnObjectRemoving;
                APEnvironment.ObjectMgr.ObjectRemoved -= ObjectMgrOnObjectRemoved;
            }
            if (APEnvironment.LanguageModelMgr != null)
            {
                APEnvironment.LanguageModelMgr.AfterLazyLibraryLoad -= OnAfterLazyLibraryLoad;
            }
        }
    }
}
