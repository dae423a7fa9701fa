/*
 * Exercises the robotics plug-in end to end through HostSession, which opens a project with an
 * application, adds objects through their factories, selects them, runs commands, logs in and out
 * and builds. Each test starts its own session in a using block, so its project is torn down when
 * the test ends. Most tests also open a DialogAnswerer, so message boxes raised by the plug-in are
 * answered instead of blocking. Private members such as MainForm.AddObject and the static helpers
 * of CoDeSysFileHelper are reached by reflection. Global state that a test changes, such as the
 * installed library list, an engine event handler or a temporary device folder, is put back in
 * finally blocks or after the session.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using _3S.CoDeSys.Core.Online;
using _3S.CoDeSys.Engine;
using _3S.CoDeSys.LibManObject;
using _3S.CoDeSys.Online;
using CoDeSysHost;
using Xunit;
using Zallevia.Robotics.FTLProgram;
using Zallevia.Robotics.FTLProject;
using Zallevia.Robotics.FTLValidation;
using Zallevia.Robotics.Helper;
using Zallevia.Robotics.Messages;
using Zallevia.Robotics.Robot.RobotObjectHandle;

namespace Zallevia.Robotics.Tests
{
    /// <summary>The plug-in run through the host stand-in's own wiring (stubs/Host), without its window.</summary>
    public class HostTests
    {
        [Fact]
        public void RemovingARobotIsRefusedByMainWhileLoggedInAndDoneWhenLoggedOut()
        {
            using (var session = HostSession.Start())
            using (var dialogs = new DialogAnswerer())
            {
                var container = session.Add(session.ApplicationGuid, "Zallevia Robotics", "Zallevia Robotics");
                // A robot is added as a handle below the container; its factory adds the robot object to the application.
                session.Add(container, Robot.RobotObjectHandle.RobotObjectHandleFactory.ClassGuid, "Robot1");
                var robot = session.Find("Application/Robot1");
                Assert.IsAssignableFrom<IRobotObject>(session.ObjectOf(robot));

                session.Login();
                // While logged in, removal must throw, and the message must be the resource text
                // formatted with the robot's name. The next assertion proves that nothing was
                // deleted.
                var refused = Assert.ThrowsAny<Exception>(() => session.Remove(robot));
                Assert.Equal(string.Format(Resources.Resources.Error_CouldNotDeleteWhileLoggedIn_Message, "Robot1"), refused.Message);
                Assert.True(session.Exists(robot));

                // After logout the same Remove call goes through.
                session.Logout();
                session.Remove(robot);
                Assert.False(session.Exists(robot));
            }
        }

        [Fact]
        public void CutCopyPasteAreDisabledOnARobotThroughTheCustomizedCommandsAndPasteAddsTheCopiedProgram()
        {
            using (var session = HostSession.Start())
            using (new DialogAnswerer())
            {
                var container = session.Add(session.ApplicationGuid, "Zallevia Robotics", "Zallevia Robotics");
                var handle = session.Add(container, RobotObjectHandleFactory.ClassGuid, "Robot1");
                // The path shows that the handle brings an FTLProjects folder holding a default
                // FTLProject; the program Main is added there.
                var program = session.Add(session.Find("Robot1/FTLProjects/FTLProject"), FTLProgramObjectFactory.ClassGuid, "Main");
                // The statements use the unknown identifier zzCopied, so validation later yields a
                // message naming it, and that message marks which program it belongs to.
                SetStatements(session, program, "a := zzCopied");
                var project2 = session.Add(session.Find("Robot1/FTLProjects"), FTLProjectObjectFactory.ClassGuid, "Project2");
                // Looked up by name, so indices 0, 1 and 2 are Cut, Copy and Paste.
                var commands = new[] { "Cut", "Copy", "Paste" }.Select(session.FindCommand).ToArray();
                session.Select(program);
                // Copy runs while Main is selected, so Paste below has a program to insert.
                session.Execute(commands[1]);

                // Both the handle and the robot object under Application must disable all three
                // commands.
                foreach (var robot in new[] { handle, session.Find("Application/Robot1") })
                {
                    session.Select(robot);
                    Assert.All(commands, c => Assert.False(session.IsEnabled(c)));
                }
                // On an ordinary project all three are enabled again, and Paste puts the copy at
                // Project2/Main.
                session.Select(project2);
                Assert.All(commands, c => Assert.True(session.IsEnabled(c)));
                session.Execute(commands[2]);
                var copy = session.Find("Project2/Main");
                Assert.IsAssignableFrom<IFTLProgramObject>(session.ObjectOf(copy));

                // The copy keeps its own text, messages and language model beside the original's.
                SetStatements(session, program, "a := qqOrig");
                // The loop waits 10 ms at a time and pumps the Windows Forms message queue in
                // between, so any validation work marshalled to this thread can still run.
                var validation = new FTLValidator(false).ValidateAsync(default(Guid), false, System.Threading.CancellationToken.None);
                while (!validation.Wait(10)) Application.DoEvents();
                // Both programs are named Main, so one language model comment per program gives a
                // count of two.
                Assert.Equal(2, Regex.Matches(session.Build(), "// Language model of 'Main'").Count);
                var messages = session.MessageStorage.GetMessages(FTLValidationMessageCategory.Instance);
                Assert.Contains(messages, m => m.ObjectGuid == program && m.Text.Contains("'qqOrig'"));
                Assert.Contains(messages, m => m.ObjectGuid == copy && m.Text.Contains("'zzCopied'"));
                Assert.DoesNotContain(messages, m => m.ObjectGuid == copy && m.Text.Contains("'qqOrig'"));
            }
        }

        /// <summary>
        /// Checks the program out for change, replaces its statements, and writes it back with
        /// SetObject; before that call the change exists only on the checked-out object.
        /// </summary>
        private static void SetStatements(HostSession session, Guid program, string statements)
        {
            var meta = session.ObjectManager.GetObjectToModify(session.ProjectHandle, program);
            ((FTLProgramObject)meta.Object).Statements = statements;
            session.ObjectManager.SetObject(meta, true, null);
        }

        /// <summary>The Add Object dialog of the window, driven by a timer inside its modal loop: Robot, then SingleAxis, then Add.</summary>
        [Fact]
        public void AddObjectDialogAddsTheLastChosenFactoryAfterSwitchingPages()
        {
            // AddObject opens the dialog modally and returns only when it closes, so the dialog is
            // driven by a timer that ticks inside that modal loop.
            using (var session = HostSession.Start())
            using (var form = new MainForm(session))
            using (var timer = new Timer { Interval = 100 })
            {
                session.Select(session.Add(session.ApplicationGuid, "Zallevia Robotics", "Zallevia Robotics"));
                int ticks = 0;
                timer.Tick += (s, e) =>
                {
                    // The dialog is the first visible form other than the main window; on ticks
                    // when none is open, nothing happens.
                    var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form && f.Visible);
                    if (dialog == null) return;
                    var list = dialog.Controls.OfType<ListBox>().Single();
                    // After 20 ticks of 100 ms, about two seconds, the dialog is disposed so the
                    // test cannot hang. Otherwise the ticks walk the pages: Conveyor selected,
                    // then Robot is chosen; Robot selected, then SingleAxis is chosen; anything
                    // else, and the accept button is clicked.
                    if (++ticks > 20) dialog.Dispose(); // the dialog refused to close
                    else if (list.Text.StartsWith("Conveyor")) list.SelectedIndex = list.FindString("Robot");
                    else if (list.Text.StartsWith("Robot")) list.SelectedIndex = list.FindString("SingleAxis");
                    else ((Button)dialog.AcceptButton).PerformClick();
                };
                timer.Start();
                typeof(MainForm).GetMethod("AddObject", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);

                // Only the last chosen factory, SingleAxis, must have added an object below the
                // container.
                Assert.True(session.Exists(session.Find("Zallevia Robotics/SingleAxis")));
            }
        }

        /// <summary>A download aborted in its progress dialog while it runs, and a directory level that the device refuses.</summary>
        [Fact]
        public void ADownloadAbortedWhileRunningAndADirectoryTheDeviceRefusesAreReportedFailed()
        {
            // A unique temporary folder serves as the device's file system; it is deleted
            // recursively once the session is closed.
            var folder = Path.Combine(Path.GetTempPath(), "controller-" + Guid.NewGuid().ToString("N"));
            // Sets Aborting on the progress of any lengthy operation, so a download is aborted as
            // soon as it starts reporting.
            EventHandler<LengthyOperationEventArgs> abort = (s, e) => e.Progress.Aborting = true;
            using (var session = HostSession.Start())
            {
                ((OnlineManagerService)session.Instances.GetSystemInstance<IOnlineManager>()).DeviceDirectory = folder;
                session.Login();
                var device = (IOnlineDevice3)session.OnlineDevice;
                session.Engine.LengthyOperationStarted += abort;
                // SlowStream needs 32 reads of 50 ms, at least 1.6 s, so the abort arrives while
                // the write is still running and the helper must return false. The finally block
                // unhooks the handler so later operations on the engine are not aborted.
                try { Assert.False(FileHelper<bool>("WriteFileToDeviceAsync", device, new SlowStream(), "$PlcLogic$/a.txt", true, System.Threading.CancellationToken.None)); }
                finally { session.Engine.LengthyOperationStarted -= abort; }

                // A plain file named x is placed where the next call needs a directory, so
                // creating $PlcLogic$/x/y must fail.
                File.WriteAllText(Path.Combine(folder, "PlcLogic", "x"), "");
                Assert.False(FileHelper<bool>("CreateDirectoryAsync", device.CreateDirFunctionService(), "$PlcLogic$/x/y"));
            }
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Finds the private static helper by name, invokes it, and blocks on the Result of the
        /// Task it returns. An exception inside arrives wrapped rather than as thrown.
        /// </summary>
        private static T FileHelper<T>(string name, params object[] args) =>
            ((Task<T>)typeof(CoDeSysFileHelper).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args)).Result;

        /// <summary>8 KB that a slow link delivers 256 bytes every 50 ms.</summary>
        private sealed class SlowStream : MemoryStream
        {
            /// <summary>
            /// Backed by 8192 zero bytes.
            /// </summary>
            public SlowStream() : base(new byte[8192]) { }
            public override int Read(byte[] buffer, int offset, int count)
            {
                System.Threading.Thread.Sleep(50);
                // Each read sleeps 50 ms and hands out at most 256 bytes, whatever count the
                // caller asks for.
                return base.Read(buffer, offset, Math.Min(count, 256));
            }
        }

        [Fact]
        public void RobotHandlesAskedForAProjectWithoutActiveApplicationAreThoseOfThePrimaryProject()
        {
            using (var session = HostSession.Start())
            using (new DialogAnswerer())
            {
                var container = session.Add(session.ApplicationGuid, "Zallevia Robotics", "Zallevia Robotics");
                var handle = session.Add(container, RobotObjectHandleFactory.ClassGuid, "Robot1");
                var other = session.Engine.ProjectManager.CreateProject(Path.Combine(Path.GetTempPath(), "Other.project"), false);
                // Asked about the other project, the helper must return the single handle of the
                // session's project. The other project is closed in finally, even if the assertion
                // fails.
                try { Assert.Equal(handle, CoDeSysHelper.GetRobotObjectHandles(other.Handle).Single().MetaObject.ObjectGuid); }
                finally { session.Engine.ProjectManager.CloseProject(other); }
            }
        }

        /// <summary>The newest Zallevia_Robotics_3 is listed first and only under another vendor spelling; no teach language library is installed.</summary>
        [Fact]
        public void AddingAContainerReferencesTheNewestInstalledLibrariesUnderAnyVendorSpellingAndSkipsAMissingOne()
        {
            // A copy of the global list, restored in finally so later tests see the original
            // libraries.
            var installed = ManagedLibraryManager.Installed.ToList();
            ManagedLibraryManager.Installed.RemoveAll(l => l.Title == "Zallevia_Teach_Language_3");
            // Inserted at index 0 under a vendor spelling that differs from the one the loader is
            // later queried with.
            ManagedLibraryManager.Installed.Insert(0, new ManagedLibrary("Zallevia_Robotics_3", "3.5.18.0", "Zallevia SE & Co. KG"));
            try
            {
                using (var session = HostSession.Start())
                using (new DialogAnswerer())
                {
                    session.Add(session.ApplicationGuid, "Zallevia Robotics", "Zallevia Robotics");
                    var loader = (_3S.CoDeSys.LibManObject.LibraryLoader)session.Instances.GetSystemInstance<ILibraryLoader>();
                    // Exactly these two references are expected. The robotics library is
                    // referenced at the inserted newer version, and the removed teach language
                    // library is simply absent rather than failing the add.
                    Assert.Equal(new[] { "Zallevia_Robotics_3, 3.5.18.0 (Zallevia SE & Co. KG)", "Zallevia_RTV_Panel_3, 3.5.16.0 (Zallevia)" },
                        loader.GetReferences(session.ProjectHandle, session.ApplicationGuid).Select(r => r.DisplayName));
                }
            }
            finally
            {
                ManagedLibraryManager.Installed.Clear();
                ManagedLibraryManager.Installed.AddRange(installed);
            }
        }
    }
}
