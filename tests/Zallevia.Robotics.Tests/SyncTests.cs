/*
 * Drives the FTL sync through its dialog view model, between the project and a device folder that
 * is created for each test. The constructor builds a robot with two FTL projects of two programs
 * each and points the online manager at a fresh temp folder. It logs in only after the objects
 * exist. Compare runs CompareAsync on a pool thread and blocks. Sync does the same with SyncAsync
 * and fails with the view model's messages. The assertions then read either the ftl folder's files
 * or the project objects back, and a second Compare checks that both sides agree. The last three
 * tests use the file-system model and its comparers on their own, without a session.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CoDeSysHost;
using Xunit;
using Zallevia.Robotics.FTLFileSystem;
using Zallevia.Robotics.FTLFileSystem.Comparer;
using Zallevia.Robotics.FTLSync;
using Zallevia.Robotics.FTLSync.Model;
using Zallevia.Robotics.Helper;
using _3S.CoDeSys.Core.Online;
using _3S.CoDeSys.Online;

namespace Zallevia.Robotics.Tests
{
    /// <summary>The FTL sync as the dialog drives it (its view model) between the project and the stand-in's device folder.</summary>
    public class SyncTests : IDisposable
    {
        /// <summary>
        /// Class GUID of the program factory, used to add each of the four programs in the
        /// constructor and the extra ones added by tests.
        /// </summary>
        private const string ProgramFactory = FTLProgram.FTLProgramObjectFactory.ClassGuid;
        private readonly HostSession _session = HostSession.Start();
        private readonly DialogAnswerer _dialogs = new DialogAnswerer();
        /// <summary>
        /// A new folder per test instance. The GUID in "N" format is 32 hex digits without dashes,
        /// so no test sees files left by another. Dispose deletes it.
        /// </summary>
        private readonly string _device = Path.Combine(Path.GetTempPath(), "controller-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The robot's FTL folder on the device: PlcLogic/Robot1/ftl under the device directory. It
        /// exists only once a sync or a test has written to it.
        /// </summary>
        private readonly string _ftl;
        private readonly Guid _robot, _project, _weld;

        /// <summary>Robot1 with its default project FTLProject (Main, Sub) and a project Weld (Seam, Home).</summary>
        public SyncTests()
        {
            ((OnlineManagerService)_session.Instances.GetSystemInstance<IOnlineManager>()).DeviceDirectory = _device;
            // The path segment Robot1 must match the robot name added two lines below, or every
            // file assertion looks in the wrong folder.
            _ftl = Path.Combine(_device, "PlcLogic", "Robot1", "ftl");
            var container = _session.Add(_session.ApplicationGuid, "Zallevia Robotics", "Zallevia Robotics");
            // Adding the robot creates its FTLProjects folder with a default FTLProject and its
            // GlobalVariables. That is why the next line finds FTLProject instead of adding it.
            _robot = _session.Add(container, Robot.RobotObjectHandle.RobotObjectHandleFactory.ClassGuid, "Robot1");
            _project = _session.Find("Robot1/FTLProjects/FTLProject");
            _weld = _session.Add(_session.Find("Robot1/FTLProjects"), FTLProject.FTLProjectObjectFactory.ClassGuid, "Weld");
            // Every program gets the same text, so the first compare sees nine local-only rows:
            // the robot variables, then each project, its variables and its two programs.
            foreach (var (project, name) in new[] { (_project, "Main"), (_project, "Sub"), (_weld, "Seam"), (_weld, "Home") })
            {
                SetProgram(_session.Add(project, ProgramFactory, name), "n : DINT;", "n := 1;");
            }
            // Login comes last, after every object exists. Without a connection, compare yields no
            // rows and an error message.
            _session.Login();
        }

        public void Dispose()
        {
            // The dialog answerer and the session are released before the folder is deleted. The
            // Exists check covers tests, such as a failed validation, that never create the device
            // folder.
            _dialogs.Dispose();
            _session.Dispose();
            if (Directory.Exists(_device)) Directory.Delete(_device, true);
        }

        private void SetProgram(Guid program, string variables, string statements)
        {
            // Both texts change inside one modification. The callback returns the object's meta
            // object, which ModifyObject stores.
            CoDeSysHelper.ModifyObject<IFTLProgramObject>(_session.ProjectHandle, program, p =>
            {
                p.Variables = variables;
                p.Statements = statements;
                return p.MetaObject;
            });
        }

        /// <summary>
        /// A default GUID with Full mode compares every FTL object of the project. The wait blocks
        /// until CompareItems is filled.
        /// </summary>
        private FTLSyncDialogViewModel Compare(Guid selected = default(Guid), CompareMode mode = CompareMode.Full)
        {
            var viewModel = FTLSyncDialogViewModel.Create(_session.ProjectHandle, selected, mode);
            Task.Run(() => viewModel.CompareAsync()).Wait();
            return viewModel;
        }

        /// <summary>
        /// Rows that exist only on the controller have no local name, so their remote name is used,
        /// as for "Extra". Single throws if the name matches zero rows or more than one.
        /// </summary>
        private static FTLCompareItemBase Item(FTLSyncDialogViewModel viewModel, string name) =>
            viewModel.CompareItems.Single(i => (i.LocalName ?? i.RemoteName) == name);

        private static void Sync(FTLSyncDialogViewModel viewModel)
        {
            // Blocks for the sync result. On failure, the assertion message lists the view model's
            // messages one per line.
            var result = Task.Run(() => viewModel.SyncAsync()).Result;
            Assert.True(result.IsSuccessFul, string.Join("\n", viewModel.Messages.Select(m => m.Message)));
        }

        [Fact]
        public void FirstSyncWritesTheRobotsProjectsToTheDeviceInTheFtlLayout()
        {
            var viewModel = Compare();
            // The expected order puts the robot variables first, then each project followed by its
            // variables and its programs in the order they were added.
            Assert.Equal(new[] { "Robot1.GlobalVariables", "Robot1.FTLProject", "FTLProject.Variables", "Main", "Sub", "Robot1.Weld", "Weld.Variables", "Seam", "Home" },
                viewModel.CompareItems.Select(i => i.LocalName));
            // Before any sync, every row is LocalOnly and its default action writes it to the
            // controller.
            Assert.All(viewModel.CompareItems, i => Assert.Equal((ComparisonState.LocalOnly, SyncAction.ToTarget), (i.ComparisonState, i.SelectedAction)));

            Sync(viewModel);

            // Ordinal order puts "_globalvars.tid" last, because '_' (0x5F) sorts after 'F' (0x46)
            // and 'W' (0x57). The ftl folder holds one .tt folder per project plus the robot's
            // variables file.
            Assert.Equal(new[] { "FTLProject.tt", "Weld.tt", "_globalvars.tid" }, Directory.GetFileSystemEntries(_ftl).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            // Each project folder holds a .tid and a .tip per program and its own _globalvars.tid
            // for the project variables.
            Assert.Equal(new[] { "Home.tid", "Home.tip", "Seam.tid", "Seam.tip", "_globalvars.tid" }, Directory.GetFiles(Path.Combine(_ftl, "Weld.tt")).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            // The .tip file holds a program's statements, and the .tid file holds its variables.
            Assert.Equal("n := 1;", File.ReadAllText(Path.Combine(_ftl, "FTLProject.tt", "Main.tip")));
            Assert.Equal("n : DINT;", File.ReadAllText(Path.Combine(_ftl, "FTLProject.tt", "Main.tid")));
            // A fresh compare after the sync finds every row Equal.
            Assert.All(Compare().CompareItems, i => Assert.Equal(ComparisonState.Equal, i.ComparisonState));
        }

        [Fact]
        public void ControllerChangesComeIntoTheProjectAndADeletionGoesToTheController()
        {
            Sync(Compare());
            // After a first full sync, changes are made on both sides: Main's code on the
            // controller, a new program Extra in Weld, and a whole new project Paint with its own
            // variables file.
            File.WriteAllText(Path.Combine(_ftl, "FTLProject.tt", "Main.tip"), "n := 2;");
            File.WriteAllText(Path.Combine(_ftl, "Weld.tt", "Extra.tip"), "n := 3;");
            File.WriteAllText(Path.Combine(_ftl, "Weld.tt", "Extra.tid"), "n : DINT;");
            Directory.CreateDirectory(Path.Combine(_ftl, "Paint.tt"));
            File.WriteAllText(Path.Combine(_ftl, "Paint.tt", "Spray.tip"), "n := 5;");
            File.WriteAllText(Path.Combine(_ftl, "Paint.tt", "Spray.tid"), "n : DINT;");
            File.WriteAllText(Path.Combine(_ftl, "Paint.tt", "_globalvars.tid"), "p : DINT;");
            // Home is removed only in the project, and Sub is changed only in the project. The
            // robot's variables file changes only on the controller.
            _session.Remove(_session.Find("Weld/Home"));
            SetProgram(_session.Find("FTLProject/Sub"), "n : DINT;", "n := 4;");
            File.WriteAllText(Path.Combine(_ftl, "_globalvars.tid"), "speed : REAL;");

            var viewModel = Compare();
            var main = Item(viewModel, "Main");
            // Main changed on one side only, yet the compare shows Unequal with no default action.
            // A left shift chooses ToLocal, which takes the controller's code.
            Assert.Equal((ComparisonState.Unequal, SyncAction.None), (main.ComparisonState, main.SelectedAction));
            main.ShiftSelectedActionLeft();
            // A right shift on Sub sends its local change to the controller.
            Item(viewModel, "Sub").ShiftSelectedActionRight();
            // A program found only on the controller defaults to ToLocal.
            Assert.Equal((ComparisonState.TargetOnly, SyncAction.ToLocal), (Item(viewModel, "Extra").ComparisonState, Item(viewModel, "Extra").SelectedAction));
            var home = Item(viewModel, "Home");
            // Home now exists only on the controller, like Extra, and starts from the same
            // default. Two right shifts pass through None and end at ToTarget, which removes its
            // files from the controller.
            home.ShiftSelectedActionRight();
            home.ShiftSelectedActionRight();
            Assert.Equal(SyncAction.ToTarget, home.SelectedAction);
            var robotVariables = Item(viewModel, "Robot1.GlobalVariables");
            Assert.Equal(ComparisonState.Unequal, robotVariables.ComparisonState);
            // Left takes the controller's robot variables into the project.
            robotVariables.ShiftSelectedActionLeft();

            Sync(viewModel);

            Assert.Equal("n := 2;", ((IFTLProgramObject)_session.ObjectOf(_session.Find("FTLProject/Main"))).Statements);
            var extra = (IFTLProgramObject)_session.ObjectOf(_session.Find("Weld/Extra"));
            Assert.Equal(("n := 3;", "n : DINT;"), (extra.Statements, extra.Variables));
            // Paint's rows keep their default actions and still arrive: the .tt folder becomes a
            // project under FTLProjects, and its _globalvars.tid becomes that project's Variables
            // object.
            Assert.Equal("n := 5;", ((IFTLProgramObject)_session.ObjectOf(_session.Find("FTLProjects/Paint/Spray"))).Statements);
            Assert.Equal("p : DINT;", ((IFTLProjectVariablesObject)_session.ObjectOf(_session.Find("FTLProjects/Paint/Variables"))).Variables);
            Assert.Equal("speed : REAL;", ((IRobotVariablesObject)_session.ObjectOf(_session.Find("Robot1/GlobalVariables"))).RobotVariables);
            // The ToTarget action on a row missing locally deleted the controller's file.
            Assert.False(File.Exists(Path.Combine(_ftl, "Weld.tt", "Home.tip")));
            Assert.Equal("n := 4;", File.ReadAllText(Path.Combine(_ftl, "FTLProject.tt", "Sub.tip")));
            // Once each row has been synced in its chosen direction, a new compare shows every row
            // Equal again.
            Assert.All(Compare().CompareItems, i => Assert.Equal(ComparisonState.Equal, i.ComparisonState));
        }

        [Fact]
        public void ShiftingAllLeftOnAFirstSyncMovesEachRowOneStepAndDeletesNothing()
        {
            var viewModel = Compare();
            // Every row starts at ToTarget, and one step left lands on None, not on ToLocal.
            viewModel.ShiftAllSelectedActionsLeftCommand.Execute(null);
            Assert.All(viewModel.CompareItems, i => Assert.Equal(SyncAction.None, i.SelectedAction));

            Sync(viewModel);

            // With every action None, the sync must leave each of the four programs in the
            // project.
            Assert.All(new[] { "FTLProject/Main", "FTLProject/Sub", "Weld/Seam", "Weld/Home" }, path => Assert.NotEqual(Guid.Empty, _session.Find(path)));
        }

        [Fact]
        public void RobotVariablesSyncWhileLoggedOutLeavesTheControllersFile()
        {
            // A robot variables file exists on the controller before the session logs out.
            Directory.CreateDirectory(_ftl);
            File.WriteAllText(Path.Combine(_ftl, "_globalvars.tid"), "remote : INT;");
            var robotVariables = _session.Find("Robot1/GlobalVariables");
            _session.Select(robotVariables);
            _session.Logout();
            // Logged out, a compare limited to the selected robot variables yields no rows.
            var viewModel = Compare(robotVariables, CompareMode.SelectedObject);
            Assert.Empty(viewModel.CompareItems);

            // The sync must fail without touching the device, so the controller's file keeps its
            // text.
            Assert.False(Task.Run(() => viewModel.SyncAsync()).Result.IsSuccessFul);

            Assert.Equal("remote : INT;", File.ReadAllText(Path.Combine(_ftl, "_globalvars.tid")));
        }

        [Fact]
        public void SyncWithAnFtlErrorIsStoppedByTheValidationWithItsMessage()
        {
            // An IF without END_IF in Seam makes the program text invalid.
            SetProgram(_session.Find("Weld/Seam"), "n : DINT;", "IF n THEN");
            var viewModel = Compare();

            Assert.False(Task.Run(() => viewModel.SyncAsync()).Result.IsSuccessFul);

            // The validation error reaches the view model's messages and names the missing END_IF.
            Assert.Contains(viewModel.Messages, m => m.SyncMessageType == FTLSyncHelper.SyncMessageType.Error && m.Message.Contains("END_IF"));
            // Validation runs before any write, so not even the ftl folder is created.
            Assert.False(Directory.Exists(_ftl));
        }

        [Fact]
        public void SelectedProgramLimitsTheComparisonToThatProgram()
        {
            // Nothing has been synced yet, so any other row would be LocalOnly. Filtering out
            // Equal rows must leave just Seam and its project's row.
            var viewModel = Compare(_session.Find("Weld/Seam"), CompareMode.SelectedObject);
            Assert.Equal(new[] { "Robot1.Weld", "Seam" }, viewModel.CompareItems.Where(i => i.ComparisonState != ComparisonState.Equal).Select(i => i.LocalName));
        }

        [Fact]
        public void CompareWhileLoggedOutReportsTheDeviceNotConnected()
        {
            _session.Logout();
            var viewModel = Compare();
            // Without a connection, compare returns no rows and reports an error instead.
            Assert.Empty(viewModel.CompareItems);
            Assert.Contains(viewModel.Messages, m => m.SyncMessageType == FTLSyncHelper.SyncMessageType.Error);
        }

        [Fact]
        public void SelectedObjectSyncOfANonFtlObjectIsRefused()
        {
            // The task configuration is not an FTL object. Running the sync command with argument
            // 1 on it throws, and the message names the object's type.
            _session.Select(_session.TaskConfigGuid);
            var refused = Assert.Throws<ArgumentException>(() => _session.Execute(_session.FindCommand(FTLSyncDialogCommand.ClassGuid), 1));
            Assert.Contains(string.Format(Resources.Resources.Error_FTL_FailedToSyncObjectType, "Task Configuration"), refused.Message);
        }

        [Theory]
        [InlineData("$PlcLogic$/R1/ftl/P.tt/_globalvars.tid", FTLFileType.ProjectVariables)]
        [InlineData("$PlcLogic$/R1/ftl/_globalvars.tid", FTLFileType.RobotVariables)]
        [InlineData("$PlcLogic$/R1/ftl/P.tt/Main.tid", FTLFileType.ProgramVariables)]
        [InlineData("$PlcLogic$/R1/ftl/P.tt/Main.tip", FTLFileType.ProgramCode)]
        public void FileTypeFollowsTheFileAndItsFolder(string path, FTLFileType type)
        {
            // The type follows from the file name and its folder. A _globalvars.tid inside a .tt
            // folder holds project variables, and directly under ftl it holds robot variables. Any
            // other .tid holds program variables, and a .tip holds program code.
            Assert.Equal(type, new FTLFile(path).Type);
        }

        [Fact]
        public void ComparersHashPathsDifferingOnlyInCaseAlike()
        {
            var file = new FTLFile("$PlcLogic$/R1/ftl/P.tt/Main.tip") { Content = new MemoryStream(new byte[] { 1 }) };
            // Distinct calls GetHashCode and Equals, so both must ignore case. The fast comparer
            // also treats the file with content and the one without as one.
            Assert.Single(new[] { file, new FTLFile("$PlcLogic$/R1/ftl/p.tt/main.tip") }.Distinct(new FTLFileFastEqualityComparer()));
            var projects = new[] { new FTLFileSystem.FTLProject("$PlcLogic$/R1/ftl/P.tt", "R1"), new FTLFileSystem.FTLProject("$PlcLogic$/R1/ftl/p.tt", "R1") };
            // The fast and the full project comparers both merge "P.tt" and "p.tt".
            Assert.Single(projects.Distinct(new FTLProjectFastEqualityComparer()));
            Assert.Single(projects.Distinct(new FTLProjectFullEqualityComparer()));
        }

        [Fact]
        public void AProjectIsContentInitializedWhileAProgramFileIs()
        {
            var project = new FTLFileSystem.FTLProject("$PlcLogic$/R1/ftl/P.tt", "R1");
            var program = new FTLFileSystem.FTLProgram { CodeFile = new FTLFile("$PlcLogic$/R1/ftl/P.tt/Main.tip") };
            // A project's initialized state follows from its programs' files. Marking the code
            // file after adding the program makes the project report true.
            project.AddProgram(program);
            program.CodeFile.IsContentDataInitialized = true;
            Assert.True(project.IsContentDataInitialized);
            project.RemoveProgram(program);
            // Removing the only program makes the project report false again.
            Assert.False(project.IsContentDataInitialized);
        }
    }
}
