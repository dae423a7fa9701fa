/*
 * Runs FTL validation on a robot project built through the host and reads the reports two ways:
 * the result dialog that DialogAnswerer answers, and the messages in the FTL category after a
 * build. Fixture.Run executes subcommand 0 for full validation and 1 for the selected object. It
 * pumps the Windows message loop until the result dialog appears or 30 seconds pass. Messages
 * builds first and keeps the build output in LastBuild. Each object's reports then show up in that
 * build as a variable list named after the object with "_WARNING_GVL" appended.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CoDeSysHost;
using Xunit;
using Zallevia.Robotics.FTLProgram;
using Zallevia.Robotics.FTLProject;
using Zallevia.Robotics.FTLTypes;
using Zallevia.Robotics.FTLValidation;
using Zallevia.Robotics.Messages;
using Zallevia.Robotics.Robot.FtlGvl;
using Zallevia.Robotics.Robot.RobotObjectHandle;
using Zallevia.Robotics.Robot.RobotVariables;
using R = Zallevia.Robotics.Resources.Resources;

namespace Zallevia.Robotics.Tests
{
    /// <summary>FTL validation (FTLValidationCommand, FTLValidator) on FTL objects built through the host, checked by the teach-language replacement.</summary>
    public class ValidationTests
    {
        private sealed class Fixture : IDisposable
        {
            /// <summary>
            /// One host session per fixture, and so per test. Dispose releases the dialog answerer
            /// before the session.
            /// </summary>
            public readonly HostSession S = HostSession.Start();
            public readonly DialogAnswerer Dialogs = new DialogAnswerer();
            public readonly List<string> Answered = new List<string>();
            public readonly Guid Program;
            /// <summary>
            /// Output of the most recent build made by Messages, kept for assertions on warning
            /// lists and escaped quotes.
            /// </summary>
            public string LastBuild;

            /// <summary>Robot1 with its robot variables, FTLProject (variables, program Main) and the FTLGvl, all clean.</summary>
            public Fixture()
            {
                // Run's polling loop reads Answered while dialogs are recorded, so every access
                // takes the lock on the list.
                Dialogs.Answered += (caption, text) => { lock (Answered) Answered.Add(caption + "|" + text); };
                var container = S.Add(S.ApplicationGuid, "Zallevia Robotics", "Zallevia Robotics");
                S.Add(container, RobotObjectHandleFactory.ClassGuid, "Robot1");
                // Main goes under the FTLProject that adding Robot1 created.
                Program = S.Add(S.Find("FTLProject"), FTLProgramObjectFactory.ClassGuid, "Main");
                Set("GlobalVariables", "rv : REAL");
                Set("FTLProject/Variables", "pv : REAL\npos : CARTPOS");
                // The clean program uses pos, declared as CARTPOS in the project variables, so it
                // validates only against those variables.
                Set("Main", "a : DINT", "a := 1\nIF a > 0 THEN\n  Lin(pos)\nEND_IF\n");
                Set("FTLGvl", "VAR_GLOBAL\n  g : REAL;\nEND_VAR");
            }

            /// <summary>Sets the text of an object found by path: robot/project variables, GVL declaration, or program variables and statements.</summary>
            public void Set(string path, string text, string statements = null)
            {
                var meta = S.ObjectManager.GetObjectToModify(S.ProjectHandle, S.Find(path));
                // Picks the field by the object's runtime type. The last case covers the objects,
                // such as FTLGvl and FTLTypes, whose text lives in a text document. Any other type
                // is committed unchanged.
                switch (meta.Object)
                {
                    case RobotVariablesObject o: o.RobotVariables = text; break;
                    case FTLProjectVariablesObject o: o.Variables = text; break;
                    case FTLProgramObject o: o.Variables = text; o.Statements = statements; break;
                    case GenericValidationObjectBase o: o.Interface.TextDocument.Text = text; break;
                }
                S.ObjectManager.SetObject(meta, true, null);
            }

            /// <summary>Runs the validation command's subcommand from the menu and waits for the dialog it ends with.</summary>
            public string Run(int subcommand)
            {
                // Entries from an earlier run are dropped so the poll sees only this run's dialog.
                lock (Answered) Answered.Clear();
                S.Execute(S.FindCommand(FTLValidationCommand.ClassGuid), subcommand);
                var watch = Stopwatch.StartNew();
                string dialog = null;
                // Returns "(no dialog)" after 30 seconds, so a missing dialog fails the caller's
                // assertion instead of hanging the test.
                while (dialog == null && watch.ElapsedMilliseconds < 30000)
                {
                    // Pumps the UI message queue so the command can finish and show its dialog
                    // while this thread waits.
                    Application.DoEvents();
                    Thread.Sleep(10);
                    lock (Answered) dialog = Answered.FirstOrDefault(a => a.StartsWith(R.Error_FTL_ValidationSucceeded_Header));
                }
                return dialog ?? "(no dialog)";
            }

            /// <summary>The FTL category's messages as "object@line: text", which the objects report with their warning lists on the next build.</summary>
            public List<string> Messages => (LastBuild = S.Build()) == null ? null : S.MessageStorage.GetMessages(FTLValidationMessageCategory.Instance)
                .Select(m => S.NameOf(m.ObjectGuid) + "@" + m.Position + ": " + m.Text).ToList();

            public void Dispose()
            {
                Dialogs.Dispose();
                S.Dispose();
            }
        }

        /// <summary>
        /// On failure, lists every message so the mismatch is visible.
        /// </summary>
        private static void AssertMessage(List<string> messages, string prefix, string fragment) =>
            Assert.True(messages.Any(m => m.StartsWith(prefix) && m.Contains(fragment)), prefix + " " + fragment + " not in:\n" + string.Join("\n", messages));

        [Fact]
        public void FullValidationOfACleanProjectSaysSuccess()
        {
            using (var f = new Fixture())
            {
                Assert.Equal(R.Error_FTL_ValidationSucceeded_Header + "|" + R.Error_FTL_ValidationSucceeded_Message, f.Run(0));
                Assert.Empty(f.Messages);
            }
        }

        [Fact]
        public void FullValidationPutsEachFailureOnItsObjectAndLine()
        {
            using (var f = new Fixture())
            {
                f.Set("FTLProject/Variables", "pv : REAL\npv : BOOL");
                f.Set("Main", "a : DINT\nc : FOO", "a := 1\nIF a > 0 THEN\n  b := 2\n");
                Assert.StartsWith(R.Error_FTL_ValidationFailed_Message + "|", f.Run(0));
                var messages = f.Messages;
                AssertMessage(messages, "Variables@2:", "'pv' is declared twice");
                AssertMessage(messages, "Main@-2:", "unknown type 'FOO'");
                AssertMessage(messages, "Main@3:", "unknown identifier 'b'");
                AssertMessage(messages, "Main@2:", "IF is not closed by END_IF");
                // The build output shows the message with each quote written as $'.
                Assert.Contains("unknown type $'FOO$'", f.LastBuild);
                Assert.Contains("GVL Main_WARNING_GVL", f.LastBuild);
                // A second build without a new run holds no warning list except FTLGvl's, so the
                // other objects' lists appear only in the build after a run.
                Assert.DoesNotContain("_WARNING_GVL", f.S.Build().Replace("FTLGvl_WARNING_GVL", ""));
            }
        }

        [Fact]
        public void SelectedObjectValidatesOnlyTheSelectedProgramAndIsOfferedOnlyForFTLNodes()
        {
            using (var f = new Fixture())
            {
                // Other has an error too, but selected-object mode on Main must report only
                // Main's.
                var other = f.S.Add(f.S.Find("FTLProject"), FTLProgramObjectFactory.ClassGuid, "Other");
                f.Set("Main", "a : DINT", "a := x");
                f.Set("Other", "a : DINT", "a := y");
                var command = (FTLValidationCommand)f.S.FindCommand(FTLValidationCommand.ClassGuid);
                f.S.Select(f.Program);
                Assert.True(command.IsVisible(true));
                Assert.StartsWith(R.Error_FTL_ValidationFailed_Message + "|", f.Run(1));
                AssertMessage(f.Messages, "Main@1:", "unknown identifier 'x'");
                Assert.DoesNotContain(f.Messages, m => m.StartsWith("Other@"));

                // On the task configuration the command is hidden. Run anyway, it answers with a
                // dialog that names the object type.
                f.S.Select(f.S.TaskConfigGuid);
                Assert.False(command.IsVisible(true));
                var refused = f.Run(1);
                Assert.Contains(string.Format(R.Error_FTL_FailedToValidateObjectType, "Task Configuration"), refused);
            }
        }

        [Fact]
        public void ValidateAsyncReturnsTheResultsWithoutDialogsIncludingTheGvlPass()
        {
            using (var f = new Fixture())
            {
                f.Set("FTLGvl", "VAR_GLOBAL\n  g : REAL;\n  h : INT;\nEND_VAR");
                f.Set("Main", "a : DINT", "a := 1");
                f.Set("FTLProject/Variables", "pv : REAL\npv : BOOL");
                lock (f.Answered) f.Answered.Clear();
                // Calls the validator directly, with a default GUID. Events are pumped while
                // waiting, and the results come back with no dialog.
                var task = new FTLValidator(false).ValidateAsync(default(Guid), false, CancellationToken.None);
                while (!task.Wait(10)) Application.DoEvents();
                var results = task.Result;
                // The GVL pass contributes its own failed result, typed FTLGlobalVarList, whose
                // message names FTLGvl.
                Assert.Contains(results, r => !r.IsValid && r.ObjectType == typeof(FTLGlobalVarList) && r.ErrorMessage.Contains("FTLGvl"));
                Assert.Contains(results, r => !r.IsValid && r.ErrorMessage.Contains("'pv' is declared twice"));
                // The GVL's report sits at position 0 and names h.
                AssertMessage(f.Messages, "FTLGvl@0:", "'h'");
                Assert.DoesNotContain(f.Answered, a => a.StartsWith(R.Error_FTL_ValidationSucceeded_Header));
            }
        }

        [Theory]
        [InlineData("FTLProject/Variables", "pv REAL", null, "Variables@1:", "':' expected")]
        [InlineData("Main", "a : DINT", "a := 1\nEND_WHILE", "Main@2:", "END_WHILE without WHILE")]
        [InlineData("GlobalVariables", "rv : REAL\nrv : DINT", null, "GlobalVariables@2:", "'rv' is declared twice")]
        [InlineData("FTLTypes", "VAR_GLOBAL EXTERN\n  t : REAL\nEND_VAR", null, "FTLTypes@1:", "VAR_GLOBAL is not allowed")]
        public void EachKindOfReportReachesItsObjectAndTheNextBuild(string path, string text, string statements, string prefix, string fragment)
        {
            using (var f = new Fixture())
            {
                // The fixture creates no FTLTypes object, so that row adds one under the container
                // with the factory named "FTLTypes".
                if (path == "FTLTypes")
                    f.S.Add(f.S.Find("Zallevia Robotics"), "FTLTypes", "FTLTypes");
                f.Set(path, text, statements);
                Assert.StartsWith(R.Error_FTL_ValidationFailed_Message + "|", f.Run(0));
                AssertMessage(f.Messages, prefix, fragment);
                Assert.Contains("GVL " + prefix.Split('@')[0] + "_WARNING_GVL", f.LastBuild);
            }
        }

        [Fact]
        public void EachProjectIsValidatedAgainstTheVariablesOfItsOwnRobot()
        {
            using (var f = new Fixture())
            {
                f.S.Add(f.S.Find("Zallevia Robotics"), RobotObjectHandleFactory.ClassGuid, "Robot2");
                // Robot2's variables end with a line that is not a declaration, and the message
                // names the list as Robot2.GlobalVariables.
                f.Set("Robot2/GlobalVariables", "rv : REAL\n2bad");
                Assert.StartsWith(R.Error_FTL_ValidationFailed_Message + "|", f.Run(0));
                var messages = f.Messages;
                AssertMessage(messages, "GlobalVariables@2:", "Robot2.GlobalVariables");
                // rv is declared in both robots' variables, yet no duplicate is reported, since
                // each robot's variables are checked on their own.
                Assert.DoesNotContain(messages, m => m.Contains("declared twice"));
            }
        }

        [Fact]
        public void AnErrorInTheTypesNeitherStopsTheProgramsNorReachesTheGvl()
        {
            using (var f = new Fixture())
            {
                f.S.Add(f.S.Find("Zallevia Robotics"), "FTLTypes", "FTLTypes");
                // Twice is declared twice in the types, while Main has its own unknown identifier.
                f.Set("FTLTypes", "FUNCTION Twice\nEND_FUNCTION\nFUNCTION Twice\nEND_FUNCTION");
                f.Set("Main", "a : DINT", "a := zz");
                f.Run(0);
                var messages = f.Messages;
                // The types error does not stop the programs being checked, and the GVL gets no
                // message from it.
                AssertMessage(messages, "Main@1:", "unknown identifier 'zz'");
                Assert.DoesNotContain(messages, m => m.StartsWith("FTLGvl@"));
                // The types error reaches the build, with quotes written as $'.
                Assert.Contains("$'Twice$' is declared twice", f.LastBuild);
            }
        }

        [Fact]
        public void ATypesErrorMendedInTheTypesOrTheGvlIsGoneFromTheNextRunAndBuild()
        {
            using (var f = new Fixture())
            {
                f.S.Add(f.S.Find("Zallevia Robotics"), "FTLTypes", "FTLTypes");
                f.Set("FTLTypes", "FUNCTION Once : DINT\nEND_FUNCTION\nFUNCTION Once : DINT\nEND_FUNCTION");
                // A duplicate in the types shows in the run's dialog and is gone once the text is
                // mended.
                Assert.Contains("'Once' is declared twice", f.Run(0));
                f.Set("FTLTypes", "FUNCTION Once : DINT\nEND_FUNCTION");
                Assert.DoesNotContain("declared twice", f.Run(0));

                // A GVL variable named like a types function is a duplicate as well, and it too
                // clears once renamed.
                f.Set("FTLGvl", "VAR_GLOBAL\n  Once : REAL;\nEND_VAR");
                Assert.Contains("'Once' is declared twice", f.Run(0));
                f.Set("FTLGvl", "VAR_GLOBAL\n  g : REAL;\nEND_VAR");
                Assert.DoesNotContain("declared twice", f.Run(0));
                // After the last clean run, no message and no warning list remain in the next
                // build.
                Assert.Empty(f.Messages);
                Assert.DoesNotContain("_WARNING_GVL", f.LastBuild);
            }
        }
    }
}
