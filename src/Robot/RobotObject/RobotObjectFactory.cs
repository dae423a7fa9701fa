/*
 * Registers the robot object type with the CoDeSys object framework and builds the project
 * structure the robot needs once the object sits under an application. Create makes only the bare
 * RobotObject. ObjectCreated then copies the wizard's kinematics and speed settings into it and
 * hooks a generated robot program into the EtherCAT bus task or a main task. It also adds the
 * script, SoftMotion planning and visualization tasks. Every step reads and rewrites project
 * objects by GUID through the project handle, and the one MotionWizard instance is shared by the
 * wizard page, the name control and ObjectCreated.
 */
namespace Zallevia.Robotics.Robot.RobotObject
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Windows.Forms;
    using _3S.CoDeSys;
    using _3S.CoDeSys.ApplicationObject;
    using _3S.CoDeSys.AxisGroupObject;
    using _3S.CoDeSys.Core.Components;
    using _3S.CoDeSys.Core.Objects;
    using _3S.CoDeSys.ImplementationObject;
    using _3S.CoDeSys.POUObject;
    using _3S.CoDeSys.STObject;
    using _3S.CoDeSys.TaskConfig;
    using _3S.CoDeSys.VarDeclObject;
    using _3S.CoDeSys.VisualElem;
    using _3S.CoDeSys.VisualObject;
    using Helper;
    using MotionObject;

    [TypeGuid(ClassGuid)]
    public partial class RobotObjectFactory : IObjectFactory
    {
        /// <summary>
        /// Identifies this factory type through the TypeGuid attribute on the class.
        /// </summary>
        public const string ClassGuid = "{41DCE9A6-742B-4C07-BAA3-91EA2E9F94F7}";

        /// <summary>
        /// CreateAndAddScriptTask finds or creates the task by this name in the application's task
        /// configuration.
        /// </summary>
        private const string FR_SCRIPT_CALL_NAME = "ScriptTask";
        /// <summary>
        /// HasPOU checks for this short program name, while the task is given the qualified name
        /// held in FR_SCRIPT_CALL_PRG_FULL.
        /// </summary>
        private const string FR_SCRIPT_CALL_PRG = "FR_SCRIPT_PRG";
        private const string FR_SCRIPT_CALL_PRG_FULL = "Zallevia_Robotics_3.FR_SCRIPT_PRG";

        /// <summary>
        /// Looked up by name in three places: CreateAndAddSoftmotionPlanningTask creates it, the
        /// robot's Tasks object names it, and the multicore setup moves it into the planning group.
        /// </summary>
        private const string SM_PLANNING_TASK_NAME = "SoftMotion_PlanningTask";
        /// <summary>
        /// On multicore targets this group holds the planning task and is bound to core 0.
        /// </summary>
        private const string SM_PLANNING_TASK_GROUP = "Planning";

        /// <summary>
        /// The task that calls VISU_PRG; whether this call just created it decides if visualization
        /// objects are built at all.
        /// </summary>
        private const string VISU_TASK_NAME = "VISU_TASK";
        private const string VISU_PRG = "VisuElems.VISU_PRG";

        private const string ROBOT_INTERFACE_WITH_QUALIFIED_ONLY = "{attribute 'qualified_only'}\r\nVAR_GLOBAL\r\nEND_VAR";

        /// <summary>
        /// Written as text onto the planning task's priority when the target reports multicore.
        /// </summary>
        private const int MULTICORE_SPECIFIC_PLANNING_TASK_PRIO = 1;

        /// <summary>
        /// Component GUIDs handed to ComponentManager in CreateRobotPRG to create the POU and its
        /// ST implementation.
        /// </summary>
        private static readonly Guid POUOBJECT_GUID = new Guid("{6F9DAC99-8DE1-4efc-8465-68AC443B7D08}");
        private static readonly Guid ST_IMPLEMENTATION_OBJECT_GUID = new Guid("{3B83B776-FB25-43b8-99F2-3C507C9143FC}");

        private static readonly Guid SYNC_FTL_PROJECTS_COMMAND_GUID =
            new Guid("{053C43DE-5A80-4ED6-9D93-17EB0B2DAD40}");

        /// <summary>
        /// This and the factory GUIDs that follow are resolved through ObjectFactoryManager to
        /// create the visu manager, the remote target visu client, the web visu and plain visual
        /// objects.
        /// </summary>
        private static readonly Guid VISUAL_MANAGER_OBJECT_FACTORY_GUID =
            new Guid("{03E744DB-FA4E-4651-A932-0696D74D306E}");

        private static readonly Guid REMOTE_TARGETVISU_CLIENT_OBJECT_FACTORY_GUID =
            new Guid("{DDD3A0BA-9CE0-4d7f-AEAF-9ED787831D07}");

        private static readonly Guid WEBVISU_OBJECT_FACTORY_GUID = new Guid("{00C1D27B-9568-43bd-A700-F52CA5155D5F}");
        private static readonly Guid VISUAL_OBJECT_FACTORY_GUID = new Guid("{C351E8A2-C063-47de-A429-EE0BED555955}");


        /// <summary>
        /// WizardPage creates this lazily and it is kept for the factory's lifetime, so the values
        /// entered in the wizard are still there when ObjectCreated reads them.
        /// </summary>
        private MotionWizard _wizard = null;

        #region IObjectFactory Members

        public Guid Namespace
        {
            get { return Common.GUID_POU_NAMESPACE; }
        }

        public string Name
        {
            // Name and ObjectBaseName both return RobotObjectBase.DefaultName.
            get { return RobotObjectBase.DefaultName; }
        }

        public string Description
        {
            get { return Resources.Resources.RobotObjectDescription; }
        }

        public Icon SmallIcon
        {
            get { return Zallevia.Robotics.Resources.Resources.robot; }
        }

        public Icon LargeIcon
        {
            get { return Zallevia.Robotics.Resources.Resources.robot32; }
        }

        /// <summary>
        /// Returns the same instance on every call; the first access creates it.
        /// </summary>
        public Control WizardPage
        {
            get
            {
                if (_wizard == null) _wizard = new MotionWizard();
                return _wizard;
            }
        }

        /// <summary>
        /// Typed view of WizardPage, so any access through it also creates the wizard when needed.
        /// </summary>
        private MotionWizard MotionWizard
        {
            get { return (MotionWizard) WizardPage; }
        }

        /// <summary>
        /// The name entry lives on the wizard, so asking for it creates the wizard page as well.
        /// </summary>
        public Control ObjectNameControl
        {
            get { return MotionWizard.NameControl; }
        }

        public string ObjectBaseName
        {
            get { return Name; }
        }

        public Type ObjectType
        {
            get { return typeof (RobotObject); }
        }

        /// <summary>
        /// No embedded object types; null is returned rather than an empty array.
        /// </summary>
        public Type[] EmbeddedObjectTypes
        {
            get { return null; }
        }

        /// <summary>
        /// Delegates to RobotObjectBase, which decides below which parents a robot may be placed.
        /// </summary>
        public bool AcceptsParentObject(IObject parentObject)
        {
            return RobotObjectBase.AcceptsParent(parentObject);
        }

        public IObject Create()
        {
            // Same as a batch call without arguments.
            return Create(new string[0]);
        }

        /// <summary>
        /// The batch arguments are ignored; each new object gets the id returned by
        /// Common.DetermineUniqueRobotId.
        /// </summary>
        public IObject Create(string[] stBatchArguments)
        {
            return new RobotObject(Common.DetermineUniqueRobotId());
        }

        /// <summary>
        /// Runs after the framework has added the robot object. The three checks come first and
        /// throw before anything is changed: the robot must sit below an application, that
        /// application must be the active one, and the wizard must be enabled. Only then are wizard
        /// data written and tasks, programs and visu objects added.
        /// </summary>
        public void ObjectCreated(int projectHandle, Guid robotObjectGuid)
        {
            // Filled inside the ModifyObject callback below and then used to name the generated
            // robot program.
            var robotMetaObjectName = "";

            var applicationObjectStub = projectHandle.GetFirstParentOfType<IApplicationObject>(robotObjectGuid);
            if (applicationObjectStub == null)
            {
                throw new Exception(Resources.Resources.Error_NoActiveApplicationFound_Message);
            }

            var parentApplicationGuid = applicationObjectStub.ObjectGuid;

            var activeApplicationGuid = projectHandle.GetActiveApplicationGuid();

            // Guid.Empty means the project has no active application.
            if (activeApplicationGuid == Guid.Empty)
            {
                throw new Exception(Resources.Resources.Error_NoActiveApplicationFound_Message);
            }

            // A robot below a non-active application is rejected, because the later steps look up
            // the EtherCAT master and task configuration of the active application.
            if (activeApplicationGuid != parentApplicationGuid)
            {
                throw new InvalidOperationException(Resources.Resources.
                    Error_ActiveApplicationIsNotParentApplication_Message);
            }

            // The steps below copy the wizard's kinematics and speed settings, so a disabled
            // wizard aborts creation with the robot GUID in the message.
            if (!MotionWizard.Enabled)
            {
                throw new NotSupportedException(string.Format(
                    Resources.Resources.Error_ObjectNotCreatedByWizard_Message, robotObjectGuid));
            }

            //persist Saved wizard data to RobotObject
            projectHandle.ModifyObject<IRobotObject>(robotObjectGuid, robotObjectToModify =>
            {
                robotObjectToModify.MainKinematics = MotionWizard.MainKinematic;
                robotObjectToModify.ToolKinematics = MotionWizard.ToolKinematic;
                robotObjectToModify.Limits.ReducedAxisSpeed = MotionWizard.ReducedAxisSpeedSettings;
                // The robot's project name is captured here because the robot program created
                // later is named after it.
                robotMetaObjectName = robotObjectToModify.MetaObject.Name;
                return robotObjectToModify.MetaObject;
            });

            //create and add ScriptTask, SoftmotionPlanningTask, Visu_PRG 
            long busTask;
            // busTaskGuid is null when there is no EtherCAT master, because the null-conditional
            // call then never runs; a returned Guid.Empty is handled the same way as null.
            var busTaskGuid = projectHandle.GetEtherCatMaster(activeApplicationGuid)?.GetBusTask(out busTask);
            if (busTaskGuid == null || busTaskGuid == Guid.Empty)
            {
                //no bus task exists, create default task.
                var mainTaskGuid = projectHandle.GetMainTaskObjectGuid(robotObjectGuid);

                if (mainTaskGuid == Guid.Empty)
                    mainTaskGuid = AddMainTask(applicationObjectStub);

                // The main task then receives the same EtherCAT interval, watchdog and priority
                // settings that a real bus task would get.
                AddRobotProgramCallToBusTask(projectHandle, robotMetaObjectName, applicationObjectStub, mainTaskGuid);
            }
            else
            {
                //bus task exists, add robotProgram to existing bus task
                AddRobotProgramCallToBusTask(projectHandle, robotMetaObjectName, applicationObjectStub,
                    (Guid) busTaskGuid);
            }

            // Each of these three steps goes through GetOrCreateTaskObject with a fixed task name,
            // so an existing task of that name is used instead of a new one.
            CreateAndAddScriptTask(projectHandle, parentApplicationGuid);
            CreateAndAddSoftmotionPlanningTask(projectHandle, robotObjectGuid);
            // Visu creation catches and reports its own exceptions, so a failure there does not
            // stop the multicore step that follows.
            CreateAndAddVisuObjects(projectHandle, parentApplicationGuid);
            
            // Fix multi-core behavior set timing-task info
            if (!CoDeSysHelper.IsAtLeastCodesysVersion(3, 5, 15))
                return;
            // Reached only on 3.5.15 or newer. The task configuration is only read here; if either
            // cast fails, the MultiCore test is false and nothing is changed.
            var taskConfig = projectHandle.GetFirstChildOfType<ITaskConfigObject>(activeApplicationGuid);
            var taskConfigObject = APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, taskConfig.ObjectGuid).Object as ITaskConfigObject7;
            var taskInfo = taskConfigObject?.GetITargetTaskInfo() as ITargetTaskInfo9;
            if (taskInfo?.MultiCore ?? false)
            {
                AddMultiCoreSpecificTaskConfiguration(projectHandle, taskConfigObject);
            }
        }

        /// <summary>
        /// Puts the SoftMotion planning task into its own group on core 0 with priority 1 and binds
        /// the IEC-Tasks group to core 1. Returns without changes when the task configuration or
        /// its GUID is missing.
        /// </summary>
        private static void AddMultiCoreSpecificTaskConfiguration(int projectHandle,
            ITaskConfigObject7 taskConfigObject)
        {
            var taskConfigObjectGuid = taskConfigObject?.MetaObject?.ObjectGuid ?? Guid.Empty;
            if (taskConfigObject == null || taskConfigObjectGuid == Guid.Empty)
                return;
            projectHandle.ModifyObject<ITaskConfigObject7>(taskConfigObjectGuid, taskConfigObjectToModify =>
            {
                // A new group object is built on each call, but the last statement adds it only
                // when no group of this name exists yet.
                var planningTaskGroup = taskConfigObjectToModify.CreateTaskGroup();
                planningTaskGroup.Groupname = SM_PLANNING_TASK_GROUP;
                planningTaskGroup.Core = 0;

                // The IEC-Tasks group is fetched by this fixed name and bound to core 1.
                var iecTaskGroup = taskConfigObjectToModify.GetTaskGroup("IEC-Tasks");
                iecTaskGroup.Core = 1;

                // Only a task with the planning task's name that also supports ITaskObject6 is
                // changed; the group settings are applied either way.
                var taskObject =
                    taskConfigObjectToModify.Tasks.FirstOrDefault(t => t.Name == SM_PLANNING_TASK_NAME) as
                        ITaskObject6;

                if (taskObject != null)
                {
                    taskObject.Priority = MULTICORE_SPECIFIC_PLANNING_TASK_PRIO.ToString();
                    taskObject.TaskGroup = SM_PLANNING_TASK_GROUP;
                }

                // The existing groups are kept; the planning group is added when it is missing.
                if (taskConfigObjectToModify.GetTaskGroup(SM_PLANNING_TASK_GROUP) == null)
                    taskConfigObjectToModify.SetTaskGroups(taskConfigObjectToModify.TaskGroups.Concat(new[] { planningTaskGroup }).ToArray());

                return taskConfigObjectToModify?.MetaObject;
            });
        }

        /// <summary>
        /// Finds or creates the application's task configuration and its main task, writes the main
        /// task defaults and returns the task GUID. Guid.Empty comes back when the configuration
        /// cannot be obtained or the task GUID does not exist in the project.
        /// </summary>
        private Guid AddMainTask(IMetaObjectStub applicationObjectStub)
        {
            var projectHandle = applicationObjectStub.ProjectHandle;

            var taskConfigObject = projectHandle.GetOrCreateTaskConfigObject(applicationObjectStub.ObjectGuid);
            if (taskConfigObject == null)
                return Guid.Empty;

            var mainTaskGuid = projectHandle.GetOrCreateTaskObject(taskConfigObject, Common.MAIN_TASK_NAME, null);
            if (mainTaskGuid == Guid.Empty || !APEnvironment.ObjectMgr.ExistsObject(projectHandle, mainTaskGuid))
                return Guid.Empty;

            // The defaults are written whether the task was found or just created, because no
            // creation callback is passed above.
            projectHandle.ModifyObject<ITaskObject3>(mainTaskGuid, mainTaskToModify =>
            {
                SetMainTaskDefaultValues(mainTaskToModify);
                return mainTaskToModify.MetaObject;
            });

            return mainTaskGuid;
        }

        /// <summary>
        /// Adds the robot program to the application and hooks it into the given task. Example: a
        /// robot named Robot gives the program Robot_PRG, which matches the PROGRAM header
        /// CreateRobotPRG writes, because both append _PRG to the same name.
        /// </summary>
        private void AddRobotProgramCallToBusTask(int projectHandle, string robotObjectName,
            IMetaObjectStub applicationObjectStub, Guid busTaskGuid)
        {
            var programName = robotObjectName + "_PRG";
            var robotPrg = CreateRobotPRG(robotObjectName);

            // The program is added only when no POU of that name exists, so a repeated call keeps
            // the existing program and its code.
            if (projectHandle.GetIPOUObjectGuid(programName) == Guid.Empty)
            {
                APEnvironment.ObjectMgr.AddObject(projectHandle,
                    applicationObjectStub.ObjectGuid, Guid.NewGuid(),
                    robotPrg, programName);
            }

            projectHandle.ModifyObject<ITaskObject>(busTaskGuid,
                busTaskObjectToModify =>
                {
                    // Interval, kind, watchdog and priority are overwritten with the EtherCAT
                    // values even when the task already existed.
                    busTaskObjectToModify.Interval = Common.ETHERCAT_TASK_INTERVAL;
                    busTaskObjectToModify.IntervalUnit = Common.ETHERCAT_TASK_INTERVALUNIT;
                    busTaskObjectToModify.KindOf = Common.ETHERCAT_TASK_KINDOF;
                    busTaskObjectToModify.Watchdog.Enabled = Common.ETHERCAT_TASK_WATCHDOG_ENABLED;
                    busTaskObjectToModify.Watchdog.Time = Common.ETHERCAT_TASK_WATCHDOG_TIME;
                    busTaskObjectToModify.Watchdog.TimeUnit = Common.ETHERCAT_TASK_WATCHDOG_TIMEUNIT;
                    busTaskObjectToModify.Watchdog.Sensitivity = Common.ETHERCAT_TASK_WATCHDOG_SENSITIVITY;
                    busTaskObjectToModify.Priority = Common.ETHERCAT_TASK_PRIORITY;

                    // AddIPOUObject skips the call if the task already lists this program.
                    AddIPOUObject(busTaskObjectToModify, programName);
                    return busTaskObjectToModify.MetaObject;
                });
        }

        /// <summary>
        /// Sets the CoDeSys default values specific to all ZALLEVIA Robotics Projects
        /// </summary>
        private static void SetMainTaskDefaultValues(ITaskObject3 mainTask)
        {
            // Every value comes from Common. SetVisuTaskDefaultValues writes the same set of
            // properties, down to the core, for the visu task.
            mainTask.Interval = Common.MAIN_TASK_INTERVAL;
            mainTask.IntervalUnit = Common.MAIN_TASK_INTERVALUNIT;
            mainTask.KindOf = Common.MAIN_TASK_KINDOF;
            mainTask.Watchdog.Enabled = Common.MAIN_TASK_WATCHDOG_ENABLED;
            mainTask.Watchdog.Time = Common.MAIN_TASK_WATCHDOG_TIME;
            mainTask.Watchdog.TimeUnit = Common.MAIN_TASK_WATCHDOG_TIMEUNIT;
            mainTask.Watchdog.Sensitivity = Common.MAIN_TASK_WATCHDOG_SENSITIVITY;
            mainTask.Priority = Common.MAIN_TASK_PRIORITY;
            mainTask.Implicit = Common.MAIN_TASK_IMPLICIT;
            mainTask.WithinSPSTimeSlicing = Common.MAIN_TASK_WITHIN_SPS_TIME_SLICING;
            mainTask.Core = Common.MAIN_TASK_CORE;
        }

        /// <summary>
        /// Creates the Visu-Objects including all elements needed for an emulated 3d-Visu 
        /// </summary>
        private void CreateAndAddVisuObjects(int projectHandle, Guid parentApplicationGuid)
        {
            // avoidPersistingTheVisuStuff becomes true only when this call created the visu task,
            // and the catch block then removes what was built. The GUIDs start as Guid.Empty, so
            // the cleanup can be given all of them whichever step failed.
            var avoidPersistingTheVisuStuff = false;
            var visuManagerObjectGuid = Guid.Empty;
            var visuOnlyVisualHmi3DObjectGuid = Guid.Empty;
            var emulationVisualHmi3DObjectGuid = Guid.Empty;
            var remoteVisuObjectGuid = Guid.Empty;
            var webVisuObjectGuid = Guid.Empty;
            var visuTaskResult = new VisuTaskResult(false, Guid.Empty);
            
            try
            {
                //200ms task for the Visualization
                visuTaskResult = CreateAndAddVisuTask(projectHandle, parentApplicationGuid);
                avoidPersistingTheVisuStuff = visuTaskResult.NewlyCreated;

                // An existing VISU_TASK ends the method here, so visu objects are only built
                // together with a new visu task.
                if (!visuTaskResult.NewlyCreated)
                {
                    // avoid persisting because of empty task-config
                    return;
                }

                // if we already have a visu manager, we dont want a new one with a new task each time
                var existingVisuManagerGuid = projectHandle
                    .FindObjectsOfType(typeof (IVisualManagerObject), parentApplicationGuid)
                    .FirstOrDefault();

                // FirstOrDefault yields Guid.Empty when the application has no visual manager. Any
                // existing manager stops creation, and the visu task just created stays in place.
                if (existingVisuManagerGuid != Guid.Empty)
                {
                    // avoid persisting because cms visu already exists
                    return;
                }
                
                // The factory is used below for Create, for its base name and for ObjectCreated on
                // the new manager.
                var visuManagerFactory = APEnvironment.ObjectMgr.ObjectFactoryManager.GetFactory(VISUAL_MANAGER_OBJECT_FACTORY_GUID);

                var isWebVisuAvailable = CoDeSysHelper.IsAtLeastCodesysVersion(3, 5, 18);
                // Below 3.5.15 nothing further is created, and the cast to IVisualManagerObject5
                // must also succeed before anything is added.
                if (CoDeSysHelper.IsAtLeastCodesysVersion(3, 5, 15))
                {
                    var visuManagerObject = visuManagerFactory.Create() as IVisualManagerObject5; 

                    if (visuManagerObject != null)
                    {
                        visuManagerObject.ViewSettings.StartVisu = "Visualization";
                        visuManagerObject.ViewSettings.BestFit = false; //Visu is oversized
                        visuManagerObject.ViewSettings.ClientSizeMode = VisualClientSizeMode.None;

                        // The manager is added to the project before ObjectCreated, user
                        // management and style run, because those steps reach it through its GUID.
                        visuManagerObjectGuid = APEnvironment.ObjectMgr.AddObject(projectHandle, parentApplicationGuid,
                            Guid.NewGuid(),
                            visuManagerObject, visuManagerFactory.ObjectBaseName);

                        visuManagerFactory.ObjectCreated(projectHandle, visuManagerObjectGuid);
                        CreateDefaultGroupsAndUsers(projectHandle, visuManagerObjectGuid);

                        SetDefaultVisualization(projectHandle, visuManagerObjectGuid);

                        var visualObjectFactory = APEnvironment.ObjectMgr.ObjectFactoryManager.GetFactory(VISUAL_OBJECT_FACTORY_GUID);

                        // 3D visu, only 3D objects and diags.
                        var visu3d = visualObjectFactory.Create();
                        // Each visual object gets one frame that embeds the named visualization
                        // before the object is added to the project. This first one holds only the
                        // 3D view and is named RTVVisualization, the start visu that
                        // AddRemoteTargetvisualization sets.
                        CreateFrameAndAddToVisu(projectHandle, parentApplicationGuid,
                            "Zallevia_Robotics_3.FR_CDSA_D3", visu3d as IVisualObject, 600, 1024);
                        visuOnlyVisualHmi3DObjectGuid = APEnvironment.ObjectMgr.AddObject(projectHandle, parentApplicationGuid,
                            Guid.NewGuid(),
                            visu3d, "RTVVisualization");
                        visualObjectFactory.ObjectCreated(projectHandle, visuOnlyVisualHmi3DObjectGuid);

                        var visuEmulation = visualObjectFactory.Create();
                        // The emulation visu frames a second visualization with 1210 and 1552 as
                        // its size arguments and takes the factory's base name.
                        CreateFrameAndAddToVisu(projectHandle, parentApplicationGuid,
                            "Zallevia_Robotics_3.FR_CDSA_D3_Emulation", visuEmulation as IVisualObject, 1210, 1552);
                        emulationVisualHmi3DObjectGuid = APEnvironment.ObjectMgr.AddObject(projectHandle, parentApplicationGuid,
                            Guid.NewGuid(),
                            visuEmulation, visualObjectFactory.ObjectBaseName);
                        visualObjectFactory.ObjectCreated(projectHandle, emulationVisualHmi3DObjectGuid);

                        // Both clients are created below the visu manager, not below the
                        // application.
                        remoteVisuObjectGuid = AddRemoteTargetvisualization(projectHandle, visuManagerObjectGuid);
                        webVisuObjectGuid = AddWebVisualization(projectHandle, visuManagerObjectGuid);
                    }
                }
            }
            catch (Exception ex)
            {
                // Cleanup runs only if the visu task was created in this call. The visu manager
                // and both visual objects are removed along with the task; GUIDs still at
                // Guid.Empty belong to steps that were not reached.
                if (avoidPersistingTheVisuStuff)
                {
                    CoDeSysHelper.RemoveObjectsSecurely(projectHandle, new List<Guid> { visuManagerObjectGuid, visuOnlyVisualHmi3DObjectGuid, emulationVisualHmi3DObjectGuid });
                    projectHandle.RemoveObjectSecurely(visuTaskResult.CreatedTaskGuid);

                }
                // The error is shown with the exception text after a blank line. Nothing is
                // rethrown, so ObjectCreated continues.
                APEnvironment.Engine?.MessageService?.Error(
                    Resources.Resources.Error_FailedToCreateProjectStructure_Message +
                    Environment.NewLine + Environment.NewLine + ex);
            }
        }

        /// <summary>
        /// Creates a remote target visu client below the visual manager and starts it on
        /// RTVVisualization. If the created object is not an IRemoteTargetVisualizationObject, it
        /// is still added, only without a start visu.
        /// </summary>
        private static Guid AddRemoteTargetvisualization(int projectHandle, Guid visualManagerObjectGuid)
        {
            var remoteTargetVisuClientFactory =
                APEnvironment.ObjectMgr.ObjectFactoryManager.GetFactory(
                    REMOTE_TARGETVISU_CLIENT_OBJECT_FACTORY_GUID);
            var remoteTargetVisuClient = remoteTargetVisuClientFactory.Create();
            if (remoteTargetVisuClient is IRemoteTargetVisualizationObject rtvVisu)
            {
                rtvVisu.ViewSettings.StartVisu = "RTVVisualization";
            }
            var remoteVisuObjectGuid = APEnvironment.ObjectMgr.AddObject(projectHandle, visualManagerObjectGuid,
                Guid.NewGuid(), remoteTargetVisuClient, remoteTargetVisuClientFactory.ObjectBaseName);
            remoteTargetVisuClientFactory.ObjectCreated(projectHandle, remoteVisuObjectGuid);
            return remoteVisuObjectGuid;
        }

        /// <summary>
        /// Adds a web visu below the visual manager and returns its GUID. Guid.Empty is returned
        /// when the name is not unique, or when a constraint rejects an object whose name starts
        /// with WebVisu. Any other constraint failure is rethrown to CreateAndAddVisuObjects.
        /// </summary>
        private static Guid AddWebVisualization(int projectHandle, Guid visualManagerObjectGuid)
        {
            try
            {
                var webVisuFactory = APEnvironment.ObjectMgr.ObjectFactoryManager.GetFactory(WEBVISU_OBJECT_FACTORY_GUID);
                var webVisu = webVisuFactory.Create() as IWebVisualizationObject;
                // A factory result of the wrong type becomes an exception here. It is neither of
                // the two caught below, so it reaches the caller.
                if (webVisu == null)
                {
                    throw new NullReferenceException(Resources.Resources.Error_CouldNotCreate_Message+ " IWebVisualizationObject");
                }

                // The view settings are written before the object is added, so the stored object
                // already carries them.
                webVisu.ViewSettings.StartVisu = "Visualization";
                webVisu.ViewSettings.HtmFileName = "webvisu";
                webVisu.ViewSettings.UpdateRate = 200;
                webVisu.ViewSettings.CommBufferSize = 50000;
                webVisu.ViewSettings.BestFit = false;
                webVisu.ViewSettings.ClientSizeMode = VisualClientSizeMode.TargetVisuSize;
                webVisu.ViewSettings.ClientSize = new Size(1499, 1934);

                var webVisuObjectGuid = APEnvironment.ObjectMgr.AddObject(projectHandle, visualManagerObjectGuid,
                    Guid.NewGuid(), webVisu, webVisuFactory.ObjectBaseName);
                webVisuFactory.ObjectCreated(projectHandle, webVisuObjectGuid);
                return webVisuObjectGuid;
            }
            catch (ObjectNameNotUniqueException2)
            {
                // just add one regular webvisu. 
            }
            catch (AddObjectConstraintException ex)
            {
                if (ex.Name.StartsWith("WebVisu"))
                {
                    // default webvisu already exists, we want no additional one.
                    return Guid.Empty;
                }
                throw;
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Sets the visual manager's style to the theme found below. A manager without
        /// IVisualManagerViewSettings5 is returned unchanged.
        /// </summary>
        private void SetDefaultVisualization(int projectHandle, Guid visualManagerObjectGuid)
        {
            projectHandle.ModifyObject<IVisualManagerObject5>(visualManagerObjectGuid,
                visuManagerObject =>
                {
                    var viewSettings = visuManagerObject?.ViewSettings as IVisualManagerViewSettings5;
                    if (viewSettings == null)
                    {
                        return visuManagerObject?.MetaObject;
                    }

                    // The last available style whose stored name contains "Zallevia Design Theme"
                    // is used; without a match the manager keeps its default style.
                    var style = APEnvironment.StyleListHelper
                        .GetAllAvailableStyles(null, true)
                        .LastOrDefault(t => t.DisplayNameToStore.Contains("Zallevia Design Theme"));
                    if (style != null)
                    {
                        viewSettings.VisualizationStyle = style.DisplayNameToStore;
                    }
                    return visuManagerObject.MetaObject;
                });
        }

        /// <summary>
        /// Creates a visu-task
        /// </summary>
        public VisuTaskResult CreateAndAddVisuTask(int projectHandle, Guid applicationGuid)
        {
            // Set by the callback given to GetOrCreateTaskObject, so it turns true only when that
            // callback runs.
            var newlyCreated = false;
            var taskConfigObject = projectHandle.GetOrCreateTaskConfigObject(applicationGuid);
            // Without a task configuration, the result reports no task created and an empty GUID,
            // and CreateAndAddVisuObjects then builds nothing.
            if (taskConfigObject == null)
                return new VisuTaskResult(false, Guid.Empty);

            var visuTaskGuid = projectHandle.GetOrCreateTaskObject(taskConfigObject, VISU_TASK_NAME,
                guid => newlyCreated = true);

            projectHandle.ModifyObject<ITaskObject3>(visuTaskGuid, taskObjectToModify =>
            {
                // Defaults are written only for a new task, so the settings of an existing
                // VISU_TASK stay as they are. The VISU_PRG call is added in both cases.
                if (newlyCreated)
                {
                    SetVisuTaskDefaultValues(taskObjectToModify);
                }

                AddIPOUObject(taskObjectToModify, VISU_PRG);
                return taskObjectToModify.MetaObject;
            });

            // Tells the caller whether to build visu objects, and which task to remove if that
            // fails.
            return new VisuTaskResult(newlyCreated, visuTaskGuid);
        }

        private void SetVisuTaskDefaultValues(ITaskObject3 visuTask)
        {
            visuTask.Interval = Common.VISU_TASK_INTERVAL;
            visuTask.IntervalUnit = Common.VISU_TASK_INTERVALUNIT;
            visuTask.KindOf = Common.VISU_TASK_KINDOF;
            visuTask.Watchdog.Enabled = Common.VISU_TASK_WATCHDOG_ENABLED;
            visuTask.Watchdog.Time = Common.VISU_TASK_WATCHDOG_TIME;
            visuTask.Watchdog.TimeUnit = Common.VISU_TASK_WATCHDOG_TIMEUNIT;
            visuTask.Watchdog.Sensitivity = Common.VISU_TASK_WATCHDOG_SENSITIVITY;
            visuTask.Priority = Common.VISU_TASK_PRIORITY;
            visuTask.Implicit = Common.VISU_TASK_IMPLICIT;
            visuTask.WithinSPSTimeSlicing = Common.VISU_TASK_WITHIN_SPS_TIME_SLICING;
            visuTask.Core = Common.VISU_TASK_CORE;
        }

        /// <summary>
        /// Finds or creates ScriptTask in the application's task configuration and adds the script
        /// program call to it. Interval, kind and priority are set only when the task is new.
        /// </summary>
        private void CreateAndAddScriptTask(int projectHandle, Guid applicationGuid)
        {
            var newlyCreated = false;
            //CreateScript task if not already existing
            var taskConfigObject = projectHandle.GetOrCreateTaskConfigObject(applicationGuid);
            if (taskConfigObject == null)
                return;

            var scriptTaskGuid = projectHandle.GetOrCreateTaskObject(taskConfigObject,
                FR_SCRIPT_CALL_NAME, guid => newlyCreated = true);

            projectHandle.ModifyObject<ITaskObject>(scriptTaskGuid, taskObjectToModify =>
            {
                if (newlyCreated)
                {
                    taskObjectToModify.Interval = Common.SCRIPT_TASK_OBJECT_INTERVAL;
                    taskObjectToModify.KindOf = Common.SCRIPT_TASK_OBJECT_KINDOF;
                    taskObjectToModify.Priority = Common.SCRIPT_TASK_OBJECT_PRIORITY;
                }

                if (!HasPOU(taskObjectToModify, FR_SCRIPT_CALL_PRG))
                {
                    AddIPOUObject(taskObjectToModify, FR_SCRIPT_CALL_PRG_FULL);
                }

                return taskObjectToModify.MetaObject;
            });
        }

        /// <summary>
        /// Creates the SoftMotion planning task if needed and makes it the robot's planning task.
        /// </summary>
        private void CreateAndAddSoftmotionPlanningTask(int projectHandle, Guid robotObjectGuid)
        {
            // The application is found again from the robot's GUID. Without an application or a
            // task configuration, neither the task nor the robot is changed.
            var applicationObjectStub = projectHandle.GetFirstParentOfType<IApplicationObject>(robotObjectGuid);
            var taskConfigObject = applicationObjectStub == null ? null : projectHandle.GetOrCreateTaskConfigObject(applicationObjectStub.ObjectGuid);
            if (taskConfigObject == null)
                return;

            // The returned GUID is not kept; the robot refers to the planning task by name below.
            projectHandle.GetOrCreateTaskObject(taskConfigObject, SM_PLANNING_TASK_NAME);

            projectHandle.ModifyObject<IRobotObject>(robotObjectGuid, robotObjectToModify =>
            {
                // A new Tasks object naming the planning task replaces whatever the robot held
                // before.
                robotObjectToModify.Tasks = robotObjectToModify.CreateTasksObject(SM_PLANNING_TASK_NAME);
                return robotObjectToModify.MetaObject;
            });
        }

        /// <summary>
        /// Only entries that are IPouObject count. The comparison ignores case and culture, so
        /// VISU_PRG and visu_prg match.
        /// </summary>
        private bool HasPOU(ITaskObject taskObject, string prgName)
        {
            return taskObject.POUs.OfType<IPouObject>().Any(pou =>
                pou.Name.Equals(prgName, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Adds a call to prgName unless HasPOU already finds one, so repeated calls with the same
        /// name add it once.
        /// </summary>
        private void AddIPOUObject(ITaskObject taskObject, string prgName)
        {
            if (HasPOU(taskObject, prgName))
                return;

            taskObject.POUs.Add(taskObject.CreatePOU(prgName));
        }

        /// <summary>
        /// Creates all predefined and needed visu groups and users
        /// </summary>
        private static void CreateDefaultGroupsAndUsers(int projectHandle, Guid visuManagerObjectGuid)
        {
            // Groups and users are created on the manager's modifiable copy, stored with
            // SetObject, and only afterwards given their text list indices.
            var objectManager = APEnvironment.ObjectMgr;
            var visuManagerObject = objectManager.GetObjectToModify(projectHandle, visuManagerObjectGuid)?.Object as IVisualManagerObject5;
            var visuUserManagement = visuManagerObject?.CreateVisuUserManagement();

            if (visuUserManagement == null)
            {
                throw new NullReferenceException(Resources.Resources.Error_CouldNotCreate_Message + " IVisualManagerObject5");
            }

            //Administrator
            var adminGroup = visuUserManagement.GetGroups().Create(Common.VISU_DEFAULT_GROUP_ADMIN_NAME, true, 1, TimeUnit.Minute, true, "");
            visuUserManagement.GetGroups().AddGroupToObject(adminGroup, -1, visuUserManagement);

            // Each default user gets its own random password from CreateRandomPassword. Each user
            // is added to the user management before being made a member of its group.
            var adminUser = visuUserManagement.GetUser().Create(Common.VISU_DEFAULT_USER_ADMIN_NAME, Common.VISU_DEFAULT_USER_ADMIN_FULLNAME, CreateRandomPassword(), adminGroup.Name, "", predefined: false, active: true);
            visuUserManagement.GetUser().AddUserToObject(adminUser, -1, visuUserManagement);
            adminGroup.AddMember(adminUser);

            //Service
            var serviceGroup = visuUserManagement.GetGroups().Create(Common.VISU_DEFAULT_GROUP_SERVICE_NAME, false, 1, TimeUnit.Minute, false, "");
            visuUserManagement.GetGroups().AddGroupToObject(serviceGroup, -1, visuUserManagement);

            var serviceUser = visuUserManagement.GetUser().Create(Common.VISU_DEFAULT_USER_SERVICE_NAME, Common.VISU_DEFAULT_USER_SERVICE_FULLNAME, CreateRandomPassword(), serviceGroup.Name, "", predefined: false, active: true);
            visuUserManagement.GetUser().AddUserToObject(serviceUser, -1, visuUserManagement);
            serviceGroup.AddMember(serviceUser);

            //Operator
            var operatorGroup = visuUserManagement.GetGroups().Create(Common.VISU_DEFAULT_GROUP_OPERATOR_NAME, false, 1, TimeUnit.Minute, false, "");
            visuUserManagement.GetGroups().AddGroupToObject(operatorGroup, -1, visuUserManagement);

            var operatorUser = visuUserManagement.GetUser().Create(Common.VISU_DEFAULT_USER_OPERATOR_NAME, Common.VISU_DEFAULT_USER_OPERATOR_FULLNAME, CreateRandomPassword(), operatorGroup.Name, "", predefined: false, active: true);
            visuUserManagement.GetUser().AddUserToObject(operatorUser, -1, visuUserManagement);
            operatorGroup.AddMember(operatorUser);

            //None
            var noneGroup = visuUserManagement.GetGroups().Create(Common.VISU_DEFAULT_GROUP_NONE_NAME, false, 0, TimeUnit.Minute, false, "");
            // The None group gets no user. Unlike the other three groups, it is created with 0
            // instead of 1 as its third argument.
            visuUserManagement.GetGroups().AddGroupToObject(noneGroup, -1, visuUserManagement);

            // Persists the modified manager; the GroupNameIndex values below are assigned after
            // this call.
            objectManager.SetObject(visuManagerObject.MetaObject, true);

            //Groups need to added to the Global Text List (automatically done on Login but nice to have)
            adminGroup.GroupNameIndex = visuUserManagement.GetGroups().AddGroupNameToGlobalTextList(visuManagerObjectGuid, adminGroup.Name);
            serviceGroup.GroupNameIndex = visuUserManagement.GetGroups().AddGroupNameToGlobalTextList(visuManagerObjectGuid, serviceGroup.Name);
            operatorGroup.GroupNameIndex = visuUserManagement.GetGroups().AddGroupNameToGlobalTextList(visuManagerObjectGuid, operatorGroup.Name);
            noneGroup.GroupNameIndex = visuUserManagement.GetGroups().AddGroupNameToGlobalTextList(visuManagerObjectGuid, noneGroup.Name);
        }

        /// <summary>
        /// A random password for a default visu user, so that no account can be logged into until
        /// its password is set in the visu user management.
        /// </summary>
        private static string CreateRandomPassword()
        {
            // 18 random bytes encode to exactly 24 Base64 characters with no padding, because 18
            // is a multiple of 3.
            var bytes = new byte[18];
            // Uses the cryptographic random generator from System.Security.Cryptography, disposed
            // as soon as the bytes are filled.
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Creates a Frame and assignes the visu to it
        /// </summary>
        private static void CreateFrameAndAddToVisu(int projectHandle, Guid objectGuid, string stVisuName,
            IVisualObject visualObject, int width, int height)
        {
            // The frame is built by the visual element factory under the type name VisuFbFrame and
            // cast to IFrameCreator2. Isotropic scaling scales the framed visu equally in both
            // directions.
            var frameCreator = (IFrameCreator2) CoDeSysHelper.VisualElemFactory.CreateInstance("VisuFbFrame");

            frameCreator.ScaleType = VisuEnumIsotropicType.visuIsotropie;

            // Append visu to visu manager and give it an identification
            frameCreator.SetContainedVisualizations(new string[] {stVisuName}, projectHandle, objectGuid);
            // Each frame gets a new identification GUID and is placed with 0, 0 first and width
            // and height as the last two SetRect arguments.
            var frameElement = frameCreator.CreateVisualElement("MyFrame");
            frameElement.Identification = Guid.NewGuid();
            frameElement.SetRect(0, 0, width, height);

            // The frame's Id is tied to the visual object's UniqueId only when both support the
            // newer interfaces; otherwise the frame is added without it.
            if (frameElement is IVisualElem6 frameElement6 && visualObject is IVisualObject3 visualObject3)
            {
                frameElement6.Id = visualObject3.UniqueId;
            }

            // The frame is appended to the object in memory, and the caller adds the object to the
            // project afterwards.
            visualObject.VisualElemList.Add(frameElement);
        }

        /// <summary>
        /// Builds a PROGRAM POU for the robot. Its VAR block holds six BOOL inputs and an FR_Update
        /// instance, and its ST body calls that instance with those inputs and the robot itself.
        /// Returns null when either component cannot be created.
        /// </summary>
        private IPOUObject CreateRobotPRG(string name)
        {
            var robotPrg = ComponentManager.Singleton?.TryCreateInstance<IPOUObject>(POUOBJECT_GUID);
            if (robotPrg == null)
            {
                return null;
            }

            var varBuilder = new StringBuilder();

            // Example: name Robot gives the header PROGRAM Robot_PRG, and the last call argument
            // in the body becomes Robot := Robot.
            varBuilder.AppendFormat("PROGRAM {0}\r\n", name + "_PRG");

            varBuilder.AppendLine("VAR");
            varBuilder.AppendLine("\txEnable_T1\t\t: BOOL;");
            varBuilder.AppendLine("\txEnable_T2\t\t: BOOL;");
            varBuilder.AppendLine("\txEnable_Auto\t: BOOL;");
            varBuilder.AppendLine("\txEnableSwitch\t: BOOL;");
            varBuilder.AppendLine("\txEmergencyStop\t: BOOL;");
            varBuilder.AppendLine("\txPowerApplied\t: BOOL;");
            varBuilder.AppendLine("\tfbUpdate\t\t: FR_Update;");
            
            varBuilder.Append("END_VAR");
            
            ((ITextVarDeclObject) robotPrg.Interface).TextDocument.Text = varBuilder.ToString();

            var stImplementation = ComponentManager.Singleton?.TryCreateInstance<IImplementationObject>(ST_IMPLEMENTATION_OBJECT_GUID);
            if (stImplementation == null)
            {
                return null;
            }

            // The builder is reused for the body once the declaration text has been stored.
            varBuilder.Clear();

            varBuilder.AppendLine("fbUpdate(");
            varBuilder.AppendLine("\tEnable_T1 := xEnable_T1,");
            varBuilder.AppendLine("\tEnable_T2 := xEnable_T2,");
            varBuilder.AppendLine("\tEnable_Auto := xEnable_Auto,");
            varBuilder.AppendLine("\tEnableSwitch := xEnableSwitch,");
            varBuilder.AppendLine("\tEmergencyStop := xEmergencyStop,");
            varBuilder.AppendLine("\tPowerApplied := xPowerApplied,");
            // The outputs are written with empty targets, so they stay unconnected.
            varBuilder.AppendLine("\tT1 => ,");
            varBuilder.AppendLine("\tT2 => ,");
            varBuilder.AppendLine("\tEmergencyStopActive => ,");
            varBuilder.AppendLine("\tAuto => ,");
            varBuilder.AppendFormat("\tRobot := {0}\r\n", name);
            varBuilder.AppendLine(");");

            // The implementation must be attached before its text is set, because the text is
            // written through robotPrg.Implementation.
            robotPrg.Implementation = stImplementation;
            ((ISTImplementationObject) robotPrg.Implementation).TextDocument.Text = varBuilder.ToString();

            return robotPrg;
        }

        #endregion
    }
}
