/*
 * Bindable row for one axis in the reduced axis speed list. It is filled from an
 * IReducedAxisSpeedSettings, and each change to Value is pushed back into the robot object that
 * the editor allows it to modify, with the axis matched by name regardless of case.
 */
using Zallevia.Robotics.Robot.RobotObject;
using System.Linq;

namespace Zallevia.Robotics.Robot.ConfigurationTabs.LimitsTab
{
    public class ReducedAxisSpeedViewItem : ObservableBase
    {
        public string AxisName
        {
            get => _axisName;
            private set
            {
                _axisName = value;
                OnPropertyChanged(nameof(AxisName));
            }
        }

        public bool IsEulerWrist { get; set; }

        public double Value
        {
            get => _value;

            // Looks up the axis in the readable robot object and acts only when exactly one
            // setting matches and its value differs; otherwise the new value stays local to this
            // item. If the editor returns no modifiable object, the value is reverted (for
            // example, stored 50 and typed 30 gives 50 again), and the change notification at the
            // end makes the view show 50.
            set
            {
                _value = value;

                var robotObject = _editor.GetRobotObjectToRead();
                var reducedAxisSpeedSettings = robotObject?.Limits?.ReducedAxisSpeed?.Where(item => item.AxisName.Equals(AxisName, System.StringComparison.InvariantCultureIgnoreCase)).ToList();
                var reducedAxisSpeedSetting = reducedAxisSpeedSettings?.Count == 1 ? reducedAxisSpeedSettings[0] : null;
                if (reducedAxisSpeedSetting != null && reducedAxisSpeedSetting.Value != _value)
                {
                    var robotObjectToModify = _editor.GetRobotObjectToModifyByEditor();
                    if (robotObjectToModify == null)
                    {
                        _value = reducedAxisSpeedSetting.Value;
                    }
                    else if (robotObjectToModify.Limits.ReducedAxisSpeed.Count > 0)
                    {
                        robotObjectToModify.Limits.ReducedAxisSpeed.First(item => item.AxisName.Equals(AxisName, System.StringComparison.InvariantCultureIgnoreCase)).Value = _value;
                    }
                }
                OnPropertyChanged(nameof(Value));
            }
        }

        private double _value;
        private string _axisName = string.Empty;
        private readonly RobotEditor _editor;

        public ReducedAxisSpeedViewItem(RobotEditor editor, IReducedAxisSpeedSettings reducedAxisSpeedSettings)
        {
            _editor = editor;
            if (reducedAxisSpeedSettings == null)
                return;

            // AxisName must be set before Value because the Value setter finds the stored setting
            // by AxisName. Assigning Value here runs that lookup and writes only if the stored
            // value differs.
            AxisName = reducedAxisSpeedSettings.AxisName;
            Value = reducedAxisSpeedSettings.Value;
            IsEulerWrist = reducedAxisSpeedSettings.IsEulerWrist;
        }
    }
}
