/*
 * Helpers that navigate, query and change the CODESYS object tree through APEnvironment.ObjectMgr,
 * mostly as extension methods on an int project handle. Most lookups walk meta object stubs rather
 * than full objects: GetFirstParentOfType climbs ParentObjectGuid links, GetFirstChildOfType
 * descends SubObjectGuids, and GetPlcDeviceNode climbs the project structure to its root.
 * GetActiveApplicationGuid resolves the active application and may replace the caller's handle
 * with the primary project's, and many methods then scope their searches to that application.
 * Creation helpers find an existing task configuration, task or FTL project object under a parent
 * and add a new one through its factory if needed. ModifyObject, RemoveObjectSecurely and
 * DispatchAsync wrap writing, deleting and running work through the main window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using MessageBox = System.Windows.Forms.MessageBox;
using _3S.CoDeSys.ApplicationObject;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Online;
using _3S.CoDeSys.Core.Views;
using _3S.CoDeSys.DeviceObject;
using _3S.CoDeSys.ObjectManagerUtilities;
using _3S.CoDeSys.POUObject;
using _3S.CoDeSys.TaskConfig;
using _3S.CoDeSys.Utilities;
using _3S.CoDeSys.VisualElem;
using Zallevia.Robotics.FTLTypes.Interface;
using Zallevia.Robotics.FTLValidation.Interface;
using Zallevia.Robotics.Resources;
using Zallevia.Robotics.Robot.RobotObjectHandle;

namespace Zallevia.Robotics.Helper
{
    public static class CoDeSysHelper
    {
        /// <summary>
        /// Cached by the VisualElemFactory property on first access and reused afterwards.
        /// </summary>
        private static IVisualElemCreatorFactory _visualElemFactory;

        /// <summary>
        /// Device type and ID pairs that IsZalleviaSoftMotionDevice compares against; types alone
        /// are checked for CPX_E_CEC_TYPE and CEPE_TYPE.
        /// </summary>
        private const int CPX_E_CEC_M1_EP_TYPE = 4102; // Device type
        private const string CPX_E_CEC_M1_EP_ID = "103D 9C52"; // Device ID

        private const int CPX_E_CEC_M1_PN_TYPE = 4102; // Device type
        private const string CPX_E_CEC_M1_PN_ID = "103D 9C50"; // Device ID

        private const int CPX_E_CEC_M1_TYPE = 4102; // Device type
        private const string CPX_E_CEC_M1_ID = "103D 9C56"; // Device ID

        private const int CPX_E_CEC_TYPE = 4097; // Device type

        private const int CEPE_TYPE = 4102; // Device type

        /// <summary>
        /// Type and ID pair that GetEtherCatMaster requires together on a device's
        /// DeviceIdentification.
        /// </summary>
        private const int ETHERCAT_MASTER_TYPE = 64;
        private const string ETHERCAT_MASTER_ID = "103D 0001";

        public static Guid CreateProjectObject(int projectHandle, string projectName, string robotName)
        {
            // One project object is created before the loop; at most one AddObject call happens,
            // because every path inside the loop returns.
            IObjectFactory objFac = APEnvironment.ObjectMgr.ObjectFactoryManager.GetFactory(new Guid(FTLProject.FTLProjectObjectFactory.ClassGuid));
            IFTLProjectObject projectObj = (IFTLProjectObject)objFac.Create();
            // The containers are already filtered to those under the named robot, so the parent
            // checks below repeat that filter for the first container.
            IEnumerable<IFTLProjectContainerObject> projectContainerObjects = GetFTLProjectContainerObjects(projectHandle, robotName);
            foreach (var projectContainerObject in projectContainerObjects)
            {
                IMetaObjectStub firstParentOfType = GetFirstParentOfType<IRobotObjectHandle>(projectHandle, projectContainerObject?.MetaObject?.ObjectGuid ?? Guid.Empty);
                // A missing or differently named robot ancestor ends the whole call with
                // Guid.Empty, not just this iteration.
                if (firstParentOfType == null) return Guid.Empty;
                if (firstParentOfType?.Name != robotName) return Guid.Empty;
                try
                {
                    Guid guidProjectObject = APEnvironment.ObjectMgr.AddObject(projectHandle, projectContainerObject.MetaObject.ObjectGuid, Guid.NewGuid(), projectObj, projectName, -1);
                    // The factory is told about the new object only after AddObject has produced
                    // its guid; any exception from either call yields Guid.Empty.
                    objFac.ObjectCreated(projectHandle, guidProjectObject);
                    return guidProjectObject;
                }
                catch (Exception)
                {
                    return Guid.Empty;
                }
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Finds the task called Common.MAIN_TASK_NAME (case-insensitive) under the task
        /// configuration of the application that contains the robot object; because
        /// GetOrCreateTaskConfigObject is used, a lookup can add a task configuration as a side
        /// effect.
        /// </summary>
        public static Guid GetMainTaskObjectGuid(this int projectHandle, Guid robotObjectGuid)
        {
            Guid guidMainTask = Guid.Empty;
            IMetaObjectStub applicationObjectMetaStub = GetFirstParentOfType<IApplicationObject>(projectHandle, robotObjectGuid);
            if (applicationObjectMetaStub == null) return guidMainTask;
            var taskConfigObject = GetOrCreateTaskConfigObject(projectHandle, applicationObjectMetaStub.ObjectGuid);
            if (taskConfigObject == null) return guidMainTask;
            foreach (var objGuid in taskConfigObject.MetaObject.SubObjectGuids)
            {
                var mos = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, objGuid);
                // Only direct children of the task configuration are checked, and the name must
                // belong to an ITaskObject.
                if (typeof(ITaskObject).IsAssignableFrom(mos.ObjectType) && mos.Name.Equals(Common.MAIN_TASK_NAME, StringComparison.InvariantCultureIgnoreCase))
                {
                    return objGuid;
                }
            }

            return guidMainTask;
        }

        public static Guid GetOrCreateTaskObject(this int projectHandle, ITaskConfigObject taskConfigObject, string taskName, Action<Guid> afterNewTaskCreated = null)
        {
            if (taskConfigObject == null) throw new NullReferenceException($"{Resources.Resources.Error_CouldNotCreate_Message} ITaskConfigObject");

            // Name matching here is exact and case-sensitive, unlike the main task lookup above.
            var taskObject = taskConfigObject.Tasks.FirstOrDefault(x => (x.Name == taskName));
            if (taskObject != null) return taskObject.MetaObject.ObjectGuid;

            var taskObjectFactory = APEnvironment.ObjectMgr.ObjectFactoryManager.GetFactory(Common.TASK_OBJECT_FACTORY_GUID);
            Guid taskGuid = APEnvironment.ObjectMgr.AddObject(projectHandle, taskConfigObject.MetaObject.ObjectGuid, Guid.NewGuid(), taskObjectFactory.Create(), taskName, -1);
            taskObjectFactory.ObjectCreated(projectHandle, taskGuid);
            // The callback runs only for a newly created task, not when an existing one is
            // returned.
            afterNewTaskCreated?.Invoke(taskGuid);

            return taskGuid;
        }

        /// <summary>
        /// Searches only direct children of the active application for a POU whose name matches
        /// case-insensitively; returns Guid.Empty when none matches.
        /// </summary>
        public static Guid GetIPOUObjectGuid(this int projectHandle, string iPOUObjectName)
        {
            // Passed by ref, so if the given project has no active application the handle used
            // below becomes the primary project's handle.
            Guid activeApplicationGuid = GetActiveApplicationGuid(ref projectHandle);
            var appMos = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, activeApplicationGuid);
            foreach (Guid guid in appMos.SubObjectGuids)
            {
                IMetaObjectStub mos = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, guid);
                if (typeof(IPOUObject).IsAssignableFrom(mos.ObjectType))
                {
                    IPOUObject pouObject = (IPOUObject)APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, guid).Object;
                    if (pouObject?.MetaObject.Name.Equals(iPOUObjectName, StringComparison.InvariantCultureIgnoreCase) == true)
                    {
                        return APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, guid).ObjectGuid;
                    }
                }
            }

            return Guid.Empty;
        }

        /// <summary>
        /// Depth-first search under the application; returns the first IFTLGlobalVarList's meta
        /// object opened for reading, or null if none exists.
        /// </summary>
        public static IMetaObject GetFtlGvlMetaObject(int projectHandle, Guid activeApplicationGuid)
        {
            IMetaObjectStub iFtlGlobalVarList = GetFirstChildOfType<IFTLGlobalVarList>(projectHandle, activeApplicationGuid);
            if (iFtlGlobalVarList == null) return null;

            return (APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, iFtlGlobalVarList.ObjectGuid));
        }

        /// <summary>
        /// Returns null when the project is null or nothing is selected, and throws when two or
        /// more nodes are selected.
        /// </summary>
        public static IMetaObjectStub GetSingleSelectedNodeMos(IProject project)
        {
            _3S.CoDeSys.Core.Objects.ISVNode[] nodes = project?.SelectedSVNodes;

            if (nodes?.Length > 1)
            {
                throw new ArgumentOutOfRangeException(Resources.Resources.Error_SelectedNodesNotOne_Message);
            }

            return nodes?.FirstOrDefault()?.GetMetaObjectStub();
        }

        /// <summary>
        /// Lazy scan of every object in the project; each guid's stub is fetched only as
        /// enumeration reaches it.
        /// </summary>
        public static IEnumerable<Guid> FindAllObjectsOfType(int projectHandle, Type t)
        {
            Guid[] allGuids = APEnvironment.ObjectMgr.GetAllObjects(projectHandle);
            foreach (Guid guid in allGuids)
            {
                var mos = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, guid);
                if (t.IsAssignableFrom(mos.ObjectType))
                    yield return guid;
            }
        }

        /// <summary>
        /// Keeps only objects whose nearest IApplicationObject ancestor (or the object itself) is
        /// the given application; objects under no application never match, since a null guid never
        /// equals a Guid value.
        /// </summary>
        public static IEnumerable<Guid> FindObjectsOfType(this int projectHandle, Type t, Guid activeApplicationGuid)
        {
            foreach (Guid guid in FindAllObjectsOfType(projectHandle, t))
            {
                var mosApp = GetFirstParentOfType<IApplicationObject>(projectHandle, guid);
                Guid? appGuid = mosApp?.ObjectGuid;
                if (appGuid == activeApplicationGuid)
                    yield return guid;
            }
        }

        /// <summary>
        /// The ref handle lets the fallback report which project the returned guid belongs to. For
        /// example, if handle 5 has no active application and the primary project has handle 2, the
        /// caller's handle becomes 2 and the primary project's active application guid is returned.
        /// </summary>
        internal static Guid GetActiveApplicationGuid(this ref int projectHandle)
        {
            int internProjectHandle = projectHandle;
            // SingleOrDefault returns null when no project has the handle and throws if more than
            // one does.
            IProject project = APEnvironment.Engine?.Projects?.Projects?
                .SingleOrDefault(x => x?.Handle == internProjectHandle);

            Guid activeApplicationGuid = project?.ActiveApplication ?? Guid.Empty;

            if (activeApplicationGuid == Guid.Empty)
            {
                // if this is the case ==> try to get the handle and the guid of the PrimaryProject's ActiveApplication
                if (APEnvironment.Engine?.Projects?.PrimaryProject != null)
                {
                    // Falls back to 0 only if the primary project disappears between the null
                    // check and this read.
                    projectHandle = APEnvironment.Engine?.Projects?.PrimaryProject?.Handle ?? 0;
                    activeApplicationGuid = APEnvironment.Engine?.Projects?.PrimaryProject?.ActiveApplication ?? Guid.Empty;
                }
            }

            return activeApplicationGuid;
        }

        public static IDeviceObject16 GetEtherCatMaster(this int projectHandle, Guid activeApplicationGuid)
        {
            // The device that contains the application is the parent whose child nodes are
            // searched for the EtherCAT master.
            Guid parentDeviceObjectGuid = GetFirstParentOfType<IDeviceObject>(projectHandle, activeApplicationGuid).ObjectGuid;

            IProjectStructure projStruct = APEnvironment.ObjectMgr.GetProjectStructure(projectHandle);
            // Scans every node in the project structure, keeping device nodes whose direct parent
            // is that device, then takes the first whose identification matches both the master ID
            // and type.
            var masterNode = projStruct?.GetAllNodes()?.Where(t => {
                return typeof(IDeviceObject).IsAssignableFrom(t.ObjectType)
                && t.ParentNode?.ObjectGuid != null
                && t.ParentNode.ObjectGuid == parentDeviceObjectGuid;
            }).FirstOrDefault(t => (   t.GetObject(false) as IDeviceObject)?.DeviceIdentification.Id == ETHERCAT_MASTER_ID
                                    && (t.GetObject(false) as IDeviceObject)?.DeviceIdentification.Type == ETHERCAT_MASTER_TYPE);
            // Null when no node matches or the matching object is not an IDeviceObject16.
            return masterNode?.GetObject(false) as IDeviceObject16;
        }

        public static IEnumerable<IFTLProjectContainerObject> GetFTLProjectContainerObjects(int projectHandle, string robotName)
        {
            // Yields lazily each container whose nearest IRobotObjectHandle ancestor has exactly
            // the given name; containers with no robot ancestor are skipped.
            var metaObjectStubs = APEnvironment.ObjectMgrUtilities.GetAllMetaObjectStubs(projectHandle, typeof(IFTLProjectContainerObject));
            foreach (var metaObjectStub in metaObjectStubs)
            {
                var firstParentOfType = GetFirstParentOfType<IRobotObjectHandle>(projectHandle, metaObjectStub.ObjectGuid);
                if (firstParentOfType != null && firstParentOfType.Name == robotName)
                {
                    yield return (IFTLProjectContainerObject)APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, metaObjectStub.ObjectGuid).Object;
                }
            }
        }

        public static string GetFtlTypesText(int projectHandle, Guid activeApplicationGuid)
        {
            IMetaObjectStub iFtlTypes = GetFirstChildOfType<IFTLTypes>(projectHandle, activeApplicationGuid);
            if (iFtlTypes == null) return null;

            var objectToRead = APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, iFtlTypes.ObjectGuid);
            // Null means no IFTLTypes child was found; an empty string means one was found but its
            // text could not be read.
            return (objectToRead?.Object as IFTLValidationObject)?.Interface?.TextDocument?.Text ?? "";
        }

        /// <summary>
        /// Finds an object of type TObj that sits under the same top-level PLC device as
        /// objectToIdentify, comparing root device names rather than guids.
        /// </summary>
        public static IMetaObjectStub GetMosOfType<TObj>(int projectHandle, Guid objectToIdentify)
        {
            IPSNode plcDeviceNode = GetPlcDeviceNode(projectHandle, objectToIdentify);
            // Returns null if the root node cannot be found or its object no longer exists.
            if (plcDeviceNode == null || !APEnvironment.ObjectMgr.ExistsObject(projectHandle, plcDeviceNode.ObjectGuid)) return null;

            string plcDeviceObjectName = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, plcDeviceNode.ObjectGuid)
                .Name;

            var allMetaObjectStubs = APEnvironment.ObjectMgrUtilities.GetAllMetaObjectStubs(projectHandle, typeof(TObj));
            IMetaObjectStub ret = null;
            foreach (var metaObjectStub in allMetaObjectStubs)
            {
                var plcNodeOfStub = GetPlcDeviceNode(projectHandle, metaObjectStub.ObjectGuid);
                var plcNameOfStub = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, plcNodeOfStub.ObjectGuid)
                    .Name;
                // Every match overwrites ret, so the last matching stub in enumeration order is
                // returned.
                if (plcNameOfStub != plcDeviceObjectName) continue;
                ret = metaObjectStub;
            }

            return ret;
        }

        public static IOnlineDevice3 GetOnlineDevice(int projectHandle)
        {
            Guid activeApplicationGuid = GetActiveApplicationGuid(ref projectHandle);

            return GetOnlineDevice(projectHandle, activeApplicationGuid);
        }

        /// <summary>
        /// Walks from the application up to the root of its tree; only if that root is a device is
        /// an online device requested for it, otherwise null.
        /// </summary>
        private static IOnlineDevice3 GetOnlineDevice(int projectHandle, Guid applicationObjectGuid)
        {
            if (applicationObjectGuid == Guid.Empty) return null;

            var mos = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, applicationObjectGuid);

            while (mos.ParentObjectGuid != Guid.Empty)
            {
                mos = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, mos.ParentObjectGuid);
            }

            if (typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType))
                return APEnvironment.OnlineManager.GetOnlineDevice(mos.ObjectGuid) as IOnlineDevice3;

            return null;
        }

        /// <summary>
        /// Returns the first direct child of the application that is a task configuration, creating
        /// one named "Task Configuration" when none exists.
        /// </summary>
        public static ITaskConfigObject6 GetOrCreateTaskConfigObject(this int projectHandle, Guid applicationObjectGuid)
        {
            var mos = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, applicationObjectGuid);
            foreach (var subObjectGuid in mos.SubObjectGuids)
            {
                var childMos = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, subObjectGuid);
                if (typeof(ITaskConfigObject).IsAssignableFrom(childMos.ObjectType))
                {
                    return (ITaskConfigObject6)APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, subObjectGuid).Object;
                }
            }

            var taskConfigObject = ComponentManager.Singleton?.TryCreateInstance<ITaskConfigObject6>(Common.GUID_TASKCONFIGOBJECT);
            // Null when the component manager is missing or cannot create the instance, so callers
            // must check the result.
            if (taskConfigObject == null) return null;

            var taskConfigGuid = APEnvironment.ObjectMgr.AddObject(projectHandle, applicationObjectGuid, Guid.NewGuid(), taskConfigObject, "Task Configuration", -1);

            // Re-reads the object from the object manager so the caller gets the stored instance
            // rather than the one passed to AddObject.
            return (ITaskConfigObject6)APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, taskConfigGuid).Object;
        }

        /// <summary>
        /// FindNode's second argument is passed as true; the found node is then followed up to the
        /// root of the project structure.
        /// </summary>
        public static IPSNode GetPlcDeviceNode(int projectHandle, Guid objectGuid)
        {
            return GetPlcNode(
                APEnvironment.ObjectMgr.GetProjectStructure(projectHandle)
                    .FindNode(objectGuid, true));
        }

        /// <summary>
        /// Recursively follows ParentNode until a node without parent, which is returned; a null
        /// start gives null.
        /// </summary>
        private static IPSNode GetPlcNode(IPSNode node)
        {
            if (node == null) return null;
            return node.ParentNode == null ? node : GetPlcNode(node.ParentNode);
        }

        /// <summary>
        /// Depth-first pre-order search: each child is tested, then its subtree, before the next
        /// sibling. For A with children B (child C) and D, where C and D match, C is returned.
        /// Empty guid gives null.
        /// </summary>
        public static IMetaObjectStub GetFirstChildOfType<T>(this int projectHandle, Guid objectGuid)
        {
            if (objectGuid == Guid.Empty) return null;

            var metaObject = APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, objectGuid);

            foreach (Guid guid in metaObject.SubObjectGuids)
            {
                IMetaObjectStub firstChildMos = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, guid);
                if (typeof(T).IsAssignableFrom(firstChildMos?.ObjectType)) return firstChildMos;
                
                var recursiveChildMos = GetFirstChildOfType<T>(projectHandle, guid);
                if (typeof(T).IsAssignableFrom(recursiveChildMos?.ObjectType)) return recursiveChildMos;
            }

            return null;
        }

        /// <summary>
        /// The start object itself counts as a match; the walk climbs ParentObjectGuid links until
        /// a T is found or the root is reached, and returns null if even the root is not a T.
        /// </summary>
        public static IMetaObjectStub GetFirstParentOfType<T>(this int projectHandle, Guid objectGuid)
        {
            if (objectGuid == Guid.Empty) return null;

            var mos = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, objectGuid);
            while (mos.ParentObjectGuid != Guid.Empty && !typeof(T).IsAssignableFrom(mos.ObjectType))
            {
                mos = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, mos.ParentObjectGuid);
            }

            if (typeof(T).IsAssignableFrom(mos.ObjectType))
                return mos;

            return null;
        }

        /// <summary>
        /// An iterator, so the active-application check and its exception happen only when
        /// enumeration begins, not when the method is called.
        /// </summary>
        public static IEnumerable<IRobotObjectHandle> GetRobotObjectHandles(int projectHandle)
        {
            var activeApplicationGuid = GetActiveApplicationGuid(ref projectHandle);
            var allMetaObjectStubs = APEnvironment.ObjectMgrUtilities.GetAllMetaObjectStubs(projectHandle, typeof(IRobotContainerObject));
            if (activeApplicationGuid == Guid.Empty) throw new InvalidOperationException(Resources.Resources.Error_NoActiveApplicationFound_Message);

            foreach (var metaObjectStub in allMetaObjectStubs)
            {
                var firstParentOfType = GetFirstParentOfType<IApplicationObject>(projectHandle, metaObjectStub.ObjectGuid);
                if (firstParentOfType == null) continue;
                if (firstParentOfType.ObjectGuid != activeApplicationGuid) continue;
                // Collects robot handles under each robot container whose nearest application is
                // the active one.
                foreach (var iMetaObjectStub in APEnvironment.ObjectMgrUtilities.GetAllMetaObjectStubs(projectHandle, typeof(IRobotObjectHandle), metaObjectStub.ObjectGuid))
                {
                    yield return (IRobotObjectHandle)APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, iMetaObjectStub.ObjectGuid).Object;
                }
            }
        }

        /// <summary>
        /// Reads the entry assembly's name and version to decide whether the host is new enough;
        /// the first branch needs an exact major and minor with build at least the given value.
        /// </summary>
        internal static bool IsAtLeastCodesysVersion(int major, int minor, int build)
        {
            // CODESYS.exe -> 3.5.6.30 -> checkProcess.Name => "CODESYS"
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetEntryAssembly();
            var checkProcess = assembly?.GetName().Name;

            var checkVersion = assembly?.GetName().Version;
            if (checkProcess != null && checkProcess.Equals("CODESYS") && checkVersion?.Major == major && checkVersion.Minor == minor && checkVersion.Build >= build) return true;

            // A second accepted host is a process whose name contains PluginProcessCodesys,
            // checked against its own version numbers rather than the arguments.
            if (checkProcess != null && checkProcess.Contains("PluginProcessCodesys") && (checkVersion?.Major == 2 || checkVersion?.Minor == 1 && checkVersion.Revision >= 275))
                return true;

            // Shows the version message only for the plugin process with major below 2 or when
            // neither name nor version could be read; all other failures return false silently.
            if (checkProcess != null && checkProcess.Contains("PluginProcessCodesys") && checkVersion?.Major < 2 || checkProcess == null && checkVersion == null)
                MessageBox.Show(Resources.Resources.Information_FTLVersionTooLow_Message);

            return false;
        }

        /// <summary>
        /// Any id matches when type equals CPX_E_CEC_TYPE or CEPE_TYPE; since CEPE_TYPE shares the
        /// value 4102 with the three M1 types, every type-4102 device returns true.
        /// </summary>
        public static bool IsZalleviaSoftMotionDevice(int type, string id)
        {
            if (type == CPX_E_CEC_M1_TYPE && id == CPX_E_CEC_M1_ID) return true;
            if (type == CPX_E_CEC_M1_EP_TYPE && id == CPX_E_CEC_M1_EP_ID) return true;
            if (type == CPX_E_CEC_M1_PN_TYPE && id == CPX_E_CEC_M1_PN_ID) return true;
            if (type == CPX_E_CEC_TYPE) return true;
            if (type == CEPE_TYPE) return true;

            return false;
        }

        public static bool IsRobotObjectSelected()
        {
            // Only the primary project's selection is checked; true if any selected node reads as
            // a robot object or a robot object handle.
            var nodes = APEnvironment.Engine?.Projects?.PrimaryProject?.SelectedSVNodes;
            return nodes?.Any(node => (node?.GetObjectToRead()?.Object as IRobotObject) != null
                                      || (node?.GetObjectToRead()?.Object as IRobotObjectHandle) != null) == true;
        }

        public static IVisualElemCreatorFactory VisualElemFactory => _visualElemFactory ?? (_visualElemFactory = APEnvironment.CreateVisualElemFactory());

        private static IEnumerable<IMetaObjectStub> AllObjectStubs(int nProj)
        {
            // Fun.Map gets the stub fetch and all of the project's guids as its arguments.
            return Fun.Map((Guid guid) => APEnvironment.ObjectMgr.GetMetaObjectStub(nProj, guid),
                APEnvironment.ObjectMgr.GetAllObjects(nProj));
        }

        public static IEnumerable<T> AllObjects<T>(int nProj)
        {
            // HasType is passed to Fun.Filter and Resolve to Fun.Map, so each kept stub is
            // resolved through GetObjectToRead.
            return Fun.Map(Resolve<T>, Fun.Filter(HasType<T>, AllObjectStubs(nProj)));
        }
        
        public static Task DispatchAsync(Action dispatchAction)
        {
            // Throws at once, before any Task is created, when the main frame is not yet
            // available.
            IWinFormWrapper formWrapper = APEnvironment.FrameForm;
            if (formWrapper == null)
            {
                throw new NullReferenceException(Resources.Resources.Error_CODESYS_UI_Not_Ready_Message);
            }

            // The returned Task wraps the formWrapper.Invoke call, so awaiting it waits for that
            // call to return; exceptions from it surface through the Task.
            return Task.Run(() =>
            {
                formWrapper.Invoke(dispatchAction, null);
            });
        }

        private static bool HasType<T>(IMetaObjectStub mos)
        {
            // Compares by the interface's full name through ReflectionHelper instead of
            // Type.IsAssignableFrom.
            return ReflectionHelper.CheckImplementsInterface(mos.ObjectType, typeof(T).FullName);
        }

        public static void ModifyObject<TObj>(this int projectHandle, Guid objectGuid, Func<TObj, IMetaObject> modifyFunc)
            where TObj : class
        {
            // A missing object is ignored without error; an existing object that is not a TObj
            // throws.
            if (!APEnvironment.ObjectMgr.ExistsObject(projectHandle, objectGuid)) return;

            if (!(APEnvironment.ObjectMgr.GetObjectToModify(projectHandle, objectGuid).Object is TObj objectToModify))
            {
                throw new NullReferenceException(string.Format(Resources.Resources.Error_CouldNotModifyObject_Message, typeof(TObj).Name, objectGuid));
            }


            IMetaObject metaObject = null;
            try
            {
                // modifyFunc decides what is written back: its returned meta object is stored only
                // if non-null and still open for modification. If modifyFunc throws, metaObject
                // stays null and nothing is stored.
                metaObject = modifyFunc.Invoke(objectToModify);
            }
            finally
            {
                // set IMetaObject
                if (metaObject != null && metaObject.IsToModify) APEnvironment.ObjectMgr.SetObject(metaObject, true, null);
            }
        }

        /// <summary>
        /// Never throws: empty guids and missing objects are skipped, and any exception from
        /// removal is swallowed.
        /// </summary>
        public static void RemoveObjectSecurely(this int projectHandle, Guid objectGuid)
        {
            if (objectGuid == Guid.Empty) return;
            try
            {
                if (APEnvironment.ObjectMgr.ExistsObject(projectHandle, objectGuid))
                {
                    APEnvironment.ObjectMgr.RemoveObject(projectHandle, objectGuid);
                }
            }
            catch (Exception)
            {
                //ignored
            }
        }

        /// <summary>
        /// Each guid is removed on its own, so a failing or missing entry does not stop the rest.
        /// </summary>
        public static void RemoveObjectsSecurely(int projectHandle, List<Guid> guids)
        {
            foreach (Guid innerGuid in guids)
            {
                RemoveObjectSecurely(projectHandle, innerGuid);
            }
        }

        /// <summary>
        /// Uses the stub's own ProjectHandle, so a stub from any project is resolved in that
        /// project.
        /// </summary>
        private static T Resolve<T>(IMetaObjectStub mos)
        {
            return (T)APEnvironment.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid).Object;
        }

    }
}
