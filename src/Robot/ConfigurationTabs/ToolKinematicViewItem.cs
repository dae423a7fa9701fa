/*
 * Holds a fixed count, name and description for one tool-kinematics entry, plus an IsAvailable
 * flag that starts true and raises a property-change notification on every set, even when the
 * value is unchanged.
 */
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.LanguageModel;

namespace Zallevia.Robotics.Robot.ConfigurationTabs
{
    public class ToolKinematicViewItem : ObservableBase
    {
        private bool _isAvailable = true;

        public ToolKinematicViewItem(uint count, string name, string description)
        {
            Count = count;
            Name = name;
            Description = description;
        }

        public uint Count { get; }

        public string Name { get; }

        public string Description { get; }

        public bool IsAvailable
        {
            get { return _isAvailable; }
            set
            {
                _isAvailable = value;
                OnPropertyChanged(nameof(IsAvailable));
            }
        }
    }

}
