using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Zallevia.Robotics
{
    /// <summary>
    /// Base of the view models and file system items that notify property changes.
    /// </summary>
    public abstract class ObservableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
