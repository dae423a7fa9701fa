using System;
using System.Collections.Generic;
using System.Linq;
using CoDeSysHost;
using Xunit;
using Zallevia.Robotics.Conveyor;
using Zallevia.Robotics.SingleAxis;

namespace Zallevia.Robotics.Tests
{
    /// <summary>Conveyors and single axes added through their wizards, edited, renamed and removed through the host stand-in.</summary>
    public class ConveyorSingleAxisTests
    {
        /// <summary>
        /// Each "name=value" string is split on '=' and only the first two parts are kept, so
        /// "DistanceKeepValue2=450" gives the pair (DistanceKeepValue2, 450). A value that itself
        /// contains '=' would be cut at that sign. A string without '=' throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static KeyValuePair<string, string>[] Values(params string[] pairs) =>
            pairs.Select(p => p.Split('=')).Select(p => new KeyValuePair<string, string>(p[0], p[1])).ToArray();

        /// <summary>
        /// Every object under test is placed under this container, which sits under the
        /// application. The second argument of Add picks the object kind and the third is the
        /// object's name.
        /// </summary>
        private static Guid Container(HostSession session) => session.Add(session.ApplicationGuid, "Zallevia Robotics", "Robots");

        /// <summary>The editor's SetObject raises EditorIsInitialized, whose panel builds the WPF view (absent under Mono): the object is set before.</summary>
        private static T Editor<T>(HostSession session, Guid guid) where T : _3S.CoDeSys.Core.Views.IEditorView, new()
        {
            var editor = new T();
            // Any exception from SetObject is discarded, so the editor is returned in whatever
            // state SetObject reached, and the tests use it without a view.
            try { editor.Editor.SetObject(session.ProjectHandle, guid); } catch (Exception) { }
            return editor;
        }

        [Fact]
        public void AddedConveyorPutsItsWizardValuesInItsGvl()
        {
            using (var session = HostSession.Start())
            {
                var robots = Container(session);
                var belt = session.Add(robots, "Conveyor", "Belt1", Values("ResolutionValue2=2.5", "DuplicationToleranceValue2=3", "DistanceKeepValue2=450"));
                var text = session.Build();
                Assert.Contains("// GVL Belt1_Conveyor_GVL", text);
                // Build output is compared after replacing "\n" with Environment.NewLine, so the
                // expected initializer matches on both Windows and Unix line endings. The three
                // wizard values 2.5, 3 and 450 land as Resolution, DuplicationTolerance and
                // DistanceKeepInWorkObjects, in that order.
                Assert.Contains("Belt1 : FR_Conveyor := (\n\tResolution := 2.5, \n\tDuplicationTolerance := 3, \n\tDistanceKeepInWorkObjects := 450\n);".Replace("\n", Environment.NewLine), text);
                // No DistanceKeepCheckBox value was given, and the checkbox reads as enabled.
                Assert.True(((IConveyorObject)session.ObjectOf(belt)).EnableCheckbox);
                // A builder that is not the host's one is refused with ArgumentException, and the
                // exception names the parameter lmBuilder.
                var e = Assert.Throws<ArgumentException>(() => ((ConveyorObject)session.ObjectOf(belt)).GetStructuredLanguageModel(new PlainBuilder()));
                Assert.Equal("lmBuilder", e.ParamName);
            }
        }

        [Fact]
        public void UncheckedDistanceKeepIsKeptAndItsBoxIgnored()
        {
            using (var session = HostSession.Start())
            {
                var belt = session.Add(Container(session), "Conveyor", "Belt2", Values("DistanceKeepCheckBox=false", "DistanceKeepValue2=800"));
                var conveyor = (IConveyorObject)session.ObjectOf(belt);
                Assert.False(conveyor.EnableCheckbox);
                // With the box unchecked, the object keeps 600 instead of the 800 given in the
                // wizard. The view model built on the editor reports the box as unchecked too.
                Assert.Equal(600, conveyor.DistanceKeepInWorkObjects);
                Assert.False(new ConveyorViewModel(Editor<ConveyorEditor>(session, belt)).IsDistanceKeepChecked);
            }
        }

        /// <summary>
        /// The three rows cover a name starting with a digit, a non-number, and a comma as decimal
        /// mark ("1,5"). The comma case is refused too.
        /// </summary>
        [Theory]
        [InlineData("1Belt", "ResolutionValue2=1")]
        [InlineData("Belt", "ResolutionValue2=abc")]
        [InlineData("Belt", "ResolutionValue2=1,5")]
        public void ConveyorWizardRefusesAnInvalidNameOrValue(string name, string value)
        {
            using (var session = HostSession.Start())
            {
                var robots = Container(session);
                Assert.Throws<ArgumentException>(() => session.Add(robots, "Conveyor", name, Values(value)));
                // Besides throwing, a refused wizard must leave no conveyor object behind under
                // the container.
                Assert.DoesNotContain(session.Children(robots), g => session.ObjectOf(g) is IConveyorObject);
            }
        }

        [Fact]
        public void ConveyorViewModelEditsTheObjectUntilLoggedIn()
        {
            using (var session = HostSession.Start())
            {
                var robots = Container(session);
                var belt = session.Add(robots, "Conveyor", "Belt1");
                var vm = new ConveyorViewModel(Editor<ConveyorEditor>(session, belt));
                // A second view model on another belt is built and dropped at once. The edits
                // through vm below must still reach Belt1.
                new ConveyorViewModel(Editor<ConveyorEditor>(session, session.Add(robots, "Conveyor", "Belt2")));
                Assert.True(vm.IsDistanceKeepChecked);
                vm.ConveyorResolution = 4;
                vm.IsDistanceKeepChecked = false;
                Assert.Contains("\tResolution := 4, ", session.Build());
                Assert.False(((IConveyorObject)session.ObjectOf(belt)).EnableCheckbox);
                // Cancelling ObjectModifying stands in for a locked object. GetObjectToModify then
                // returns null, and the cancel reason ("locked") must appear among the session
                // messages. The handler is removed in finally so that later steps can modify
                // again.
                EventHandler<_3S.CoDeSys.Core.Objects.ObjectCancelEventArgs> refuse = (s, e) => e.Cancel(new InvalidOperationException("locked"));
                session.ObjectManager.ObjectModifying += refuse;
                try { Assert.Null(Editor<ConveyorEditor>(session, belt).GetObjectToModify()); } finally { session.ObjectManager.ObjectModifying -= refuse; }
                Assert.Contains("locked", session.DumpMessages());

                // Login turns modification off in the view model, and Logout turns it back on.
                session.Login();
                Assert.False(vm.IsModificationEnabled);
                session.Logout();
                Assert.True(vm.IsModificationEnabled);

                // The panel's OnHandleDestroyed calls the internal PrepareDispose(projectHandle).
                typeof(ConveyorViewModel).GetMethod("PrepareDispose", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new[] { typeof(int) }, null)
                    .Invoke(vm, new object[] { session.ProjectHandle });
                // After PrepareDispose the view model no longer follows login, so
                // IsModificationEnabled stays true while logged in.
                session.Login();
                Assert.True(vm.IsModificationEnabled);
            }
        }

        [Fact]
        public void ConveyorWizardClearsItsErrorsOnlyWhenItsCurrentFormCloses()
        {
            var wizard = new ConveyorWizard();
            // The wizard's private ErrorProvider field is read through reflection so the test can
            // set and read an error on the wizard directly.
            var errors = (System.Windows.Forms.ErrorProvider)typeof(ConveyorWizard).GetField("ErrorProvider", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(wizard);
            using (var first = new System.Windows.Forms.Form())
            using (var second = new System.Windows.Forms.Form())
            using (var third = new System.Windows.Forms.Form())
            {
                // Taken out with its panel before the form closes, then moved on from a form to another.
                var panel = new System.Windows.Forms.Panel();
                first.Controls.Add(panel);
                panel.Controls.Add(wizard);
                first.Show();
                // The panel, with the wizard in it, leaves the first form before that form closes.
                // So closing the first form is not a close of the wizard's form.
                first.Controls.Remove(panel);
                first.Close();
                second.Controls.Add(wizard);
                second.Show();
                third.Controls.Add(wizard);
                errors.SetError(wizard, "x");
                // The wizard now sits in the third form, so closing the second form, where it was
                // before, must keep the error "x".
                second.Close();
                Assert.Equal("x", errors.GetError(wizard));
            }
        }

        /// <summary>
        /// A minimal language model builder whose only member returns null. It is used to show that
        /// GetStructuredLanguageModel refuses any builder but the host's.
        /// </summary>
        private sealed class PlainBuilder : _3S.CoDeSys.Core.LanguageModel.ILanguageModelBuilder
        {
            public _3S.CoDeSys.Core.LanguageModel.ILMGlobVarlist CreateGlobVarlist(string name, Guid guid) => null;
        }

        [Fact]
        public void AddedSingleAxisKeepsItsWizardValuesAndDeclaresNothingWithoutAxis()
        {
            using (var session = HostSession.Start())
            {
                var axis = session.Add(Container(session), "SingleAxis", "Axis1", Values("DelayBreakReleaseTextBox=T#300MS", "TimeoutPowerOnTextBox=T#5S",
                    "ProgramStopFactorTextBox=55.5", "HomingTimeoutTextBox=T#30S", "HomingMethodTextBox=35", "HomingOffsetTextBox=1.5",
                    "HomingVelocitySwitchTextBox=20", "HomingVelocityZeroTextBox=2", "HomingAccelerationTextBox=100"));
                var o = (ISingleAxisObject)session.ObjectOf(axis);
                // Assert.Equal compares the arrays element by element with Equals, so the property
                // types are pinned as well as the values. HomingMethod must be the int 35, while
                // HomingVelocitySwitch must be the double 20.0; an int 20 would not equal 20.0.
                Assert.Equal(new object[] { "Axis1", "T#300MS", "T#5S", 55.5, "T#30S", 35, 1.5, 20.0, 2.0, 100.0 },
                    new object[] { o.SingleAxisObjectName, o.DelayBreakRelease, o.TimeoutPowerOn, o.ProgramStopFactor, o.HomingTimeout, o.HomingMethod, o.HomingOffset, o.HomingVelocitySwitch, o.HomingVelocityZero, o.HomingAcceleration });
                var text = session.Build();
                Assert.Contains("// GVL Axis1_SingleAxis_GVL", text);
                // No axis reference has been selected, so the GVL has no FM_ZALLEVIA_AXIS_REF
                // declaration.
                Assert.DoesNotContain("FM_ZALLEVIA_AXIS_REF", text);
                Assert.Equal("lmBuilder", Assert.Throws<ArgumentException>(() => ((SingleAxisObject)o).GetStructuredLanguageModel(new PlainBuilder())).ParamName);
            }
        }

        [Theory]
        [InlineData("HomingMethodTextBox=1.5")]
        [InlineData("DelayBreakReleaseTextBox=abc")]
        public void SingleAxisWizardRefusesAFractionalHomingMethodOrABadTime(string value)
        {
            using (var session = HostSession.Start())
            {
                Assert.Throws<ArgumentException>(() => session.Add(Container(session), "SingleAxis", "Axis1", Values(value)));
            }
        }

        [Fact]
        public void SingleAxisViewModelListsTheDrivesAndDeclaresTheSelectedAxis()
        {
            using (var session = HostSession.Start())
            {
                // The drive is added under the device, and the view model's list of axis
                // references comes from such drives.
                session.Add(session.DeviceGuid, "SoftMotion axis", "SM_Drive_Virtual");
                var axis = session.Add(Container(session), "SingleAxis", "Axis1", Values("HomingMethodTextBox=17"));
                var editor = Editor<SingleAxisEditor>(session, axis);
                var vm = new SingleAxisViewModel(editor);
                Assert.Equal(new[] { "SM_Drive_Virtual" }, vm.AxisReferenceItems);
                Assert.Equal("Axis1", vm.SelectedAxisName);
                // The object name is offered as the selected axis name, but no axis reference is
                // chosen until one is set.
                Assert.Null(vm.SelectedAxisReference);

                session.Add(session.DeviceGuid, "SoftMotion axis", "SM_Drive_Second");
                // The second drive shows up in AxisReferenceItems without a refresh command.
                Assert.Equal(new[] { "SM_Drive_Virtual", "SM_Drive_Second" }, vm.AxisReferenceItems);

                vm.SelectedAxisReference = "SM_Drive_Second";
                vm.HomingOffset = 2.5;
                var text = session.Build();
                // Once an axis reference is selected, Build declares Axis1 with the chosen drive.
                // The declaration also carries the homing method 17 from the wizard and the offset
                // 2.5 set through the view model.
                Assert.Contains("Axis1 : FM_AxisControl.FM_ZALLEVIA_AXIS_REF := (", text);
                Assert.Contains("\tAxis := SM_Drive_Second, ", text);
                Assert.Contains("\tdiHomingMethod := 17,", text);
                Assert.Contains("\tlrHomingOffset := 2.5,", text);

                session.Remove(session.Find("SM_Drive_Second"));
                // After a removed drive and a refresh, the list shrinks to the remaining drive.
                // The object's SelectedAxisReference, which named the removed drive, is cleared to
                // null.
                vm.RefreshAxisReferenceItemsCommand.Execute(null);
                Assert.Equal(new[] { "SM_Drive_Virtual" }, vm.AxisReferenceItems);
                Assert.Null(((ISingleAxisObject)session.ObjectOf(axis)).SelectedAxisReference);

                // The editor's cache is dropped on a reload; a refresh without its object changes nothing.
                session.Remove(axis);
                // The axis object is gone before Reload, so the refresh that follows must run
                // without throwing. Dispose then ends the view model.
                editor.Reload();
                vm.RefreshAxisReferenceItemsCommand.Execute(null);
                vm.Dispose();
            }
        }

        [Fact]
        public void RenamingRenamesTheVariableAndRemovingDropsTheLanguageModel()
        {
            using (var session = HostSession.Start())
            {
                var robots = Container(session);
                var belt = session.Add(robots, "Conveyor", "Belt1");
                var axis = session.Add(robots, "SingleAxis", "Axis1");
                // A rename must carry through to the declared variable name in the GVL and to
                // SingleAxisObjectName.
                session.Rename(belt, "Belt9");
                session.Rename(axis, "Axis9");
                Assert.Contains("Belt9 : FR_Conveyor", session.Build());
                Assert.Equal("Axis9", ((ISingleAxisObject)session.ObjectOf(axis)).SingleAxisObjectName);

                session.Remove(belt);
                session.Remove(axis);
                // After removal, neither renamed name appears anywhere in the built text.
                var text = session.Build();
                Assert.DoesNotContain("Belt9", text);
                Assert.DoesNotContain("Axis9", text);
            }
        }

        [Fact]
        public void SingleAxisEditorSavesItsCheckedOutCopyAndReportsAFailedCheckOut()
        {
            using (var session = HostSession.Start())
            {
                var editor = Editor<SingleAxisEditor>(session, session.Add(Container(session), "SingleAxis", "Axis1"));
                int saved = 0;
                session.ObjectManager.ObjectModified += (s, e) => saved++;
                // A copy is checked out for modification, then the object is read, and Save(true)
                // stores the checked-out copy. This sequence raises ObjectModified exactly once.
                editor.GetSingleAxisObjectToModifyByEditor();
                editor.GetSingleAxisObjectToRead();
                editor.Save(true);
                Assert.Equal(1, saved);

                EventHandler<_3S.CoDeSys.Core.Objects.ObjectCancelEventArgs> refuse = (s, e) => e.Cancel(new InvalidOperationException("locked"));
                session.ObjectManager.ObjectModifying += refuse;
                // As in the conveyor test, a cancelled ObjectModifying makes GetObjectToModify
                // return null and leaves "locked" in the messages.
                try { Assert.Null(editor.GetObjectToModify()); } finally { session.ObjectManager.ObjectModifying -= refuse; }
                Assert.Contains("locked", session.DumpMessages());
            }
        }

        [Fact]
        public void ClosedSingleAxisEditorLeavesARenamedAxisAlone()
        {
            using (var session = HostSession.Start())
            {
                var axis = session.Add(Container(session), "SingleAxis", "Axis1");
                var editor = Editor<SingleAxisEditor>(session, axis);
                // Single throws unless the editor holds exactly one SingleAxisConfigPanel, so this
                // line also checks that the editor has that panel.
                var panel = editor.Controls.OfType<SingleAxisConfigPanel>().Single();
                // The panel's view model, which the WPF view (absent under Mono) would have been built with.
                typeof(SingleAxisConfigPanel).GetProperty("SingleAxisViewModel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .SetValue(panel, new SingleAxisViewModel(editor));
                editor.CreateControl();
                // The editor is created and then disposed before the rename and the new drive. The
                // disposed editor and its view model must not write the old name "Axis1" back into
                // the object.
                editor.Dispose();
                session.Rename(axis, "Axis2");
                session.Add(session.DeviceGuid, "SoftMotion axis", "SM_Drive_Virtual");
                Assert.Equal("Axis2", ((ISingleAxisObject)session.ObjectOf(axis)).SingleAxisObjectName);
            }
        }
    }
}
