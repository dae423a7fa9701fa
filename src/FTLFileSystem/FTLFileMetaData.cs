/*
 * Holds file timestamps and a size as observable properties, each raising PropertyChanged only
 * when its value changes. FTLFile's Content setter updates FTLFile.Size, not the Size kept here.
 */
using System;

namespace Zallevia.Robotics.FTLFileSystem
{
    /// <summary>
    /// Contains the meta data of a file.
    /// </summary>
    public class FTLFileMetaData
        : ObservableBase
    {
        private DateTime _lastAccess;
        public DateTime LastAccess
        {
            get => _lastAccess;
            set
            {
                // DateTime equality compares ticks only, so assigning the same instant with a
                // different Kind raises no notification.
                if (_lastAccess == value)
                    return;

                _lastAccess = value;
                OnPropertyChanged(nameof(LastAccess));
            }
        }

        private DateTime _creation;
        public DateTime Creation
        {
            get => _creation;
            set
            {
                if (_creation == value)
                    return;

                _creation = value;
                OnPropertyChanged(nameof(Creation));
            }
        }

        private DateTime _lastModification;
        public DateTime LastModification
        {
            get => _lastModification;
            set
            {
                if (_lastModification == value)
                    return;

                _lastModification = value;
                OnPropertyChanged(nameof(LastModification));
            }
        }

        private ulong _size;
        public ulong Size
        {
            get => _size;
            set
            {
                if (_size == value)
                    return;

                _size = value;
                OnPropertyChanged(nameof(Size));
            }
        }

        public FTLFileMetaData() { }
    }
}
