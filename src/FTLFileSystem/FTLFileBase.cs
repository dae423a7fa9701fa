/*
 * Provides the observable base for files and project folders: the naming constants, a path that
 * cannot be changed, metadata, a parent link and a content-ready flag. Each setter raises
 * PropertyChanged only when the value differs. CreatePath joins parts with "/", for example "ftl",
 * "a.tt" and "_globalvars.tid" into "ftl/a.tt/_globalvars.tid", which FTLFile classifies as
 * ProjectVariables.
 */
using System;
using System.IO;

namespace Zallevia.Robotics.FTLFileSystem
{
    public abstract class FTLFileBase : ObservableBase
    {
        public const string PROGRAM_VARIABLES_FILEEXTENSION = ".tid";
        public const string PROGRAM_CODE_FILEEXTENSION = ".tip";

        public const string PROJECT_VARIABLES_FILENAME = "_globalvars.tid";
        public const string ROBOT_VARIABLES_FILENAME = "_globalvars.tid";

        public const string PROJECT_DIRECTORY_EXTENSION = ".tt";
        public const string FTL_FOLDERNAME = "ftl";

        // Mapping to Linux file system
        public static readonly string PathSeparator = "/";
        public static readonly string PLC_LOGIC_PLACEHOLDER = "$PlcLogic$";

        public FTLFileBase(string path)
        {
            // Every instance gets a new Id, so two objects built for the same path still have
            // different Ids.
            Id = Guid.NewGuid();
            Path = path;
            MetaData = new FTLFileMetaData();
        }

        public Guid Id { get; set; }

        public Guid CodesysProjectObjectId { get; set; }

        /// <summary>
        /// Path is fixed at construction, so a type derived from it, such as FTLFile.Type, cannot
        /// go stale.
        /// </summary>
        public string Path { get; }

        private bool _isDirectory;
        public bool IsDirectory
        {
            get => _isDirectory;
            protected set
            {
                if (_isDirectory == value)
                    return;

                _isDirectory = value;
                OnPropertyChanged(nameof(IsDirectory));
            }
        }

        private FTLFileMetaData _metaData;
        public FTLFileMetaData MetaData
        {
            get => _metaData;
            set
            {
                // The guard only runs when a value is already set. Assigning null while the field
                // is null therefore still raises a notification.
                if (_metaData != null && _metaData.Equals(value))
                    return;

                _metaData = value;
                OnPropertyChanged(nameof(MetaData));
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

        /// <summary>
        /// Get information if the content data, e.g. stream, was initialized so that other
        /// UI components know if they should register to the property and can wait until the data is available
        /// </summary>
        protected bool _isContentDataInitialized;

        /// <summary>
        /// The setter is public so that loading code can mark a file ready. FTLProgram and
        /// FTLProject listen for this property name to recompute their own flag. Derived types can
        /// write the protected field directly, which raises no notification.
        /// </summary>
        public bool IsContentDataInitialized
        {
            get => _isContentDataInitialized;
            set
            {
                if (_isContentDataInitialized.Equals(value))
                    return;

                _isContentDataInitialized = value;
                OnPropertyChanged(nameof(IsContentDataInitialized));
            }
        }

        #region Helper
        /// <summary>
        /// No separator is added at the ends and empty parts are kept, so ("a", "", "b") gives
        /// "a//b".
        /// </summary>
        public static string CreatePath(params string[] parts)
        {
            return string.Join(PathSeparator, parts);
        }
        #endregion
    }
}
