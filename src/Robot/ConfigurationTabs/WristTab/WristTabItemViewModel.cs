/*
 * View model for the wrist tab that owns an optional tool kinematics configurator. On construction
 * and on each reload, it checks whether the axis group has a position-type main kinematic together
 * with tool kinematics, and only in that case creates a configurator through the shared control
 * creation helper. Each configuration change is saved right away with commit and then announced
 * through ToolKinematicValueChanged.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using _3S.CoDeSys.AxisGroupEditor;
using _3S.CoDeSys.AxisGroupObject;
using Zallevia.Robotics.Robot.RobotObject;
using Zallevia.Robotics.Helper;

namespace Zallevia.Robotics.Robot.ConfigurationTabs.WristTab
{
    public class WristTabItemViewModel : TabItemViewModel, IDisposable
    {
        private readonly IControlCreation _controlCreation;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "User controls tend to be coupled to services")]
        public IKinematicsConfigurator ToolKinematicsConfigurator
        {
            get => _toolKinematicsConfigurator;
            set
            {
                // Assigning the same configurator again returns here, so it is not reloaded and no
                // events are raised.
                if (_toolKinematicsConfigurator == value)
                    return;

                if (_toolKinematicsConfigurator != null)
                {
                    _toolKinematicsConfigurator.ConfigChanged -= ToolConfiguratorConfigChanged;
                }
                _toolKinematicsConfigurator = value;
                if (_toolKinematicsConfigurator != null)
                {
                    // Removing the handler before adding it keeps it attached only once, even if
                    // this instance was already subscribed.
                    _toolKinematicsConfigurator.ConfigChanged -= ToolConfiguratorConfigChanged;
                    _toolKinematicsConfigurator.ConfigChanged += ToolConfiguratorConfigChanged;
                    _toolKinematicsConfigurator.Reload();
                }
                ErrorMessages.Remove(nameof(ToolKinematicsConfigurator));
                OnToolKinematicValueChanged();
                OnPropertyChanged(nameof(ToolKinematicsConfigurator));
            }
        }

        private IKinematicsConfigurator _toolKinematicsConfigurator;

        public WristTabItemViewModel(RobotEditor editor) : base(editor)
        {
            _controlCreation = KinematicsHelper.CONTROL_CREATION;
            ReloadToolKinematicsConfigurator();
        }

        public void ReloadToolKinematicsConfigurator()
        {
            UpdateIsToolKinematicsConfigurable();
            // When the tool kinematics are not configurable, the existing configurator is kept as
            // it is rather than cleared.
            if (IsToolKinematicConfigurable)
            {
                ToolKinematicsConfigurator = TryCreateToolKinematicConfigurator();
            }
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Required if/else/try/catch logic")]
        private void UpdateIsToolKinematicsConfigurable()
        {
            IAxisGroupObject axisGroupObject = Editor?.GetAxisGroupObject(false);
            if (axisGroupObject?.MainKinematics != null)
            {
                bool isPositionKinematic = KinematicsHelper.IsPositionKinematic(Editor, axisGroupObject.MainKinematics);
                // True only when main kinematics exist, are a position kinematic and tool
                // kinematics are set. A missing axis group or missing main kinematics gives false.
                IsToolKinematicConfigurable = isPositionKinematic && axisGroupObject.ToolKinematics != null;
            }
            else
            {
                IsToolKinematicConfigurable = false;
            }
        }

        private IKinematicsConfigurator TryCreateToolKinematicConfigurator()
        {
            try
            {
                return _controlCreation?.CreateKinematicConfigurator(Editor, true);
            }
            catch (Exception ex)
            {
                // A creation failure is reported as a warning that prefers the inner exception,
                // and null is returned, which the setter treats as having no configurator.
                APEnvironment.Engine?.MessageService?.Warning(Resources.Resources.Error_CouldNotCreate_Message + " IKinematicsConfigurator " + (ex.InnerException ?? ex));
            }

            return null;
        }

        public event EventHandler ToolKinematicValueChanged;
        private void OnToolKinematicValueChanged()
        {
            ToolKinematicValueChanged?.Invoke(this, null);
        }

        private void ToolConfiguratorConfigChanged(object sender, EventArgs unused)
        {
            // Every change is committed immediately rather than waiting for the tab's Save call.
            ToolKinematicsConfigurator?.Save(true);
            OnToolKinematicValueChanged();
        }

        [SuppressMessage("Design", "CA1063:Implement IDisposable Correctly", Justification = "All managed code, no unmanaged resources are used")]
        public new void Dispose()
        {
            if (_toolKinematicsConfigurator != null)
            {
                _toolKinematicsConfigurator.ConfigChanged -= ToolConfiguratorConfigChanged;
            }
            base.Dispose();
        }
    }
}
