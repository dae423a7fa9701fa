using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CoDeSysHost;
using Xunit;
using Zallevia.Robotics.FTLProgram;
using Zallevia.Robotics.FTLProject;
using Zallevia.Robotics.FTLValidation;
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
                var refused = Assert.ThrowsAny<Exception>(() => session.Remove(robot));
                Assert.Equal(string.Format(Resources.Resources.Error_CouldNotDeleteWhileLoggedIn_Message, "Robot1"), refused.Message);
                Assert.True(session.Exists(robot));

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
                var program = session.Add(session.Find("Robot1/FTLProjects/FTLProject"), FTLProgramObjectFactory.ClassGuid, "Main");
                SetStatements(session, program, "a := zzCopied");
                var project2 = session.Add(session.Find("Robot1/FTLProjects"), FTLProjectObjectFactory.ClassGuid, "Project2");
                var commands = new[] { "Cut", "Copy", "Paste" }.Select(session.FindCommand).ToArray();
                session.Select(program);
                session.Execute(commands[1]);

                foreach (var robot in new[] { handle, session.Find("Application/Robot1") })
                {
                    session.Select(robot);
                    Assert.All(commands, c => Assert.False(session.IsEnabled(c)));
                }
                session.Select(project2);
                Assert.All(commands, c => Assert.True(session.IsEnabled(c)));
                session.Execute(commands[2]);
                var copy = session.Find("Project2/Main");
                Assert.IsAssignableFrom<IFTLProgramObject>(session.ObjectOf(copy));

                // The copy keeps its own text, messages and language model beside the original's.
                SetStatements(session, program, "a := qqOrig");
                var validation = new FTLValidator(false).ValidateAsync(default(Guid), false, System.Threading.CancellationToken.None);
                while (!validation.Wait(10)) Application.DoEvents();
                Assert.Equal(2, Regex.Matches(session.Build(), "// Language model of 'Main'").Count);
                var messages = session.MessageStorage.GetMessages(FTLValidationMessageCategory.Instance);
                Assert.Contains(messages, m => m.ObjectGuid == program && m.Text.Contains("'qqOrig'"));
                Assert.Contains(messages, m => m.ObjectGuid == copy && m.Text.Contains("'zzCopied'"));
                Assert.DoesNotContain(messages, m => m.ObjectGuid == copy && m.Text.Contains("'qqOrig'"));
            }
        }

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
            using (var session = HostSession.Start())
            using (var form = new MainForm(session))
            using (var timer = new Timer { Interval = 100 })
            {
                session.Select(session.Add(session.ApplicationGuid, "Zallevia Robotics", "Zallevia Robotics"));
                int ticks = 0;
                timer.Tick += (s, e) =>
                {
                    var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form && f.Visible);
                    if (dialog == null) return;
                    var list = dialog.Controls.OfType<ListBox>().Single();
                    if (++ticks > 20) dialog.Dispose(); // the dialog refused to close
                    else if (list.Text.StartsWith("Conveyor")) list.SelectedIndex = list.FindString("Robot");
                    else if (list.Text.StartsWith("Robot")) list.SelectedIndex = list.FindString("SingleAxis");
                    else ((Button)dialog.AcceptButton).PerformClick();
                };
                timer.Start();
                typeof(MainForm).GetMethod("AddObject", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);

                Assert.True(session.Exists(session.Find("Zallevia Robotics/SingleAxis")));
            }
        }
    }
}
