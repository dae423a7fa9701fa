/*
 * Pairs a program's code file and variables file under a name and keeps IsContentDataInitialized
 * true while either file has ready content. Each file setter moves the PropertyChanged
 * subscription from the old file to the new one, then raises notifications and recomputes the
 * flag. Any property change on a file fires the matching CodeFileChanged or VariablesFileChanged
 * event. FTLProject watches this flag across its programs, and Dispose detaches from both files.
 */
using System;
using System.ComponentModel;

namespace Zallevia.Robotics.FTLFileSystem
{
    /// <summary>
    /// Program with the associated variables and code
    /// </summary>
    public class FTLProgram : ObservableBase, IDisposable
    {
        public event Action CodeFileChanged;
        public event Action VariablesFileChanged;

        private string _name;
        public FTLProgram()
        {
            Id = Guid.NewGuid();
        }

        public Guid Id { get; set; }

        public Guid CodesysProjectObjectId { get; set; }

        public string Name
        {
            get => _name;
            set
            {
                // The comparison is ordinal, so a rename from "Main" to "main" raises a
                // notification, even though the program comparers treat the two names as equal.
                if (_name == value)
                    return;

                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        private FTLFileBase _parentDirectory;
        public FTLFileBase ParentDirectory
        {
            get => _parentDirectory;
            set
            {
                if (_parentDirectory != null && _parentDirectory.Equals(value))
                    return;

                _parentDirectory = value;
                OnPropertyChanged(nameof(ParentDirectory));
            }
        }

        private FTLFile _codeFile;
        public FTLFile CodeFile
        {
            get => _codeFile;
            set
            {
                // Assigning the current instance returns early. When no file is set, assigning
                // null still raises both notifications.
                if (_codeFile != null && _codeFile.Equals(value))
                    return;

                // The old file is detached first, so it can no longer fire CodeFileChanged on this
                // program after being replaced.
                if (_codeFile != null)
                {
                    _codeFile.PropertyChanged -= CodeFileOnPropertyChanged;
                }

                _codeFile = value;

                if (_codeFile != null)
                {
                    _codeFile.PropertyChanged += CodeFileOnPropertyChanged;
                }

                OnPropertyChanged(nameof(CodeFile));
                CodeFileChanged?.Invoke();
                // Recomputed last, so listeners of CodeFileChanged can still see the previous flag
                // value.
                IsContentDataInitialized = GetIsContentDataInitialized();
            }
        }

        private FTLFile _variablesFile;
        public FTLFile VariablesFile
        {
            get => _variablesFile;
            set
            {
                if (_variablesFile != null && _variablesFile.Equals(value))
                    return;

                if (_variablesFile != null)
                {
                    _variablesFile.PropertyChanged -= VariablesFileOnPropertyChanged;
                }

                _variablesFile = value;

                if (_variablesFile != null)
                {
                    _variablesFile.PropertyChanged += VariablesFileOnPropertyChanged;
                }

                OnPropertyChanged(nameof(VariablesFile));
                VariablesFileChanged?.Invoke();
                IsContentDataInitialized = GetIsContentDataInitialized();
            }
        }

        private bool _isContentDataInitialized;
        public bool IsContentDataInitialized
        {
            get => _isContentDataInitialized;
            private set
            {
                if (_isContentDataInitialized.Equals(value))
                    return;

                _isContentDataInitialized = value;
                OnPropertyChanged(nameof(IsContentDataInitialized));
            }
        }

        private bool GetIsContentDataInitialized()
        {
            // Example: an initialized code file with no variables file gives true, while two files
            // that are both uninitialized give false.
            return ((VariablesFile != null && VariablesFile.IsContentDataInitialized) ||
                    (CodeFile != null && CodeFile.IsContentDataInitialized));
        }

        private void CodeFileOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsContentDataInitialized = GetIsContentDataInitialized();
            // This fires for every property of the file. One Content assignment that changes the
            // size raises it twice: once for Size and once for Content.
            CodeFileChanged?.Invoke();
        }

        private void VariablesFileOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsContentDataInitialized = GetIsContentDataInitialized();
            VariablesFileChanged?.Invoke();
        }

        /// <summary>
        /// Only the event handlers are detached. Both files stay assigned and are not disposed, and
        /// subscribers to this program's own events are left as they are.
        /// </summary>
        public void Dispose()
        {
            if (_codeFile != null)
            {
                _codeFile.PropertyChanged -= CodeFileOnPropertyChanged;
            }
            if (_variablesFile != null)
            {
                _variablesFile.PropertyChanged -= VariablesFileOnPropertyChanged;
            }
        }
    }
}
