/*
 * Backs the advanced tab by building the axis mapping controls for the main and tool kinematics,
 * keeping the list and selection of tool kinematics in step with the editor, and reading and
 * writing the robot's reposition and orientation modes. Reload rebuilds the main mapping,
 * re-derives the tool selection and its mapping, picks a default reposition mode and finally sets
 * whether tool kinematics can be chosen. Rebuilding the tool mapping always raises
 * ToolKinematicChanged. Flags stop a reload from re-entering itself and stop the main mapping from
 * being rebuilt while that event's handlers run. Mapping failures are kept in ErrorMessages under
 * the property's name.
 */
namespace Zallevia.Robotics.Robot.ConfigurationTabs.AdvancedTab
{
    using _3S.CoDeSys.AxisGroupEditor;
    using _3S.CoDeSys.AxisGroupObject;
    using _3S.CoDeSys.Core;
    using Zallevia.Robotics.Helper;
    using Zallevia.Robotics.Robot.ConfigurationTabs.KinematicTab;
    using Zallevia.Robotics.Robot.RobotObject;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    public class AdvancedTabItemViewModel : TabItemViewModel
    {
        private I3SControl _axisMappingMainKinematic;
        private I3SControl _axisMappingToolKinematic;
        private readonly IControlCreation _controlCreation;
        private bool _isRepositionModeFocused;
        /// <summary>
        /// True only while ToolKinematicChanged handlers run; ReloadAxisMappingMainKinematic
        /// returns early then, so work started from those handlers leaves the main mapping as it
        /// is.
        /// </summary>
        private bool _isTriggeredByToolChange;
        private bool _isOrientationModeFocused;
        private bool _isRepositionModeVisible;
        private bool _isToolKinematicSelectionEnabled;
        /// <summary>
        /// Set for the length of Reload so that a nested call returns at once.
        /// </summary>
        private bool _reloading;
        private string _repositionMode;
        private string _orientationMode;
        private ToolKinematicViewItem _selectedToolKinematic;

        public ActionCommand SelectToolKinematicCommand { get; }

        /// <inheritdoc cref="EventHandler.Invoke(object, EventArgs)"/>
        public event EventHandler ToolKinematicChanged;

        /// <summary>
        /// Filled from the common name map and trimmed to the hand axis count the main kinematics
        /// allows; see RefillToolKinematicViewItems.
        /// </summary>
        public ObservableCollection<ToolKinematicViewItem> ToolKinematicViewItems { get; } = new ObservableCollection<ToolKinematicViewItem>();

        public bool IsRepositionModeFocused
        {
            get => _isRepositionModeFocused;
            set { _isRepositionModeFocused = value; OnPropertyChanged(); }
        }

        public bool IsOrientationModeFocused
        {
            get => _isOrientationModeFocused;
            set { _isOrientationModeFocused = value; OnPropertyChanged(); }
        }

        public I3SControl AxisMappingMainKinematic
        {
            get => _axisMappingMainKinematic;
            set
            {
                if (_axisMappingMainKinematic == value)
                {
                    return;
                }
                _axisMappingMainKinematic = value;
                // A newly created mapping clears any earlier "not configured" error for it; a null
                // one keeps the error that TryCreateAxisMapping may just have added.
                if (value != null)
                {
                    ErrorMessages.Remove(nameof(AxisMappingMainKinematic));
                }
                OnPropertyChanged();
            }
        }

        public I3SControl AxisMappingToolKinematic
        {
            get => _axisMappingToolKinematic;
            set
            {
                if (_axisMappingToolKinematic == value)
                {
                    return;
                }
                _axisMappingToolKinematic = value;
                if (value != null)
                {
                    ErrorMessages.Remove(nameof(AxisMappingToolKinematic));
                }
                OnPropertyChanged();
            }
        }

        public bool IsRepositionModeVisible
        {
            get => _isRepositionModeVisible;
            set
            {
                if (_isRepositionModeVisible == value)
                {
                    return;
                }
                _isRepositionModeVisible = value;
                OnPropertyChanged();
            }
        }

        public bool IsToolKinematicSelectionEnabled
        {
            get => _isToolKinematicSelectionEnabled;
            set
            {
                if (_isToolKinematicSelectionEnabled == value)
                {
                    return;
                }
                _isToolKinematicSelectionEnabled = value;
                OnPropertyChanged();
            }
        }

        public ToolKinematicViewItem SelectedToolKinematic
        {
            get => _selectedToolKinematic;
            set
            {
                if (_selectedToolKinematic == value)
                {
                    return;
                }
                _selectedToolKinematic = value;
                // Assigning a selection reloads the configurator, which re-derives the selection
                // from the editor's stored tool kinematics; when that finds a different match it
                // assigns again, so the final value can differ from the one assigned.
                ReloadToolKinematicsConfigurator();
                // Runs after the reload so that selection enablement ends up following
                // configurability rather than the true value set inside the reload.
                UpdateIsToolKinematicsConfigurable();
                OnPropertyChanged();
            }
        }

        public AdvancedTabItemViewModel(RobotEditor editor)
            : base(editor)
        {
            // CanExecute always returns true, so the command is never disabled.
            SelectToolKinematicCommand = new ActionCommand(OnSelectToolKinematicCommand, () => { return true; });
            RefillToolKinematicViewItems();
            _controlCreation = KinematicsHelper.CONTROL_CREATION;
        }

        private void OnSelectToolKinematicCommand()
        {
            // The helper creates the kinematics selector; the reload afterwards re-derives the
            // selection and the tool mapping from whatever it stored.
            KinematicsHelper.TryCreateKinematicsSelector(this.Editor, true);
            ReloadToolKinematicsConfigurator();
        }

        private void ReloadAxisMappingMainKinematic()
        {
            if (_isTriggeredByToolChange)
            {
                return;
            }
            AxisMappingMainKinematic = TryCreateAxisMapping(/*isToolKinematic:*/false);
        }

        private void OnToolKinematicsChanged()
        {
            _isTriggeredByToolChange = true;
            // The sender is this view model and the event args are null, so handlers get no data
            // from the arguments.
            ToolKinematicChanged?.Invoke(this, null);
            _isTriggeredByToolChange = false;
        }

        private void ReloadToolKinematicsConfigurator()
        {
            // Refilling first restores any names trimmed earlier, so the matching below sees the
            // full list the current hand axis count allows.
            RefillToolKinematicViewItems();
            var toolKinematic = this.Editor?.GetToolKinematics(bToModify: false);

            // No tool kinematics
            if (toolKinematic == null)
            {
                // Clearing after the refill leaves the list empty for as long as no tool
                // kinematics are stored.
                ToolKinematicViewItems?.Clear();
                SelectedToolKinematic = null;
                IsToolKinematicSelectionEnabled = true;
            }
            // A tool kinematic is selected but cannot be matched; fall back to the first item
            else if ((toolKinematic.FBName == null || _controlCreation == null))
            {
                if (SelectedToolKinematic == null)
                {
                    // Falls back to the first list entry only when nothing is selected yet; an
                    // existing selection is kept.
                    SelectedToolKinematic = ToolKinematicViewItems[0];
                    IsToolKinematicSelectionEnabled = true;
                }
            }
            else
            {
                // Picks the first item, in list order, whose name occurs anywhere in the stored
                // function block name; if none matches, the previous selection stays. A stored
                // name containing two item names selects whichever of them comes first in the
                // list.
                foreach (var viewItem in ToolKinematicViewItems)
                {
                    if (toolKinematic.FBName.Contains(viewItem.Name))
                    {
                        SelectedToolKinematic = viewItem;
                        break;
                    }
                }
            }
            // The tool mapping is rebuilt on every path, including when no tool kinematics exist,
            // and that rebuild raises ToolKinematicChanged.
            ReloadAxisMappingToolKinematic();
        }

        private void ReloadAxisMappingToolKinematic()
        {
            AxisMappingToolKinematic = TryCreateAxisMapping(/*isToolKinematic:*/true);
            OnToolKinematicsChanged();
        }

        private void UpdateIsToolKinematicsConfigurable()
        {
            // Tool kinematics count as configurable only when main kinematics exist and the helper
            // classes them as a position kinematic.
            var axisGroupObject = this.Editor?.GetAxisGroupObject(bToModify: false);
            if (axisGroupObject?.MainKinematics != null)
            {
                IsToolKinematicConfigurable = KinematicsHelper.IsPositionKinematic(this.Editor, axisGroupObject.MainKinematics);
            }
            else
            {
                // Without main kinematics no tool kinematics may be chosen.
                IsToolKinematicConfigurable = false;
            }

            IsToolKinematicSelectionEnabled = IsToolKinematicConfigurable;
        }

        /// <summary>
        /// Returns the created control or null. Both exception branches fall through to the error
        /// check below, but only the general branch reports a warning, with the inner exception
        /// appended to the message text.
        /// </summary>
        private I3SControl TryCreateAxisMapping(bool isToolKinematic)
        {
            try
            {
                // A null control factory yields null without an exception, and no error is
                // recorded for it.
                return _controlCreation?.CreateAxisMapping(this.Editor, isToolKinematic);
            }
            catch (NullReferenceException)
            {
            }
            catch (Exception e)
            {
                APEnvironment.Engine?.MessageService?.Warning(Resources.Resources.Error_CouldNotCreate_Message + " I3SControl " + e.InnerException);
            }

            // An error is recorded only when tool kinematics exist and the main kinematics is
            // recognised by IsZalleviaKinematic; otherwise a null mapping is silent.
            if (this.Editor?.GetToolKinematics(bToModify: false) != null)
            {
                if (KinematicsHelper.IsZalleviaKinematic(this.Editor?.GetMainKinematics(bToModify: false)))
                {
                    AddErrorMessage(isToolKinematic);
                }
            }

            return null;
        }

        /// <summary>
        /// Keyed by the property name, so repeated failures keep one message per mapping, and the
        /// matching property setter removes it once a control is created.
        /// </summary>
        private void AddErrorMessage(bool isToolKinematic)
        {
            if (isToolKinematic)
            {
                if (!ErrorMessages.ContainsKey(nameof(AxisMappingToolKinematic)))
                {
                    ErrorMessages.Add(nameof(AxisMappingToolKinematic),
                        Resources.Resources.Error_ToolKinematicNotConfigured);
                }
            }
            else
            {
                if (!ErrorMessages.ContainsKey(nameof(AxisMappingMainKinematic)))
                {
                    ErrorMessages.Add(nameof(AxisMappingMainKinematic),
                        Resources.Resources.Error_MainKinematicNotConfigured);
                }
            }
        }

        public IEnumerable<string> RepositionModes
        {
            get
            {
                // Offers each RepositionModeType value in user-readable form as a choice for the
                // view.
                return Enum.GetValues(typeof(Common.RepositionModeType)).Cast<Common.RepositionModeType>().ToUserReadableString();
            }
        }

        public string RepositionMode
        {
            get => _repositionMode;

            set
            {
                if (_repositionMode == value)
                {
                    return;
                }
                _repositionMode = value;
                // The readable form chosen in the view is turned back into the enum name that the
                // robot limits store and are compared against.
                string newRepositionMode = _repositionMode.ToMovementType().ToString();
                // A mode of None is never written to the robot; the view value is only updated and
                // announced.
                bool repositionDefined = newRepositionMode != Common.RepositionModeType.None.ToString();
                IRobotObject currentRobObj = this.Editor?.GetRobotObjectToRead();
                if (repositionDefined && currentRobObj != null)
                {
                    if (currentRobObj.Limits?.RepositionMode != newRepositionMode)
                    {
                        IRobotObject modifyRobObj = this.Editor?.GetRobotObjectToModifyByEditor();
                        // Without an object to modify, the field is reset to the view form of the
                        // stored mode: empty for None, the readable PTP for PTP and the readable
                        // Linear for any other value.
                        if (modifyRobObj == null)
                        {
                            // set back to view
                            _repositionMode = currentRobObj.Limits?.RepositionMode == Common.RepositionModeType.None.ToString() ? "" :
                                currentRobObj.Limits?.RepositionMode == Common.RepositionModeType.PTP.ToString() ? Common.RepositionModeType.PTP.ToUserReadableString() : Common.RepositionModeType.Linear.ToUserReadableString();
                        }
                        else
                        {
                            modifyRobObj.Limits.RepositionMode = newRepositionMode;
                        }
                    }
                }
                // Raised on every change, including a reset, so the view shows the reverted value.
                OnPropertyChanged(nameof(RepositionMode));
            }
        }

        public IEnumerable<string> OrientationModeTypes
        {
            get
            {
                return Enum.GetValues(typeof(Common.OrientationModeType)).Cast<Common.OrientationModeType>().ToUserReadableOrientationModeString();
            }
        }

        public string OrientationMode
        {
            get
            {
                IRobotObject robotObject = this.Editor?.GetRobotObjectToRead();
                // Reads the stored mode on each access, using Axis when there is no robot object,
                // and caches the raw name in the field that the setter compares against.
                _orientationMode = robotObject != null ? robotObject.Limits.OrientationMode : Common.OrientationModeType.Axis.ToString();
                return _orientationMode.ToUserReadableOrientationModeString();
            }
            set
            {
                if (_orientationMode == value)
                {
                    return;
                }
                _orientationMode = value;
                string newOrimode = _orientationMode.ToOrientationModeType().ToString();
                IRobotObject robotObject = this.Editor?.GetRobotObjectToRead();
                if (robotObject?.Limits.OrientationMode != newOrimode)
                {
                    var modifyRobotObj = this.Editor?.GetRobotObjectToModifyByEditor();
                    // Without an object to modify, the field is reset to Axis when that is stored
                    // and to GreatCircle for any other stored value.
                    if (modifyRobotObj == null)
                    {
                        // set back to view
                        _orientationMode = robotObject?.Limits.OrientationMode == Common.OrientationModeType.Axis.ToString() ? Common.OrientationModeType.Axis.ToString() :
                            Common.OrientationModeType.GreatCircle.ToString();
                    }
                    else
                    {
                        modifyRobotObj.Limits.OrientationMode = newOrimode;
                    }
                }

                // Raised on every change so the view re-reads the getter, which reports the stored
                // mode rather than the value just assigned.
                OnPropertyChanged(nameof(OrientationMode));
            }
        }

        public void Reload()
        {
            if (_reloading)
            {
                return;
            }
            _reloading = true;
            // The main mapping is rebuilt only when the main kinematics implement
            // IKinematicsConfig; otherwise the current control and any recorded error are kept.
            if (this.Editor?.GetMainKinematics(bToModify: false) is IKinematicsConfig)
            {
                ReloadAxisMappingMainKinematic();
            }
            ReloadToolKinematicsConfigurator();
            // This can write a default reposition mode into the robot through the RepositionMode
            // setter.
            SetDefaultRepositionModeStringAndVisibility();
            // Runs last so that selection enablement reflects configurability rather than the
            // values set while re-deriving the selection.
            UpdateIsToolKinematicsConfigurable();

            // Makes the view re-read IsModificationEnabled after each reload.
            OnPropertyChanged(nameof(IsModificationEnabled));

            _reloading = false;
        }

        private void RefillToolKinematicViewItems()
        {
            // Adds one item for each map entry whose name is missing, so names removed earlier
            // come back before the hand axis limit is applied again.
            foreach (var mapping in Common.ROBOT_OBJECT_MAP_MAX_HAND_AXIS_COUNT_TO_TOOL_KINEMATICS_NAME)
            {
                if (ToolKinematicViewItems.All(item => item.Name != mapping.Value))
                {
                    ToolKinematicViewItems.Add(new ToolKinematicViewItem(mapping.Key, mapping.Value, ""));
                }
            }

            // Remove those tool kinematic that contradict the hand axis count
            var items = new List<ToolKinematicViewItem>(ToolKinematicViewItems);
            // The removal query enumerates this copy, so items can be taken out of the observable
            // collection while it runs.
            var maxHandAxis = KinematicTabItemViewModel.EvaluatePossibleHandAxisCount(this.Editor?.GetMainKinematics(bToModify: false), items);
            // With a limit of 2, for example, every item whose Count is 3 or more is removed.
            var itemsToRemove = items.Where(item => item.Count > maxHandAxis);

            foreach (var item in itemsToRemove)
            {
                ToolKinematicViewItems?.Remove(item);
            }
            OnPropertyChanged(nameof(ToolKinematicViewItems));
            // A list left empty after trimming also updates whether tool kinematics are
            // configurable.
            if (ToolKinematicViewItems.Count == 0)
            {
                UpdateIsToolKinematicsConfigurable();
            }
        }

        private void SetDefaultRepositionModeStringAndVisibility()
        {
            IRobotObject robot = this.Editor?.GetRobotObjectToRead();

            string mode = "";
            // For main kinematics the helper recognises, a stored mode other than None is kept;
            // otherwise the default is Linear when Common marks the function block name as linear,
            // PTP when the name starts with the identifier constant in Common, and empty when
            // neither holds.
            if (robot != null && KinematicsHelper.IsZalleviaKinematic(robot.MainKinematics))
            {
                string mainKinematicFbName = robot.MainKinematics.FBName;
                if (!string.IsNullOrEmpty(robot.Limits?.RepositionMode.ToUserReadableString()) &&
                    robot.Limits?.RepositionMode.ToUserReadableString() != Common.RepositionModeType.None.ToUserReadableString())
                {
                    mode = robot.Limits.RepositionMode;
                }
                else if (Common.IsDefaultRepositioningModeLinear(mainKinematicFbName))
                {
                    mode = Common.RepositionModeType.Linear.ToString();
                }
                else if (mainKinematicFbName.StartsWith(Common.ZALLEVIA_IDENTIFIER))
                {
                    mode = Common.RepositionModeType.PTP.ToString();
                }
                IsRepositionModeVisible = true;
            }
            else if (robot != null)
            {
                if (!string.IsNullOrEmpty(robot.Limits?.RepositionMode.ToUserReadableString()) &&
                    robot.Limits?.RepositionMode.ToUserReadableString() != Common.RepositionModeType.None.ToUserReadableString())
                {
                    mode = robot.Limits.RepositionMode;
                }
                else
                {
                    mode = Common.RepositionModeType.Linear.ToString();
                }
                // Visibility is only ever set to true here; without a robot object the mode stays
                // empty and visibility is unchanged.
                IsRepositionModeVisible = true;
            }
            // Assigning through the setter writes a default chosen above to the robot when it
            // differs from the stored mode and an object to modify is available.
            RepositionMode = mode.ToUserReadableString();
        }
    }
}
