/*
 * Lets the user choose the kinematics for a new motion object before that object exists. On a
 * kinematic-button click, it adds a temporary robot object under the first application node in the
 * project structure. It then opens the robot-handle editor on that object so the main and tool
 * kinematic selectors can run, and copies the choices into MainKinematic and ToolKinematic.
 * Finally it removes the temporary object. ReducedAxisSpeedSettings is rebuilt from the main
 * kinematic's axis names and then extended with the tool kinematic's axes, flagged as Euler wrist.
 * The name box is checked with Common.IsValidName, and failures are shown through the
 * ErrorProvider.
 */
namespace Zallevia.Robotics.MotionObject
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using _3S.CoDeSys.ApplicationObject;
    using _3S.CoDeSys.AxisGroupEditor;
    using _3S.CoDeSys.AxisGroupObject;
    using _3S.CoDeSys.Core;
    using _3S.CoDeSys.Core.Objects;
    using _3S.CoDeSys.Core.Views;
    using Zallevia.Robotics.Helper;
    using Zallevia.Robotics.Robot;
    using Zallevia.Robotics.Robot.ConfigurationTabs;
    using Zallevia.Robotics.Robot.ConfigurationTabs.LimitsTab;
    using Zallevia.Robotics.Robot.RobotObject;
    using Zallevia.Robotics.Robot.RobotObjectHandle;
    using Resources = Zallevia.Robotics.Resources.Resources;

    /// <summary> 	a view to create a motion object. </summary>
    public partial class MotionWizard : UserControl
    {
        /// <summary>
        /// Static, so every wizard instance shares it. It names the temporary robot object, and the
        /// cleanup delegate swaps in a fresh GUID string after a failed creation.
        /// </summary>
        public static string DummyMotionObjectName = Guid.NewGuid().ToString();

        /// <summary> Referenz auf den relevanten eingebetteten Editor des neuzuerstellenden RobotObjects </summary>
        private IEditorView _robotEditor;

        /// <summary> Kinematic </summary>
        public IKinematicsConfig MainKinematic;

        /// <summary> Tool kinematic </summary>
        public IKinematicsConfig ToolKinematic;

        /// <summary> Tool kinematic viewitems </summary>
        private readonly List<ToolKinematicViewItem> _filteredToolKinematics = new();

        /// <summary> Reduced axis speed settings </summary>
        public List<IReducedAxisSpeedSettings> ReducedAxisSpeedSettings = new();

        /// <summary> 	Initializes a new instance of the MotionWizard class. </summary>
        public MotionWizard()
        {
            // The designer controls must exist first, because ResetWizardContent and the
            // ErrorProvider call below use them.
            InitializeComponent();
            // Starts with the full, unfiltered tool kinematic list.
            RefillToolKinematicViewItems();
            ResetWizardContent();
            // No main kinematic counts as chosen until the selector has run from the button.
            MainKinematic = null;
            ErrorProvider?.Clear();
        }

        /// <summary> Inputbox where you give the motion a name </summary>
        public Control NameControl => RobotNameTextBox;

        /// <summary> 	Fill for kinematic/tool kinematic selection view item lists. </summary>
        private void RefillToolKinematicViewItems()
        {
            // The list is cleared first, so repeated refills don't pile up duplicate items.
            _filteredToolKinematics.Clear();
            // Each entry of the common map becomes one view item, built with an empty third
            // argument. Count and Name are later used to filter and match tool kinematics.
            foreach (var pair in Common.ROBOT_OBJECT_MAP_MAX_HAND_AXIS_COUNT_TO_TOOL_KINEMATICS_NAME)
            {
                _filteredToolKinematics.Add(new ToolKinematicViewItem(pair.Key, pair.Value, ""));
            }
        }

        /// <summary> 	Reset wizard content. </summary>
        private void ResetWizardContent()
        {
            // SelectedIndex is an int, so this test is false only when the tab control itself is
            // null.
            if (MotionWizardTabControl?.SelectedIndex != null)
            {
                MotionWizardTabControl.SelectedIndex = 0;
            }

            if (SelectedKinematicNameLabel != null)
            {
                // Clears the shown kinematic name so a reopened dialog starts without a stale
                // choice.
                SelectedKinematicNameLabel.Text = Resources.Empty;
            }
        }

        /// <summary> 	Event queue for all listeners interested in HandleCreated events. </summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            if (ParentForm != null)
            {
                // Closing the host form resets the tab and label. Dispose removes this handler
                // again.
                ParentForm.FormClosing += ParentForm_FormClosing;
            }
        }

        /// <summary> 	Event queue for all listeners interested in ParentForm.FormClosing events. </summary>
        private void ParentForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            ResetWizardContent();
        }

        /// <summary>
        ///     Event handler. Called by KinematicButton for click events. Creates a temporary robot object and lets the user
        ///     select the main kinematic of the new motion configuration.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">     comes out if robotobject could not be created</exception>
        /// <exception cref="Exception">     comes out if the object name is not unique</exception>
        /// <param name="sender">   Source of the event. </param>
        /// <param name="eventArgs"> Event information. </param>
        private void SelectKinematicButton_Click(object sender, EventArgs eventArgs)
        {
            // Removes the temporary robot object only if a GUID was assigned and the object still
            // exists, then renews the static name. When AddObjectUnchecked throws, robotObjectGuid
            // is still Guid.Empty, so in the catch blocks below only the name renewal takes
            // effect.
            CleanTempObjects cleaner = (int _projectHandle, Guid _robotObjectGuid) =>
                                       {
                                           if ((_robotObjectGuid != Guid.Empty)
                                               && APEnvironment.ObjectMgr.ExistsObject(_projectHandle, _robotObjectGuid)
                                           )
                                           {
                                               APEnvironment.ObjectMgr
                                                            .RemoveObject(_projectHandle, _robotObjectGuid);
                                           }

                                           DummyMotionObjectName = Guid.NewGuid().ToString();
                                       };

            // The `as` cast yields null if the factory's object is not an IRobotObject.
            var robotObject = APEnvironment.ObjectMgr.ObjectFactoryManager.GetFactory(
                                                                            new Guid(
                                                                                RobotObjectFactory.ClassGuid
                                                                            )
                                                                           )
                                 .Create() as IRobotObject;

            IPSNode iApplicationObjectProjectStructureNode = null;
            // Falls back to handle 0 when there is no engine, project list or primary project.
            var projectHandle = APEnvironment.Engine?.Projects?.PrimaryProject?.Handle ?? 0;
            var robotObjectGuid = Guid.Empty;

            // The project structure can only be read through IObjectManager8. With any other
            // manager the node stays null and the warning below is shown.
            if (APEnvironment.ObjectMgr is IObjectManager8 objectMgr8
                && objectMgr8.GetProjectStructure(projectHandle) is IPSNode projectStructureNode
            )
            {
                iApplicationObjectProjectStructureNode = projectStructureNode.GetAllNodes()?.FirstOrDefault(
                                                                                                           node =>
                                                                                                               typeof(
                                                                                                                   IApplicationObject
                                                                                                               )
                                                                                                                  .IsAssignableFrom(
                                                                                                                   node
                                                                                                                      .ObjectType
                                                                                                               )
                                                                                                          );
            }

            // Without an application node there is nowhere to place the temporary robot, so the
            // user is warned and nothing is added.
            if (iApplicationObjectProjectStructureNode == null)
            {
                APEnvironment.Engine?.MessageService?.Warning(
                                                              Resources.Error_CouldNotCreate_Message
                                                              + " IRobotObject "
                                                              + Resources.Error_Missing_Text
                                                              + " IApplicationObject"
            );
                return;
            }

            try
            {
                // The temporary robot goes directly under the application node, using the static
                // GUID-string name.
                robotObjectGuid = APEnvironment.ObjectMgr.AddObjectUnchecked(
                    projectHandle,
                    iApplicationObjectProjectStructureNode.ObjectGuid,
                    Guid.NewGuid(),
                    robotObject,
                    DummyMotionObjectName,
                    -1
                );
            }
            catch (NullReferenceException)
            {
                // A null reference is rethrown as ArgumentNullException with the version-problem
                // message, so it reaches the caller of this click handler.
                cleaner(projectHandle, robotObjectGuid);
                throw new ArgumentNullException(
                    Resources.Error_NullReference_VersionProblem_Message
                );
            }
            catch (ObjectNameNotUniqueException)
            {
                // A name clash is rethrown as a general Exception with the robot-creation failure
                // message.
                cleaner(projectHandle, robotObjectGuid);
                throw new Exception(Resources.Error_FailedToCreateRobotObject_Message);
            }
            catch (InvalidOperationException invalidOperationException)
            {
                // For an invalid operation, the user sees the original message plus a hint to log
                // out first, and the handler returns quietly.
                cleaner(projectHandle, robotObjectGuid);

                APEnvironment.Engine?.MessageService?.Warning(
                                                              invalidOperationException.Message
                                                              + "\n"
                                                              + Resources
                                                                 .Error_FailedToCreateRobotObjectLogoutFirst_Message
            );
                return;
            }
            catch (MoveObjectConstraintException)
            {
                // A move constraint ends the click silently after cleanup, with no message.
                cleaner(projectHandle, robotObjectGuid);
                return;
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                cleaner(projectHandle, robotObjectGuid);
                // Reflection wraps the real failure, so its InnerException message is shown; that
                // part is empty when there is no inner exception.
                APEnvironment.Engine?.MessageService?.Warning(
                                                              Resources
                                                                 .Error_FailedToCreateRobotObject_Message
                                                              + "\n"
                                                              + e?.InnerException?.Message
            );
                return;
            }
            catch (System.Exception e)
            {
                cleaner(projectHandle, robotObjectGuid);
                // The inner exception's message is shown when there is one; otherwise the
                // exception's own message.
                APEnvironment.Engine?.MessageService?.Warning(
                                                              Resources
                                                                 .Error_FailedToCreateRobotObject_Message
                                                              + "\n"
                                                              + (e.InnerException ?? e).Message
            );
                return;
            }

            RobotObjectHandleEditorFactory handleEditorFactory = new();
            // The editor is created for the robot-handle object type and bound to the temporary
            // object below.
            _robotEditor = handleEditorFactory.Create();

            if (_robotEditor is RobotEditor robotEditor)
            {
                //This means the kinematic selector dialogs should open automatically
                robotEditor.IsDummy = true;
            }

            // The editor must be bound to the temporary object before the selector can read or
            // write its kinematics.
            _robotEditor.Editor.SetObject(projectHandle, robotObjectGuid);

            // Called with false here; EvaluateToolKinematicsSelection calls it again with true
            // before it reads the tool kinematics.
            KinematicsHelper.TryCreateKinematicsSelector(
                                                         (ICustomEditorObject)_robotEditor,
                                                         false
            );

            MainKinematic = ((ICustomEditorObject)_robotEditor).GetMainKinematics(false);
            // A null result, for example after the selector is cancelled, leaves the label empty.
            SelectedKinematicNameLabel.Text = MainKinematic != null ? MainKinematic.FBName : Resources.Empty;

            //if the kinematic wizard was closed by the user we will temporary robotobject again.
            //After user clicks on ok in Create Motion Object dialogue we will create a official robot object.
            if (APEnvironment.ObjectMgr.ExistsObject(projectHandle, robotObjectGuid))
            {
                APEnvironment.ObjectMgr.RemoveObject(projectHandle, robotObjectGuid);
            }

            // Rebuilds the list from scratch for the new main kinematic, before the tool step adds
            // its wrist axes.
            SetReducedAxisSpeedSettings();

            EvaluateToolKinematicsSelection();
        }


        /// <summary> 	Evaluate tool kinematics selection. </summary>
        private void EvaluateToolKinematicsSelection()
        {
            // Reset first, so a tool kinematic from an earlier click doesn't survive an invalid or
            // missing main kinematic.
            ToolKinematic = null;
            //Only possible with a valid main kinematic
            if ((MainKinematic == null) || !KinematicsHelper.IsPositionKinematic((ICustomEditorObject)_robotEditor, MainKinematic))
            {
                return;
            }

            // Refilling restores items that a previous click's filter removed.
            RefillToolKinematicViewItems();

            //Filter tool kinematic item list depeninding on the MaxHandAxisCount, the handAxisCount supported by the selected kinematic
            var maxHandAxis = Zallevia.Robotics.Robot.ConfigurationTabs.KinematicTab.KinematicTabItemViewModel.EvaluatePossibleHandAxisCount(
                MainKinematic,
                _filteredToolKinematics
            );
            // With maxHandAxis = 2, items with Count 3 or more are dropped and items with Count 0
            // to 2 stay.
            _filteredToolKinematics.RemoveAll(item => item.Count > maxHandAxis);

            // The tool kinematic is taken only when it is one of the filtered ones.
            KinematicsHelper.TryCreateKinematicsSelector((ICustomEditorObject)_robotEditor, true);
            var toolKinematic = ((ICustomEditorObject)_robotEditor).GetToolKinematics(false);
            // Matched by substring: the tool is kept only if its FBName contains the Name of a
            // remaining item. A null tool or FB name never matches, so ToolKinematic becomes null.
            ToolKinematic = _filteredToolKinematics.Any(item => toolKinematic?.FBName?.Contains(item.Name) ?? false) ? toolKinematic : null;
            // True replaces only the Euler-wrist entries and leaves the main kinematic's axes in
            // place.
            SetReducedAxisSpeedSettings(true);
        }

        /// <summary>
        /// Without the flag, the list is rebuilt with one entry per main-kinematic axis. With the
        /// flag, only entries marked IsEulerWrist are swapped for the tool kinematic's axes. For
        /// example, main axes A1 to A4 give four entries; a two-axis tool adds two flagged ones,
        /// making six. Choosing another tool removes those two and adds its own.
        /// </summary>
        private void SetReducedAxisSpeedSettings(bool toolKinematicChanged = false)
        {
            if (!toolKinematicChanged)
            {
                // Cleared before the null checks, so a cancelled or non-FB selection leaves the
                // list empty.
                ReducedAxisSpeedSettings.Clear();

                if (MainKinematic == null)
                {
                    return;
                }

                if (!(KinematicsHelper.GetMainKinematicFB((ICustomEditorObject)_robotEditor) is IKinematicFB
                          mainKinematic)
                )
                {
                    return;
                }

                foreach (var axisName in mainKinematic.AxisNames)
                {
                    ReducedAxisSpeedSettings.Add(new ReducedAxisSpeedSettings { AxisName = axisName });
                }
            }
            else //Euler wrist kinematic changed
            {
                // Removed before the null check, so a missing tool kinematic also drops the old
                // wrist axes.
                ReducedAxisSpeedSettings.RemoveAll(item => item.IsEulerWrist);

                if (ToolKinematic == null)
                {
                    return;
                }

                if (!(KinematicsHelper.GetToolKinematicFB((ICustomEditorObject)_robotEditor) is IKinematicFB
                          toolKinematic)
                )
                {
                    return;
                }

                foreach (var axisName in toolKinematic.AxisNames)
                {
                    ReducedAxisSpeedSettings.Add(
                                                 new ReducedAxisSpeedSettings { AxisName = axisName, IsEulerWrist = true }
                );
                }
            }
        }

        /// <summary> 	Event queue for all listeners interested in MotionNameTextBox.Validating events. </summary>
        /// <param name="sender"> Source of the event. </param>
        /// <param name="e">      Cancel event information. </param>
        private void MotionNameTextBox_Validating_1(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A null text box passes null to IsValidName. Cancelling keeps focus in the box, and
            // selecting all its text lets the user type over the invalid name.
            if (!Common.IsValidName(RobotNameTextBox?.Text, out string message))
            {
                e.Cancel = true;
                RobotNameTextBox.Select(0, RobotNameTextBox.Text.Length);
                ErrorProvider.SetError(
                                       RobotNameTextBox,
                                       Resources.Error_RobotName + " " + message
                );
            }
        }

        /// <summary> 	Event queue for all listeners interested in MotionNameTextBox.Validated events. </summary>
        private void MotionNameTextBox_Validated(object sender, EventArgs e)
        {
            // An empty string clears the error icon for this text box only.
            ErrorProvider.SetError(RobotNameTextBox, "");
        }

        /// <summary> Clean up any resources being used. </summary>
        protected override void Dispose(bool disposing)
        {
            // Clears the error icons before the components container is disposed.
            ErrorProvider.Clear();
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            if (ParentForm != null)
            {
                // Undoes the FormClosing subscription made in OnCreateControl, so the form no
                // longer calls into a disposed control.
                ParentForm.FormClosing -= ParentForm_FormClosing;
            }

            base.Dispose(disposing);
        }

        /// <summary> 	Event queue for all listeners interested in ParentChanged events. </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            if (ParentForm != null)
            {
                // The handler unsubscribes itself on the first Closing, so each subscription fires
                // at most once.
                ParentForm.Closing += ParentForm_Closing;
            }
        }

        /// <summary> 	Event queue for all listeners interested in ParentForm.Closing events. </summary>
        private void ParentForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ErrorProvider.Clear();
            ParentForm.Closing -= ParentForm_Closing;
        }

        /// <summary>
        /// Unlike the _1 variant, this clears every error on the ErrorProvider when the name is
        /// valid, and it doesn't select the text when the name is invalid.
        /// </summary>
        private void MotionNameTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!Common.IsValidName(RobotNameTextBox?.Text, out string message))
            {
                e.Cancel = true;
                ErrorProvider.SetError(
                                       RobotNameTextBox,
                                       Resources.Error_RobotName + " " + message
                );
            }
            else
            {
                ErrorProvider.Clear();
            }
        }
    }
}
