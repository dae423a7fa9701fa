/*
 * Drives the kinematics tab by holding the main kinematics configurator, a WinForms online control
 * and a task configuration, each produced by the shared control-creation service, and reports
 * changes through MainKinematicsChanged. Choosing a kinematic through the select command, or
 * calling Reload, rebuilds the configurator. Assigning a new configurator moves the ConfigChanged
 * subscription to it, reloads it, and rebuilds the online control and task config. When the
 * configurator reports a change, the bus task name is updated, the configuration is saved and
 * listeners are notified. Dispose detaches from the configurator.
 */
using System;
using System.Collections.Generic;
using _3S.CoDeSys.AxisGroupEditor;
using _3S.CoDeSys.AxisGroupObject;
using _3S.CoDeSys.Core;
using System.Windows.Forms;
using Zallevia.Robotics.Helper;
using Zallevia.Robotics.Resources;
using System.Windows;

namespace Zallevia.Robotics.Robot.ConfigurationTabs.KinematicTab
{
    public class KinematicTabItemViewModel : TabItemViewModel, IDisposable
    {
        #region Private

        private readonly IControlCreation _controlCreation;
        private bool _isDeviceOnlineControlVisible;
        private IKinematicsConfigurator _mainKinematicsConfigurator;
        private UserControl _onlineControl;
        private ITaskConfig _taskConfig;
        /// <summary>
        /// Set while Reload runs; a call arriving in the meantime returns at once.
        /// </summary>
        private bool _reloading;

        #endregion

        #region Properties

        public ActionCommand SelectKinematicCommand { get; }

        public bool IsOnlineControlVisible
        {
            get => _isDeviceOnlineControlVisible;
            set
            {
                // No notification is raised when the value is unchanged.
                if (_isDeviceOnlineControlVisible == value) return;
                _isDeviceOnlineControlVisible = value;
                OnPropertyChanged(nameof(IsOnlineControlVisible));
            }

        }

        public event EventHandler MainKinematicsChanged;

        public IKinematicsConfigurator MainKinematicsConfigurator
        {
            get => _mainKinematicsConfigurator;
            set
            {
                if (_mainKinematicsConfigurator == value) return;
                if (_mainKinematicsConfigurator != null)
                    _mainKinematicsConfigurator.ConfigChanged -= KinematicsConfiguratorConfigChanged;
                _mainKinematicsConfigurator = value;
                if (_mainKinematicsConfigurator != null)
                {
                    // Removing before adding keeps the handler attached only once, even if it was
                    // already subscribed.
                    _mainKinematicsConfigurator.ConfigChanged -= KinematicsConfiguratorConfigChanged;
                    _mainKinematicsConfigurator.ConfigChanged += KinematicsConfiguratorConfigChanged;
                    _mainKinematicsConfigurator.Reload();
                }
                // The online control is recreated only if its visibility has to change (see
                // ReloadControlVisibility); the task config is always recreated.
                ReloadOnlineControl();
                ReloadTaskConfig();
                ErrorMessages.Remove(nameof(MainKinematicsConfigurator));
                OnMainKinematicsChanged();
                OnPropertyChanged(nameof(MainKinematicsConfigurator));
            }
        }

        public UserControl OnlineControl
        {
            get => _onlineControl;
            set
            {
                _onlineControl = value;
                OnPropertyChanged(nameof(OnlineControl));
            }
        }

        public ITaskConfig TaskConfig
        {
            get => _taskConfig;
            set
            {
                _taskConfig = value;
                OnPropertyChanged(nameof(TaskConfig));
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// For xaml compatibility only
        /// </summary>
        public KinematicTabItemViewModel() { }

        public KinematicTabItemViewModel(RobotObject.RobotEditor editor) : base(editor)
        {
            SelectKinematicCommand = new ActionCommand(OnSelectKinematicCommand, () => true);
            // Captured once. When it is null, every TryCreate method returns null and
            // ReloadMainKinematicsConfigurator clears the configurator.
            _controlCreation = KinematicsHelper.CONTROL_CREATION;
        }

        #endregion

        #region Private Methods

        private void ReloadMainKinematicsConfigurator()
        {
            // Without a creation service or a main kinematics, the configurator is cleared instead
            // of created.
            if (_controlCreation == null || Editor?.GetMainKinematics(false) == null)
            {
                MainKinematicsConfigurator = null;
                return;
            }
            MainKinematicsConfigurator = TryCreateMainKinematicConfigurator();
        }

        private void ReloadOnlineControl()
        {
            ReloadControlVisibility();
        }

        protected override void ReloadControlVisibility()
        {
            // Visibility is kept equal to !IsModificationEnabled. Example: with modification
            // enabled and the control hidden, there is nothing to do. Once modification is
            // disabled, the control is recreated and then shown; enabling it again recreates the
            // control before hiding it.
            if (IsOnlineControlVisible == !IsModificationEnabled) return;
            OnlineControl = TryCreateOnlineControl();
            IsOnlineControlVisible = !IsModificationEnabled;
        }

        private void ReloadTaskConfig()
        {
            TaskConfig = TryCreateTaskConfig();
        }

        private IKinematicsConfigurator TryCreateMainKinematicConfigurator()
        {
            try
            {
                return _controlCreation?.CreateKinematicConfigurator(Editor, false);
            }
            catch (Exception ex)
            {
                // Falls back to the exception itself when there is no inner exception; the method
                // then returns null, leaving the configurator unset.
                APEnvironment.Engine?.MessageService?.Warning(Resources.Resources.Error_CouldNotCreate_Message + " IKinematicsConfigurator " + (ex.InnerException ?? ex));
            }
            return null;
        }

        private UserControl TryCreateOnlineControl()
        {
            try
            {
                return _controlCreation?.CreateOnlineControl(Editor);
            }
            catch (Exception ex)
            {
                // When there is no configurator, a failure is recorded as a missing main
                // kinematics under the configurator's error key rather than shown as a warning.
                // The key is checked first so the entry is added only once.
                if (_mainKinematicsConfigurator == null)
                {
                    if (!ErrorMessages.ContainsKey(nameof(MainKinematicsConfigurator)))
                        ErrorMessages.Add(nameof(MainKinematicsConfigurator),
                            Resources.Resources.Error_MainKinematicNotConfigured);
                    return null;
                }

                APEnvironment.Engine?.MessageService?.Warning(Resources.Resources.Error_CouldNotCreate_Message +
                                                              " UserControl " + ex.InnerException);
            }
            return null;
        }

        private ITaskConfig TryCreateTaskConfig()
        {
            try
            {
                return _controlCreation?.CreateTaskConfig(Editor);
            }
            catch (Exception ex)
            {
                APEnvironment.Engine?.MessageService?.Warning(Resources.Resources.Error_CouldNotCreate_Message + " ITaskConfig " + ex.InnerException);
            }
            return null;
        }


        private void KinematicsConfiguratorConfigChanged(object sender, EventArgs unused)
        {
            IAxisGroupObject axisGroupObject = Editor?.GetAxisGroupObject(false);
            // Nothing happens without an axis group object, not even the change notification.
            if (axisGroupObject == null) return;
            // The bus task name is derived from the axis group before the configurator is saved
            // and listeners are told.
            TaskConfig?.SetBusTaskName(KinematicsHelper.DetermineBusTaskName(axisGroupObject));
            MainKinematicsConfigurator?.Save(true);
            OnMainKinematicsChanged();
        }

        private void OnMainKinematicsChanged()
        {
            MainKinematicsChanged?.Invoke(this, null);
        }

        private void OnSelectKinematicCommand()
        {
            KinematicsHelper.TryCreateKinematicsSelector(Editor, false);
            // The explicit notification afterwards still fires when the reload leaves the same
            // configurator in place, because in that case the setter returns early without raising
            // the event.
            ReloadMainKinematicsConfigurator();
            OnMainKinematicsChanged();
        }


        #endregion

        #region Public

        /// <summary>
        /// Returns how many hand axes the tool kinematics may use. It is 0 without a main
        /// kinematics. For kinematics whose name does not start with "Zallevia", it is 0 when more
        /// than 3 axes are mapped, otherwise the count of the last tool item. Zallevia blocks ending
        /// in one of the listed suffixes give 1, other Zallevia blocks give 3.
        /// </summary>
        public static uint EvaluatePossibleHandAxisCount(IKinematicsConfig mainKinematic, List<ToolKinematicViewItem> toolKinematicsViewItems)
        {
            if (mainKinematic == null)
                return 0;

            // The prefix test uses the current culture and the suffix tests use the invariant
            // culture, all ignoring case.
            if (!mainKinematic.FBName.StartsWith(@"Zallevia", StringComparison.CurrentCultureIgnoreCase))
            {
                if (mainKinematic.AxisMapping.Count>3)
                    return 0;
                // Expects at least one tool item here. Example: a non-Zallevia block mapping 3
                // axes whose last tool item has Count 2 returns 2; with 4 mapped axes it returns 0
                // regardless.
                return toolKinematicsViewItems[toolKinematicsViewItems.Count - 1].Count;
            }

            return mainKinematic.FBName.EndsWith(Common.ZALLEVIA_FB_EXCH, StringComparison.InvariantCultureIgnoreCase) ||
                   mainKinematic.FBName.EndsWith(Common.ZALLEVIA_FB_EXCM, StringComparison.InvariantCultureIgnoreCase) ||
                   mainKinematic.FBName.EndsWith(Common.ZALLEVIA_FB_EXCT, StringComparison.InvariantCultureIgnoreCase) ||
                   mainKinematic.FBName.EndsWith(Common.ZALLEVIA_FB_YXCF, StringComparison.InvariantCultureIgnoreCase) ||
                   mainKinematic.FBName.EndsWith(Common.ZALLEVIA_FB_YXCL, StringComparison.InvariantCultureIgnoreCase)
                ? 1
                : 3u;
        }

        public void Reload()
        {
            if (_reloading)
                return;
            _reloading = true;
            ReloadOnlineControl();
            ReloadTaskConfig();
            // Without a main kinematics, the current configurator is kept, since the clearing
            // branch in ReloadMainKinematicsConfigurator is never reached from here.
            if (Editor?.GetMainKinematics(false) != null)
            {
                ReloadMainKinematicsConfigurator();
            }
            _reloading = false;
        }

        public void Dispose()
        {
            // Only the event subscription is released; the field keeps its reference.
            if (_mainKinematicsConfigurator != null)
                _mainKinematicsConfigurator.ConfigChanged -= KinematicsConfiguratorConfigChanged;
        }
        #endregion
    }
}
