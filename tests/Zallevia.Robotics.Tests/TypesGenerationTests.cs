/*
 * Runs the "Generate FTL types" menu command on an FTLTypes object under the robot container, each
 * test in its own host session. SetText stores the declarations as the editor does, and Generate
 * runs the command while collecting the text of every dialog it shows. Imported lists, in sorted
 * order, what landed in the types folder under the application. PouList reads the declaration of
 * the generated API_POU_LIST variable list. A repeated run reports only what changed, and a name
 * taken by an object of another kind is skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _3S.CoDeSys.Core.Commands;
using _3S.CoDeSys.HostObjects;
using CoDeSysHost;
using Xunit;
using Zallevia.Robotics.FTLTypes;
using Zallevia.Robotics.Helper;
using R = Zallevia.Robotics.Resources.Resources;

namespace Zallevia.Robotics.Tests
{
    /// <summary>"Generate FTL types" run from the host's menu on the FTLTypes text of the robot container.</summary>
    public class TypesGenerationTests
    {
        /// <summary>
        /// Two functions in CRLF-separated text. Point is appended to them for the second run.
        /// </summary>
        private const string Functions = "FUNCTION Add2 : DINT\r\nVAR_INPUT\r\n  a : DINT\r\n  b : DINT\r\nEND_VAR\r\nEND_FUNCTION\r\n"
                                         + "FUNCTION Halve : REAL\r\nVAR_INPUT\r\n  x : REAL\r\nEND_VAR\r\nEND_FUNCTION\r\n";
        private const string Point = "CLASS Point\r\nVAR PUBLIC\r\n  x : REAL\r\n  y : REAL\r\nEND_VAR\r\nEND_CLASS\r\n";

        /// <summary>
        /// Adds the container and then the FTLTypes object under it, and returns the object's GUID.
        /// </summary>
        private static Guid AddTypes(HostSession session)
        {
            var container = session.Add(session.ApplicationGuid, "Zallevia Robotics", "Zallevia Robotics");
            return session.Add(container, FTLTypesFactory.Guid, "FTLTypes");
        }

        /// <summary>Sets the text as the FTLTypes editor does: through the object manager.</summary>
        private static void SetText(HostSession session, Guid types, string text)
        {
            // The text is changed on the copy fetched for modification, and SetObject commits it
            // to the project.
            var meta = session.ObjectManager.GetObjectToModify(session.ProjectHandle, types);
            ((FTLTypesObject)meta.Object).Interface.TextDocument.Text = text;
            session.ObjectManager.SetObject(meta, true, null);
        }

        /// <summary>Runs the command; returns the texts of the dialogs it showed.</summary>
        private static List<string> Generate(HostSession session)
        {
            var texts = new List<string>();
            using (var dialogs = new DialogAnswerer())
            {
                // The handler records each dialog's text. Disposing the answerer at the end of the
                // block stops it before the list is returned.
                dialogs.Answered += (caption, text) => texts.Add(text);
                session.Execute(session.FindCommand(FTLTypesGenerationCommand.ClassGuid));
            }
            return texts;
        }

        private static string[] Imported(HostSession session)
        {
            // Single throws if the types folder is missing, so callers that expect no import check
            // the application's children directly instead.
            var folder = session.Children(session.ApplicationGuid).Single(g => session.NameOf(g) == FTLHelper.FTLTYPES_FOLDER_NAME);
            return session.Children(folder).Select(session.NameOf).OrderBy(n => n).ToArray();
        }

        /// <summary>
        /// The cast fails if the found object is not a global variable list.
        /// </summary>
        private static string PouList(HostSession session) => ((GlobalVarListObject)session.ObjectOf(session.Find("API_POU_LIST"))).Declaration;

        [Fact]
        public void GeneratingImportsTheDeclarationsAndASecondRunAddsTheNewClass()
        {
            using (var session = HostSession.Start())
            {
                var types = AddTypes(session);
                SetText(session, types, Functions);
                Assert.Equal(new[] { R.FTLTypesCreationSucceeded_Message }, Generate(session));
                // The two functions and the generated POU list land in the types folder.
                Assert.Equal(new[] { "Add2", "API_POU_LIST", "Halve" }, Imported(session));
                // The POU list counts the imported POUs: two functions give 2.
                Assert.Contains("API_POU_COUNT_ : UDINT := 2;", PouList(session));

                SetText(session, types, Functions + Point);
                // The second run keeps the two functions and adds only Point, so the count goes
                // from 2 to 3 and the name list holds all three.
                Assert.Equal(new[] { R.FTLTypesCreationSucceeded_Message }, Generate(session));
                Assert.Equal(new[] { "Add2", "API_POU_LIST", "Halve", "Point" }, Imported(session));
                Assert.Contains("API_POU_COUNT_ : UDINT := 3;", PouList(session));
                Assert.Contains("['Add2', 'Halve', 'Point']", PouList(session));

                // A third run on the same text reports that nothing changed.
                Assert.Equal(new[] { R.FTLTypesCreationNoChanges_Message }, Generate(session));
            }
        }

        [Theory]
        [InlineData("", false)]
        [InlineData("FUNCTION Broken : NOSUCHTYPE\r\nEND_FUNCTION\r\n", true)]
        public void NothingIsImportedFromAnEmptyTextAndADeclarationErrorSaysError(string text, bool error)
        {
            using (var session = HostSession.Start())
            {
                SetText(session, AddTypes(session), text);
                // An empty text shows no dialog at all. An unknown return type shows the error
                // dialog. Neither case creates the types folder.
                Assert.Equal(error ? new[] { R.FTLTypesCreationErrors_Message } : new string[0], Generate(session));
                Assert.DoesNotContain(session.Children(session.ApplicationGuid), g => session.NameOf(g) == FTLHelper.FTLTYPES_FOLDER_NAME);
            }
        }

        [Fact]
        public void AnObjectOfAnotherKindWithAPousNameIsSkipped()
        {
            using (var session = HostSession.Start())
            {
                var types = AddTypes(session);
                SetText(session, types, "FUNCTION Halve : REAL\r\nEND_FUNCTION\r\n");
                Generate(session);
                // Renaming the POU list to Add2 puts a variable list on the name that the next run
                // wants for a function.
                session.Rename(session.Find("API_POU_LIST"), "Add2");

                SetText(session, types, Functions);
                // The clash is reported as skipped, and the variable list keeps the name.
                Assert.Equal(new[] { R.FTLTypesCreationSkipped_Message }, Generate(session));
                Assert.IsType<GlobalVarListObject>(session.ObjectOf(session.Find("Add2")));
            }
        }

        [Fact]
        public void AnArgumentIsRejectedWithAnExpectedCountOfZero()
        {
            using (var session = HostSession.Start())
            {
                // One batch argument where none are expected throws, and the message ends with the
                // given and expected counts.
                var e = Assert.Throws<BatchTooManyArgumentsException>(() => session.FindCommand(FTLTypesGenerationCommand.ClassGuid).ExecuteBatch(new[] { "x" }));
                Assert.EndsWith("(1, expected 0)", e.Message);
            }
        }
    }
}
