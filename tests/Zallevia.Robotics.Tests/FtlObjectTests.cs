using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using _3S.CoDeSys.Controls.Controls;
using _3S.CoDeSys.Core.Messages;
using _3S.CoDeSys.OnlineUI;
using CoDeSysHost;
using Xunit;
using Zallevia.Robotics.FTLProgram;
using Zallevia.Robotics.FTLTypes;
using Zallevia.Robotics.Messages;

namespace Zallevia.Robotics.Tests
{
    /// <summary>FTL projects, programs, FTLTypes and their editors, run through the host stand-in.</summary>
    public class FtlObjectTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of this class for each test and calls Dispose afterwards, so
        /// each test gets its own answerer, which is disposed when the test ends.
        /// </summary>
        private readonly DialogAnswerer _dialogs = new DialogAnswerer();

        public void Dispose() => _dialogs.Dispose();

        /// <summary>
        /// These are factory class ids passed to Add as the object kind, in place of a display name
        /// such as "Zallevia Robotics".
        /// </summary>
        private const string HandleFactory = Robot.RobotObjectHandle.RobotObjectHandleFactory.ClassGuid;
        private const string ContainerFactory = FTLProjectsContainer.FTLProjectsContainerObjectFactory.ClassGuid;
        private const string ProjectFactory = FTLProject.FTLProjectObjectFactory.ClassGuid;
        private const string ProgramFactory = FTLProgramObjectFactory.ClassGuid;
        /// <summary>
        /// Standard command ids for Undo and Redo, passed to ExecuteStandardCommand and
        /// CanExecuteStandardCommand.
        /// </summary>
        private static readonly Guid Undo = new Guid("{9ECCAF22-3293-4165-943E-88C2C40B4A58}");
        private static readonly Guid Redo = new Guid("{871B29A1-9E9F-47f9-A5CE-D56C40976743}");

        private static Guid AddRobot(HostSession s, out Guid robotContainer)
        {
            // The robot container goes under the application, and the robot handle "Robot1" goes
            // under the container. The first test shows that this handle comes with its
            // FTLProjects container and the FTLProject in it.
            robotContainer = s.Add(s.ApplicationGuid, "Zallevia Robotics", "Zallevia Robotics");
            return s.Add(robotContainer, HandleFactory, "Robot1");
        }

        /// <summary>
        /// Single throws when no child, or more than one child, has the name. So every lookup also
        /// asserts that the name is unique among its siblings.
        /// </summary>
        private static Guid Child(HostSession s, Guid parent, string name) => s.Children(parent).Single(c => s.NameOf(c) == name);

        /// <summary>
        /// Find with true searches nested controls too, and Single requires exactly one control of
        /// that name.
        /// </summary>
        private static SynEdControl Pane(HostSession.OpenEditor e, string name) => (SynEdControl)e.View.Control.Controls.Find(name, true).Single();

        /// <summary>A robot with its FTL project "FTLProject" and a program "Pick" in it; returns the program.</summary>
        private static Guid AddProgram(HostSession s, string variables, string statements)
        {
            var project = Child(s, Child(s, AddRobot(s, out _), "FTLProjects"), "FTLProject");
            var program = s.Add(project, ProgramFactory, "Pick");
            var editor = s.Open(program);
            Pane(editor, "VariablesEditor").Text = variables;
            Pane(editor, "CodeEditor").Text = statements;
            // The pane texts reach the program object only through Close.
            // ProgramsAreAddedByTheirFactoryAndEditedInTheSplitEditor reads them back from the
            // stored object.
            s.Close(editor);
            return program;
        }

        [Fact]
        public void ARobotHandleGetsOneProjectsContainerWhoseFactoryAddsAProjectWithItsVariables()
        {
            using (var s = HostSession.Start())
            {
                var handle = AddRobot(s, out _);
                var container = Child(s, handle, "FTLProjects");
                var project = Child(s, container, "FTLProject");
                // A new project holds exactly one child, its Variables object.
                Assert.Equal(new[] { "Variables" }, s.Children(project).Select(s.NameOf));
                Assert.IsAssignableFrom<IFTLProjectVariablesObject>(s.ObjectOf(s.Children(project)[0]));
                // A robot handle takes only one projects container, so a second one is refused.
                Assert.Throws<ArgumentException>(() => s.Add(handle, ContainerFactory, "FTLProjects2"));
            }
        }

        [Fact]
        public void AContainerTakes32ProjectsEachWithItsVariablesFirst()
        {
            using (var s = HostSession.Start())
            {
                var container = Child(s, AddRobot(s, out _), "FTLProjects");
                // The container starts with FTLProject, so adding Project2 to Project32 adds 31
                // more, for 32 in all. The 33rd is refused.
                for (int i = 2; i <= 32; i++) s.Add(container, ProjectFactory, "Project" + i);
                Assert.Equal(32, s.Children(container).Length);
                Assert.Throws<ArgumentException>(() => s.Add(container, ProjectFactory, "Project33"));

                var project = Child(s, container, "Project2");
                s.Add(project, ProgramFactory, "Pick");
                // Variables stays the first child of a project, and programs follow it.
                Assert.Equal(new[] { "Variables", "Pick" }, s.Children(project).Select(s.NameOf));
            }
        }

        [Fact]
        public void ProgramsAreAddedByTheirFactoryAndEditedInTheSplitEditor()
        {
            using (var s = HostSession.Start())
            {
                var program = AddProgram(s, "p1 : CARTPOS\ncount : DINT", "PTP(p1)\nLin(p1)");
                var stored = (FTLProgramObject)s.ObjectOf(program);
                Assert.Equal("p1 : CARTPOS\ncount : DINT", stored.Variables);
                Assert.Equal("PTP(p1)\nLin(p1)", stored.Statements);

                var editor = s.Open(program);
                Assert.IsType<FTLProgramEditor>(editor.View);
                Assert.Equal("p1 : CARTPOS\ncount : DINT", Pane(editor, "VariablesEditor").Text);
                editor.View.Editor.Select(-2, 0);
                Assert.Equal("count : DINT", Pane(editor, "VariablesEditor").SelectedText);
                editor.View.Editor.Select(2, 0);
                Assert.Equal("Lin(p1)", Pane(editor, "CodeEditor").SelectedText);

                var project = s.ObjectManager.GetMetaObjectStub(s.ProjectHandle, program).ParentObjectGuid;
                var factory = s.ObjectManager.ObjectFactoryManager.GetFactory(new Guid(ProgramFactory));
                // The loop starts at the current child count of 2 (Variables and Pick) and adds P2
                // to P63 through AddObject, giving 64 children. P64 then makes 64 programs beside
                // Variables, and a 65th program is refused.
                for (int i = s.Children(project).Length; i < 64; i++) s.AddObject(project, factory, "P" + i);
                s.Add(project, ProgramFactory, "P64");
                Assert.Throws<ArgumentException>(() => s.Add(project, ProgramFactory, "OneTooMany"));
            }
        }

        [Fact]
        public void ProjectVariablesEditorWritesItsTextToTheObject()
        {
            using (var s = HostSession.Start())
            {
                var project = Child(s, Child(s, AddRobot(s, out _), "FTLProjects"), "FTLProject");
                var variables = Child(s, project, "Variables");
                var editor = s.Open(variables);
                HostSession.SetControl(editor.View.Control, "ProjectVariablesEditor", "speed : REAL");
                // Column 8 of "speed : REAL" is the start of REAL, which the project variables
                // pane marks as a built-in type.
                Assert.Equal(FTLTokenMarker.BUILTIN_TYPE, Pane(editor, "ProjectVariablesEditor").GetToken(0, 8).Id);
                s.Close(editor);
                Assert.Equal("speed : REAL", ((IFTLProjectVariablesObject)s.ObjectOf(variables)).Variables);
            }
        }

        [Fact]
        public void FTLTypesIsOnePerContainerKeepsItsTextWithUndoAndRedoAndPutsItsListsOnBuild()
        {
            using (var s = HostSession.Start())
            {
                AddRobot(s, out var robotContainer);
                var types = s.Add(robotContainer, FTLTypesFactory.Guid, FTLTypesObject.DefaultName);
                // Only one FTLTypes object is allowed per robot container.
                Assert.Throws<ArgumentException>(() => s.Add(robotContainer, FTLTypesFactory.Guid, "FTLTypes2"));

                var editor = s.Open(types);
                var pane = Pane(editor, "FTLTypesEditor");
                pane.Text = "CLASS PALLETDATA\n";
                // The caret is moved to the end so that END_CLASS is inserted after the newline.
                // Undo takes the insertion away and Redo puts it back, and the stored text shows
                // that Redo's result is what Close saves.
                pane.SetCaretPosition(pane.Text.Length, false);
                pane.SelectedText = "END_CLASS";
                editor.View.Editor.ExecuteStandardCommand(Undo);
                Assert.True(editor.View.Editor.CanExecuteStandardCommand(Redo));
                editor.View.Editor.ExecuteStandardCommand(Redo);
                s.Close(editor);
                var obj = (FTLTypesObject)s.ObjectOf(types);
                Assert.Equal("CLASS PALLETDATA\nEND_CLASS", obj.Interface.TextDocument.Text);

                // A validation message added to the object makes Build produce a WARNING GVL
                // beside the VarInfo GVL. The message text also appears in the session messages.
                obj.FTLValidationMessages.Add(new FTLValidationMessage(s.ProjectHandle, types, 0, 0, 0, "types warning", Severity.Warning));
                var built = s.Build();
                Assert.Contains("FTLTypes_VarInfo_GVL", built);
                Assert.Contains("FTLTypes_WARNING_GVL", built);
                Assert.Contains("types warning", s.DumpMessages());
            }
        }

        [Theory]
        [InlineData("IF a THEN\n  WHILE b DO\n  END_WHILE\nEND_IF", 0, 0, 3, 0)]
        [InlineData("IF a THEN\n  WHILE b DO\n  END_WHILE\nEND_IF", 3, 0, 0, 0)]
        [InlineData("IF a THEN\n  WHILE b DO\n  END_WHILE\nEND_IF", 1, 2, 2, 2)]
        [InlineData("x := (a[(1)] + b)", 0, 5, 0, 16)]
        [InlineData("x := (a[(1)] + b)", 0, 11, 0, 7)]
        [InlineData("WaitTime(5)", 0, 8, 0, 10)]
        [InlineData("IF a THEN\n  IF a THEN\n  END_IF\nELSE\nEND_IF", 3, 0, 0, 0)]
        public void BracketsAndBlocksPairUp(string text, int line, int column, int pairLine, int pairColumn)
        {
            using (var s = HostSession.Start())
            {
                var program = AddProgram(s, "a : BOOL", text);
                var pane = Pane(s.Open(program), "CodeEditor");
                pane.Buffer.TokenMarker.FindMatchingBracket(pane, line, column, false, out var offset, out _);
                Assert.Equal(pane.Buffer.GetLineStartOffset(pairLine) + pairColumn, offset);
            }
        }

        [Fact]
        public void ApiBitFunctionsAreKeywordsAndCompletionOffersTheVariablesBesideAClassOfFTLTypes()
        {
            using (var s = HostSession.Start())
            {
                var program = AddProgram(s, "count : DINT\ncounter : DINT", "");
                var robotContainer = s.Children(s.ApplicationGuid).Single(c => s.NameOf(c) == "Zallevia Robotics");
                var types = s.Add(robotContainer, FTLTypesFactory.Guid, FTLTypesObject.DefaultName);
                var typesEditor = s.Open(types);
                Pane(typesEditor, "FTLTypesEditor").Text = "CLASS COUNTERDATA\nEND_CLASS\nTYPE MODE : (OFFSET) END_TYPE";
                s.Close(typesEditor);
                var pane = Pane(s.Open(program), "CodeEditor");
                pane.Text = "CheckBit SetBit ResetBit cou";
                // Columns 0, 9 and 16 are the starts of CheckBit, SetBit and ResetBit in the pane
                // text.
                Assert.All(new[] { 0, 9, 16 }, c => Assert.Equal(FTLTokenMarker.KEYWORD, pane.GetToken(0, c).Id));
                pane.SetCaretPosition(pane.Text.Length, false);
                pane.Buffer.TokenMarker.OpenIntellisenseOnUserInput(pane);
                // Completion for the prefix "cou" lists the FTLTypes class COUNTERDATA first, then
                // the program variables counter and count, in exactly that order.
                Assert.Equal(new[] { "COUNTERDATA", "counter", "count" }, pane.IntelliSense.Items.Select(i => i.MainText));
            }
        }

        [Fact]
        public void ATokenMarkerFailureIsReportedAsSuch()
        {
            using (var s = HostSession.Start())
            {
                // MarkTokens is called with null arguments. The test passes only if no exception
                // escapes and the failure appears as the FailedToParseToken message.
                new FTLTokenMarker().MarkTokens(null, null, null, 0, "IF", null, out _);
                Assert.Contains(Resources.Resources.Error_FailedToParseToken_Message, s.DumpMessages());
            }
        }

        [Fact]
        public void TypesParserNamesApiFunctionsOfCrlfText()
        {
            // The text uses CRLF line ends. The parser takes the name after "FUNCTION EXTERN",
            // after any DO, and the class name before EXTENDS.
            var names = new FTLTypesParser().GetParsedFTLTypes("FUNCTION EXTERN DO PTP\r\nFUNCTION EXTERN Ovr\r\nCLASS AXISPOS EXTENDS POSITION\r\n");
            Assert.Equal(new[] { "PTP", "Ovr", "AXISPOS" }, names);
        }

        [Fact]
        public void LoggedInAddRenameAndEditOfAProgramRunInsideAnOnlineModification()
        {
            using (var s = HostSession.Start())
            {
                var program = AddProgram(s, "a : BOOL", "");
                var online = (OnlineUIServices)s.Instances.GetSystemInstance<IOnlineUIServices>();
                var seen = new List<int>();
                s.ObjectManager.ObjectAdding += (o, e) => seen.Add(online.AllowOnlineModificationDepth);
                s.ObjectManager.ObjectRenaming += (o, e) => seen.Add(online.AllowOnlineModificationDepth);
                s.ObjectManager.ObjectModifying += (o, e) => seen.Add(online.AllowOnlineModificationDepth);
                var project = s.ObjectManager.GetMetaObjectStub(s.ProjectHandle, program).ParentObjectGuid;

                s.Login();
                s.Add(project, ProgramFactory, "Place");
                s.Rename(program, "Pick2");
                var editor = s.Open(program);
                Pane(editor, "CodeEditor").Text = "Lin(p)";
                s.Close(editor);
                // While logged in, the add, the rename and the edit each raise their event at
                // depth 1, at least three events in all. The depth is back to 0 once they are
                // done.
                Assert.True(seen.Count >= 3 && seen.All(d => d == 1), string.Join(",", seen));
                Assert.Equal(0, online.AllowOnlineModificationDepth);

                online.BeginAllowOnlineModification();
                // The depth stays at 1 after the add, so an add inside an online modification the
                // caller already began leaves that depth as it found it.
                s.Add(s.ObjectManager.GetMetaObjectStub(s.ProjectHandle, project).ParentObjectGuid, ProjectFactory, "Weld");
                Assert.Equal(1, online.AllowOnlineModificationDepth);
            }
        }
    }
}
