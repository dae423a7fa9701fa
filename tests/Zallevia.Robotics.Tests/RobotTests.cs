/*
 * Drives the robot parts of the plug-in through HostSession: the container, the robot handle with
 * its linked robot object, the editor view models, FTLGvl, robot variables and the customized edit
 * commands. AddRobot runs the robot factory's wizard page, optionally choosing kinematics through
 * ControlCreation.Choose, and then adds the handle. Answering opens a DialogAnswerer that appends
 * each answered text to Shown. Where the factory has to see CODESYS.exe as its entry assembly, a
 * static callback runs in a separate AppDomain and passes strings back with SetData. One test
 * starts the host executable under mono with a script and checks slices of its output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using _3S.CoDeSys.AxisGroupEditor;
using _3S.CoDeSys.AxisGroupObject;
using _3S.CoDeSys.Core.Commands;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.LibManObject;
using _3S.CoDeSys.OnlineUI;
using _3S.CoDeSys.TaskConfig;
using _3S.CoDeSys.VisualObject;
using CoDeSysHost;
using Xunit;
using Zallevia.Robotics.MotionObject;
using Zallevia.Robotics.Robot;
using Zallevia.Robotics.Robot.ConfigurationTabs.AdvancedTab;
using Zallevia.Robotics.Robot.ConfigurationTabs.BaseTab;
using Zallevia.Robotics.Robot.ConfigurationTabs.LimitsTab;
using Zallevia.Robotics.Robot.CustomizedCommands;
using Zallevia.Robotics.Robot.FtlGvl;
using Zallevia.Robotics.Robot.RobotObject;
using Zallevia.Robotics.Robot.RobotObjectHandle;
using Zallevia.Robotics.Robot.RobotVariables;

namespace Zallevia.Robotics.Tests
{
    /// <summary>The robot through the host: container, robot, robot language model, editor view models, FTLGvl, robot variables, edit commands.</summary>
    public class RobotTests
    {
        /// <summary>
        /// ClassGuid is a string constant, so it can be passed wherever the session expects a
        /// factory's class id.
        /// </summary>
        private const string Handle = RobotObjectHandleFactory.ClassGuid;

        private static Guid AddRobot(HostSession s, Guid container, string name, string main = null, string tool = null)
        {
            // The wizard page of the handle factory, offered for this container; it must be a
            // MotionWizard.
            var wizard = (MotionWizard)s.WizardPageOf(s.FindFactory(Handle, container), container);
            if (main != null)
            {
                // Picks the first offered kinematic whose name ends with the tool name when a tool
                // is asked for, else with the main name. With no tool given, the NUL suffix
                // matches no name, so FirstOrDefault returns null and no tool is chosen.
                ControlCreation.Choose = (offered, isTool) => offered.FirstOrDefault(k => k.ToString().EndsWith((isTool ? tool : main) ?? "\0"));
                // The user's click (Mono's PerformClick does nothing on a page that is not shown).
                var button = wizard.Controls.Find("SelectKinematicButton", true)[0];
                // The click is raised through the protected OnClick. Choose is reset in finally so
                // no later call inherits the selector.
                try { typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(button, new object[] { EventArgs.Empty }); }
                finally { ControlCreation.Choose = null; }
            }
            // Returns the guid of the new handle.
            return s.Add(container, Handle, name);
        }

        /// <summary>Texts of the dialogs answered (collected, never thrown from the answerer's handler).</summary>
        private readonly List<string> Shown = new List<string>();

        /// <summary>
        /// Returned as IDisposable so callers can write using (Answering()). The answered texts
        /// pile up in Shown for the whole test.
        /// </summary>
        private IDisposable Answering()
        {
            var dialogs = new DialogAnswerer();
            dialogs.Answered += (c, t) => Shown.Add(t);
            return dialogs;
        }

        [Fact]
        public void ContainerAddsFtlGvlLibrariesAndMenuAndIsRefusedASecondTime()
        {
            using (var s = HostSession.Start())
            using (Answering())
            {
                // Switched off first, so the assertion after adding the container proves that the
                // add turns it back on.
                APEnvironment.CreateVisualProjectSettings().UsePropertyHandling = false;
                var container = s.Add(s.ApplicationGuid, "Zallevia Robotics", "Zallevia Robotics");

                // Right after creation, the container's only child is FTLGvl.
                Assert.Equal(new[] { "FTLGvl" }, s.Children(container).Select(s.NameOf));
                var loader = (LibraryLoader)s.Instances.GetSystemInstance<ILibraryLoader>();
                // Each of the three libraries must be referenced in the application.
                foreach (var lib in new[] { "Zallevia_Robotics_3", "Zallevia_RTV_Panel_3", "Zallevia_Teach_Language_3" })
                    Assert.NotEmpty(loader.GetReferencedLibraries(s.ProjectHandle, s.ApplicationGuid, lib, "Zallevia", true, false));
                Assert.Contains(Resources.Resources.Information_AddedFTLMenuEntry_Message, s.DumpMessages());
                Assert.True(APEnvironment.CreateVisualProjectSettings().UsePropertyHandling);

                // A second container in the same application is refused with ArgumentException.
                Assert.Throws<ArgumentException>(() => s.Add(s.ApplicationGuid, "Zallevia Robotics", "Second"));
            }
        }

        /// <summary>
        /// Adding robots with their tasks and visualization, renaming and removing them, through the host program: under the
        /// test runner the entry assembly is not CODESYS.exe, so the robot factory's version check (rightly) leaves out the
        /// visualization manager; CODESYS.exe runs the script itself.
        /// </summary>
        [Fact]
        public void HostAddsRobotHandleWithLinkedRobotTasksVisuAndChildrenFollowingRenameAndRemove()
        {
            // One script line per host command. Adding 1Robot is the line expected to be refused,
            // and every later line still runs.
            var script = Path.GetTempFileName();
            File.WriteAllLines(script, new[]
            {
                "select Application", "add \"Zallevia Robotics\" \"Zallevia Robotics\"", "select \"Zallevia Robotics\"",
                "add Robot 1Robot", "add Robot Robot1", "build", "rename \"Zallevia Robotics/Robot1\" Robot2", "dump",
                "remove \"Zallevia Robotics/Robot2\""
            });
            var info = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CODESYS.exe")}\" --script \"{script}\"")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            // Makes Mono ignore case and separator differences in file paths.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            string output;
            using (var host = Process.Start(info))
            {
                // Standard error is read asynchronously while standard output is read to the end,
                // so neither pipe can fill up and stall the child.
                var error = host.StandardError.ReadToEndAsync();
                output = host.StandardOutput.ReadToEnd().Replace("\r", "");
                // Two minutes at most. The script is removed before the exit code is checked, and
                // the message of a failed check carries both streams.
                Assert.True(host.WaitForExit(120000), "host did not end");
                File.Delete(script);
                Assert.True(host.ExitCode == 1, output + error.Result); // the one refused line
            }

            Assert.Contains("> add Robot 1Robot\n! ArgumentException: The wizard refuses '1Robot' in 'RobotNameTextBox'.", output);
            // Cuts the output between the build and rename prompts, so the assertions see only
            // what the build printed.
            var built = output.Substring(output.IndexOf("> build"), output.IndexOf("> rename") - output.IndexOf("> build"));
            Assert.Contains("Robot1 : Zallevia_Robotics_3.FR_Robot := (\n\tAxisGroup := AxisGroupGVL_agRobot1_AxisGroup.Robot1_AxisGroup,", built);
            Assert.Contains("Robot := Robot1", built);
            // The dump after the rename: the handle and robot are now Robot2 with their children,
            // while Robot1_PRG keeps its old name.
            var renamed = output.Substring(output.IndexOf("> dump"), output.IndexOf("> remove") - output.IndexOf("> dump"));
            Assert.Contains(string.Join("\n", "    Task Configuration [TaskConfigObject]", "      MainTask [TaskObject]", "      ScriptTask [TaskObject]",
                "      SoftMotion_PlanningTask [TaskObject]", "      VISU_TASK [TaskObject]", "    Zallevia Robotics [RobotContainerObject]",
                "      FTLGvl [FTLGlobalVarList]", "      Robot2 [RobotObjectHandle]", "        GlobalVariables [RobotVariablesObject]",
                "        FTLProjects [FTLProjectsContainerObject]", "          FTLProject [FTLProjectObject]",
                "            Variables [FTLProjectVariablesObject]", "    Robot2 [RobotObject]", "    Robot1_PRG [POUObject]",
                "    Visualization Manager [VisualManagerObject]", "      TargetVisu [RemoteTargetVisualization]", "      WebVisu [WebVisualization]",
                "    RTVVisualization [Visualization]", "    Visualization [Visualization]"), renamed);
            Assert.DoesNotContain("Error", renamed);
            // Everything after the final prompt: Robot2 is gone after removal, but Robot1_PRG
            // stays.
            var removed = output.Substring(output.IndexOf("> (end)"));
            Assert.DoesNotContain("Robot2", removed);
            Assert.Contains("Robot1_PRG [POUObject]", removed);
        }

        [Fact]
        public void ARemovedRobotAddsNothingToTheNextBuild()
        {
            using (var s = HostSession.Start())
            using (Answering())
            {
                var container = s.Add(s.ApplicationGuid, "Zallevia Robotics", "Zallevia Robotics");
                AddRobot(s, container, "RobA");
                // RobB is removed before the only build, so it must leave no implicit axis group
                // call.
                s.Remove(AddRobot(s, container, "RobB"));
                s.Build();

                // ImplicitCalls is a static dictionary keyed by axis group name, filled during the
                // build.
                Assert.Contains("RobA_AxisGroup", AxisObjectLMCreation.ImplicitCalls.Keys);
                Assert.DoesNotContain("RobB_AxisGroup", AxisObjectLMCreation.ImplicitCalls.Keys);
            }
        }

        /// <summary>
        /// The robot factory sets up the task groups only inside CODESYS.exe (it checks the entry assembly), so the host
        /// session runs in a domain entered through CODESYS.exe (asked for its usage only, it opens no window).
        /// </summary>
        [Fact]
        public void AddingARobotOnAMulticoreTargetKeepsTheUsersTaskGroup()
        {
            // Element 0 is the task group list and element 1 is the user list, in the order the
            // names are passed.
            var data = InCodesysDomain(AddRobotOnMulticoreTarget, "groups", "users");
            // The user's Vision group is kept between the existing group and the added Planning
            // group.
            Assert.Equal("IEC-Tasks, Vision, Planning", data[0]);
            Assert.Equal("Admin, Service, Operator", data[1]); // none has a built-in password
        }

        /// <summary>Runs the callback in a domain entered through CODESYS.exe and returns the data it set under the names.</summary>
        private static object[] InCodesysDomain(CrossAppDomainDelegate callback, params string[] names)
        {
            // Uses the current setup information, so the new domain resolves assemblies from the
            // same base directory.
            var domain = AppDomain.CreateDomain("CODESYS", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // Entering through CODESYS.exe makes it the entry assembly of the domain before
                // the callback runs.
                domain.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CODESYS.exe"), new[] { "--script" });
                // The callback must be static, because it is marshalled into the other domain and
                // runs there.
                domain.DoCallBack(callback);
                return names.Select(domain.GetData).ToArray();
            }
            finally
            {
                // Unloaded even when the callback throws, so each call starts from a fresh domain.
                AppDomain.Unload(domain);
            }
        }

        private static void AddRobotOnMulticoreTarget()
        {
            using (var s = HostSession.Start())
            using (new DialogAnswerer())
            {
                var device = s.ObjectManager.GetObjectToModify(s.ProjectHandle, s.DeviceGuid);
                ((_3S.CoDeSys.DeviceObject.DeviceObject)device.Object).Cores = 2;
                s.ObjectManager.SetObject(device, true, null);
                var tasks = s.ObjectManager.GetObjectToModify(s.ProjectHandle, s.TaskConfigGuid);
                var config = (ITaskConfigObject7)tasks.Object;
                var vision = config.CreateTaskGroup();
                vision.Groupname = "Vision";
                // Vision is appended to the existing task groups; the array is set back as a whole
                // and stored with SetObject.
                config.SetTaskGroups(config.TaskGroups.Concat(new[] { vision }).ToArray());
                s.ObjectManager.SetObject(tasks, true, null);

                AddRobot(s, s.Add(s.ApplicationGuid, "Zallevia Robotics", "Zallevia Robotics"), "Robot1");
                AppDomain.CurrentDomain.SetData("groups", string.Join(", ", ((ITaskConfigObject7)s.ObjectOf(s.TaskConfigGuid)).TaskGroups.Select(g => g.Groupname)));
                var users = ((VisualManagerObject)s.ObjectOf(s.Find("Visualization Manager"))).UserManagement.Users.Cast<VisuUser>().ToList();
                // Keeps a user only if the password has at least 16 characters and no other user
                // has the same password. For example, two users sharing a password both drop out.
                AppDomain.CurrentDomain.SetData("users", string.Join(", ", users.Where(u => u.Password.Length >= 16 && !users.Any(o => o != u && o.Password == u.Password)).Select(u => u.Name)));
            }
        }

        [Fact]
        public void RenamingTheRobotsGlobalVariablesIsRefused()
        {
            using (var s = HostSession.Start())
            using (Answering())
            {
                AddRobot(s, s.Add(s.ApplicationGuid, "Zallevia Robotics", "Zallevia Robotics"), "Robot1");
                var variables = s.Find("Robot1/GlobalVariables");

                // Renaming must throw, and the next line proves that the name stayed
                // GlobalVariables.
                Assert.Throws<InvalidOperationException>(() => s.Rename(variables, "Variables2"));
                Assert.Equal("GlobalVariables", s.NameOf(variables));
            }
        }

        /// <summary>
        /// Kin_CAxis_Tool is expected to be kept as the tool with 4 reduced axis speeds. Kin_Wrist3
        /// is expected to leave no tool kinematic and 3 reduced axis speeds.
        /// </summary>
        [Theory]
        [InlineData("Kin_CAxis_Tool", "ZALLEVIA_ROBOTICS_TRAFO.Kin_CAxis_Tool", 4)]
        [InlineData("Kin_Wrist3", null, 3)]
        public void WizardKeepsOnlyAToolKinematicAllowedByTheMainKinematic(string tool, string expected, int reducedAxes)
        {
            using (var s = HostSession.Start())
            using (Answering())
            {
                var container = s.Add(s.ApplicationGuid, "Zallevia Robotics", "Zallevia Robotics");
                var handle = AddRobot(s, container, "Robot1", "Kin_EXCT", tool);
                // The robot object is reached through the handle, and the next line checks that it
                // links back to that handle.
                var robot = ((IRobotObjectHandle)s.ObjectOf(handle)).LinkedRobotObject;

                Assert.Equal(handle, robot.LinkedRobotObjectHandleGuid);
                Assert.Equal("SoftMotion_PlanningTask", robot.Tasks.PlanningTaskName);
                Assert.Equal("ZALLEVIA_ROBOTICS_TRAFO.Kin_EXCT", robot.MainKinematics.FBName);
                Assert.Equal(expected, robot.ToolKinematics?.FBName);
                Assert.Equal(reducedAxes, robot.Limits.ReducedAxisSpeed.Count);
                Assert.Equal("Linear", robot.Limits.RepositionMode); // the T portal repositions linearly
            }
        }

        [Fact]
        public void BuildPutsAxisGroupAndRobotGvlWithValuesSetInTheViewModels()
        {
            using (var s = HostSession.Start())
            using (Answering())
            {
                var container = s.Add(s.ApplicationGuid, "Zallevia Robotics", "Zallevia Robotics");
                var handle = AddRobot(s, container, "Robot1", "Kin_Gantry3");
                var editor = new RobotEditor();
                editor.SetObject(s.ProjectHandle, handle);

                // The view models are used only through their setters, which write into the
                // editor's robot; editor.Save stores all three before the build.
                new BaseTabItemViewModel(editor) { TranslateX = 12.5, RotateZ = 90 };
                new LimitsTabItemViewModel(editor) { MovementMaxSpeed = 250 };
                new AdvancedTabItemViewModel(editor).RepositionMode = Resources.Resources.MovementType_Ptp;
                editor.Save(true);
                var text = s.Build();

                Assert.Contains("Robot1_AxisGroup_Kin : SM3_Robotics.Kin_Gantry3", text);
                Assert.Contains("Robot1 : Zallevia_Robotics_3.FR_Robot := (", text);
                // TranslateX 12.5 appears as X, and RotateZ 90 appears as A, of the offset.
                Assert.Contains("MCSOffset := (X := 12.5, Y := 0, Z := 0, A := 90, B := 0, C := 0)", text);
                Assert.Contains("lrSpeed := 250,", text);
                // The Ptp resource text chosen in the view model becomes repos_mode_ptp in the
                // generated code.
                Assert.Contains("RepositionMode := FR_REPOS_MODE.repos_mode_ptp", text);
                Assert.Contains("SystemVariables := ADR(FTLGvl_VarInfo_GVL.Variables)", text);
            }
        }

        [Fact]
        public void TabErrorsOfAConveyorAndOfAMissingMainKinematicStayAndAMissingRobotIsBorne()
        {
            using (var s = HostSession.Start())
            using (Answering())
            {
                var container = s.Add(s.ApplicationGuid, "Zallevia Robotics", "Zallevia Robotics");
                var handle = AddRobot(s, container, "Robot1");
                var editor = new RobotEditor();
                editor.SetObject(s.ProjectHandle, handle);
                var limits = new LimitsTabItemViewModel(editor) { HasMainKinematic = false };
                // Setting the same false value again must not clear the error that the first set
                // raised.
                limits.HasMainKinematic = false; // the next reload, still without main kinematic
                Assert.True(limits.ErrorMessages.ContainsKey(nameof(limits.HasMainKinematic)));

                var belt = new Conveyor.ConveyorEditor();
                try { belt.SetObject(s.ProjectHandle, s.Add(container, "Conveyor", "Belt1")); } catch (Exception) { } // no WPF view under Mono
                // An error put into a conveyor's view model must come out of the build as an error
                // prefixed with the conveyor's name.
                new Conveyor.ConveyorViewModel(belt).ErrorMessages["ConveyorResolution"] = "Invalid";
                Assert.Contains("{error 'Belt1: Invalid' show_precompile show_compile}", s.Build());

                // With the robot removed, SetObject(null) on view models built with and without
                // the editor must not throw.
                s.Remove(handle);
                new BaseTabItemViewModel().SetObject(null);
                new BaseTabItemViewModel(editor).SetObject(null);
                new LimitsTabItemViewModel(editor).SetObject(null);
            }
        }

        [Fact]
        public void ReplacedConfiguratorsDisposedPagesAndARemovedMainKinematicAreLetGo()
        {
            using (var s = HostSession.Start())
            using (Answering())
            {
                var container = s.Add(s.ApplicationGuid, "Zallevia Robotics", "Zallevia Robotics");
                var editor = new RobotEditor();
                editor.SetObject(s.ProjectHandle, AddRobot(s, container, "Robot1", "Kin_EXCT", "Kin_CAxis_Tool"));
                var main = new Robot.ConfigurationTabs.KinematicTab.KinematicTabItemViewModel(editor);
                var tool = new Robot.ConfigurationTabs.WristTab.WristTabItemViewModel(editor);
                var axes = new AdvancedTabItemViewModel(editor);
                // The second Reload and ReloadToolKinematicsConfigurator replace the configurators
                // read here, so the old ones are then detached.
                main.Reload();
                axes.Reload();
                var oldMain = (KinematicsConfigurator)main.MainKinematicsConfigurator;
                var oldTool = (KinematicsConfigurator)tool.ToolKinematicsConfigurator;
                main.Reload();
                tool.ReloadToolKinematicsConfigurator();
                var changes = 0;
                main.MainKinematicsChanged += (o, e) => changes++;
                tool.ToolKinematicValueChanged += (o, e) => changes++;
                // Values changed on the replaced configurators must raise no event on the view
                // models, so the count stays zero.
                oldMain.SetValue("dOffsetX", "5");
                oldTool.SetValue("dToolLength", "5");
                Assert.Equal(0, changes);

                // With no main kinematic, the tool kinematic can neither be configured nor
                // selected.
                editor.GetAxisGroupObject(false).MainKinematics = null;
                tool.ReloadToolKinematicsConfigurator();
                axes.Reload();
                Assert.False(tool.IsToolKinematicConfigurable || axes.IsToolKinematicSelectionEnabled);

                // An editor that never received an object. Its pages are created and disposed, and
                // its private EditorIsInitialized field, read by reflection, must still be null.
                var closed = new RobotEditor();
                foreach (var page in new TabPage[] { new AdvancedConfigTabPage("Axes", closed), new LimitsConfigTabPage("Limits", closed), new BaseConfigTabPage("Base", closed), new Robot.ConfigurationTabs.WristTab.WristConfigTabPage("Tool", closed),
                    new Robot.ConfigurationTabs.KinematicTab.KinematicConfigTabPage("Kinematic", closed) })
                    page.Dispose(); // as the editor disposes its pages
                Assert.Null(typeof(RobotEditor).GetField(nameof(RobotEditor.EditorIsInitialized), BindingFlags.NonPublic | BindingFlags.Instance).GetValue(closed));
            }
        }

        [Fact]
        public void FtlGvlPutsAllGlobalBlocksTheirVarInfoAndAWarningForARejectedDeclaration()
        {
            using (var s = HostSession.Start())
            using (Answering())
            {
                s.Add(s.ApplicationGuid, "Zallevia Robotics", "Zallevia Robotics");
                var meta = s.ObjectManager.GetObjectToModify(s.ProjectHandle, s.Find("FTLGvl"));
                ((FTLGlobalVarList)meta.Object).Interface.TextDocument.Text = "VAR_GLOBAL\n  g : REAL;\nEND_VAR\nVAR_GLOBAL\n  n : ARRAY[0..4] OF DINT;\n  h : INT;\n  m : ARRAY[0..N] OF DINT;\nEND_VAR";
                s.ObjectManager.SetObject(meta, true, null);
                var text = s.Build();

                // Both blocks are copied unchanged into the generated GVL, compared after removing
                // carriage returns.
                Assert.Contains("// GVL FTLGvl\nVAR_GLOBAL\n  g : REAL;\nEND_VAR\nVAR_GLOBAL\n  n : ARRAY[0..4] OF DINT;", text.Replace("\r", ""));
                // Only g and n are counted: 2.
                Assert.Contains("VariablesCount : UDINT := 2;", text);
                Assert.Contains("vin : __SYSTEM.VAR_INFO := __VARINFO(FTLGvl.n);", text);
                Assert.DoesNotContain("FTLGvl.h", text);
                Assert.DoesNotContain("FTLGvl.m", text); // a bound that is no number is rejected, not kept as a DINT
                // The accepted variables list keeps declaration order: g, then n.
                Assert.Equal(new[] { "g", "n" }, ((FTLGlobalVarList)s.ObjectOf(s.Find("FTLGvl"))).ValidFTLVariables.globalVars.Select(v => v.name));
                Assert.Contains("// GVL FTLGvl_WARNING_GVL", text);
                // The warning message quotes the rejected declaration h : INT.
                Assert.Contains(s.DumpMessages().Split('\n'), m => m.Contains("Warning") && m.Contains("h : INT"));
            }
        }

        [Fact]
        public void RobotVariablesEditorShowsAndWritesTheRobotVariables()
        {
            using (var s = HostSession.Start())
            using (Answering())
            {
                AddRobot(s, s.Add(s.ApplicationGuid, "Zallevia Robotics", "Zallevia Robotics"), "Robot1");
                var variables = s.Find("Robot1/GlobalVariables");
                var meta = s.ObjectManager.GetObjectToModify(s.ProjectHandle, variables);
                ((IRobotVariablesObject)meta.Object).RobotVariables = "a : BOOL";
                s.ObjectManager.SetObject(meta, true, null);

                // The editor shows the stored text. SetControl types the new text, and closing the
                // editor writes it back to the object.
                var editor = s.Open(variables);
                Assert.Equal("a : BOOL", editor.View.Control.Controls.Find("ProjectVariablesEditor", true).Single().Text);
                HostSession.SetControl(editor.View.Control, "ProjectVariablesEditor", "speed : REAL");
                s.Close(editor);
                Assert.Equal("speed : REAL", ((IRobotVariablesObject)s.ObjectOf(variables)).RobotVariables);
            }
        }

        /// <summary>
        /// Records the arguments it is run with in Ran, and offers "selection" as its own batch
        /// arguments, so a test can see whether a wrapper forwarded them.
        /// </summary>
        private sealed class StandardCommand : IStandardCommand
        {
            public string[] Ran;
            public Guid Category => Guid.Empty;
            public string Name => "Cut";
            public string Description => Name;
            public string ToolTipText => Name;
            public System.Drawing.Icon SmallIcon => null;
            public System.Drawing.Icon LargeIcon => null;
            public bool Enabled => true;
            public string[] BatchCommand => null;
            public void AddedToUI() { }
            public void RemovedFromUI() { }
            public void ExecuteBatch(string[] arguments) => Ran = arguments;
            public bool IsVisible(bool bContextMenu) => true;
            public string[] CreateBatchArguments() => new[] { "selection" };
        }

        [Fact]
        public void CutCopyPasteAreDisabledWhileARobotOrHandleIsSelectedAndStandardOtherwise()
        {
            using (var s = HostSession.Start())
            using (Answering())
            {
                var handle = AddRobot(s, s.Add(s.ApplicationGuid, "Zallevia Robotics", "Zallevia Robotics"), "Robot1");
                var original = new StandardCommand();
                // Each customized command must be disabled on the handle and on the robot object,
                // and enabled on GlobalVariables.
                foreach (var command in new CustomizedRobotCommandBase[] { new CustomizedCutCommand(), new CustomizedCopyCommand(), new CustomizedPasteCommand() })
                {
                    s.Select(handle);
                    Assert.False(command.GetEnabled(original));
                    s.Select(s.Find("Application/Robot1"));
                    Assert.False(command.GetEnabled(original));
                    s.Select(s.Find("Robot1/GlobalVariables"));
                    Assert.True(command.GetEnabled(original));
                    // Ran holding "selection" shows that the wrapper took the original's batch
                    // arguments and handed them to the original's ExecuteBatch.
                    command.ExecuteBatch(command.CreateBatchArguments(false, original), original);
                    Assert.Equal(new[] { "selection" }, original.Ran);
                }
            }
        }

        [Fact]
        public void AVisuThatFailedToBuildIsBuiltByTheNextRobot()
        {
            // The user's screen ends up renamed MyVisualization, and a robot Visualization exists
            // again beside the RTV screen, the manager and VISU_TASK.
            Assert.Equal("MyVisualization, Visualization Manager, RTVVisualization, Visualization, VISU_TASK", InCodesysDomain(AddRobotsBesideAUsersVisualization, "visu")[0]);
        }

        private static void AddRobotsBesideAUsersVisualization()
        {
            using (var s = HostSession.Start())
            using (new DialogAnswerer())
            {
                // The user's own Visualization exists before any robot is added.
                var mine = s.ObjectManager.AddObject(s.ProjectHandle, s.ApplicationGuid, Guid.NewGuid(), new Visualization(), "Visualization");
                var container = s.Add(s.ApplicationGuid, "Zallevia Robotics", "Zallevia Robotics");
                AddRobot(s, container, "Robot1"); // the robot's screen "Visualization" clashes with the user's
                s.Rename(mine, "MyVisualization");
                // After the clash is cleared by the rename, the second robot has to create the
                // robot screen.
                AddRobot(s, container, "Robot2");
                // Collects the children of the application and of the task configuration whose
                // names contain VISU in any case.
                AppDomain.CurrentDomain.SetData("visu", string.Join(", ", s.Children(s.ApplicationGuid).Concat(s.Children(s.TaskConfigGuid)).Select(s.NameOf).Where(n => n.ToUpper().Contains("VISU"))));
            }
        }

        [Fact]
        public void ChildrenOfAContainerAndHandleOutsideThePrimaryProjectAreOrdered()
        {
            using (var s = HostSession.Start())
            using (Answering())
            {
                var container = s.Add(s.ApplicationGuid, "Zallevia Robotics", "Zallevia Robotics");
                var handle = (IOrderedSubObjects)s.ObjectOf(AddRobot(s, container, "Robot1"));
                // A second project is created; the later adds still go through the session's
                // project.
                s.Engine.ProjectManager.CreateProject(Path.Combine(Path.GetTempPath(), "Other.project"), true);
                var belt = s.Add(container, "Conveyor", "Belt1");
                AddRobot(s, container, "Robot2");
                // The handle's children are cleared and only GlobalVariables is added back, at
                // position 0.
                handle.ClearChildren();
                handle.AddChild(s.Find("Robot1/GlobalVariables"), 0);

                // Both the container and the handle are expected to answer -3 for these children.
                Assert.Equal(-3, ((IOrderedSubObjects)s.ObjectOf(container)).GetChildIndex(belt));
                Assert.Equal(-3, handle.GetChildIndex(s.Find("Robot1/GlobalVariables")));
            }
        }

        [Fact]
        public void CreatingRobotVariablesEndsOnlyTheOnlineModificationItBegan()
        {
            using (var s = HostSession.Start())
            {
                var online = (OnlineUIServices)s.Instances.GetSystemInstance<IOnlineUIServices>();
                var factory = new RobotVariablesObjectFactory();
                // Begins one level of online modification outside the factory.
                online.BeginAllowOnlineModification();
                factory.Create();
                factory.ObjectCreated(s.ProjectHandle, Guid.Empty);
                factory.Create(new string[0]);
                factory.ObjectCreated(s.ProjectHandle, Guid.Empty);
                // Two Create and ObjectCreated pairs, one per Create overload, must leave the
                // depth at the single level begun here.
                Assert.Equal(1, online.AllowOnlineModificationDepth);
            }
        }
    }
}
