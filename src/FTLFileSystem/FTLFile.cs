/*
 * Represents a file by its slash-separated path, with its type derived once from that path.
 * Assigning Content recomputes Size from the stream length, and both raise PropertyChanged so that
 * owners such as FTLProgram can react.
 */
using System;
using System.IO;

namespace Zallevia.Robotics.FTLFileSystem
{
    public class FTLFile : FTLFileBase
    {
        public FTLFile(string path) : base(path)
        {
            IsDirectory = false;
            Type = GetFTLFileType(Path);
        }

        public FTLFileType Type { get; }

        private Stream _content;
        public Stream Content
        {
            get => _content;
            set
            {
                if (_content != null && _content.Equals(value))
                    return;

                _content = value;
                // Size is set before the Content notification, so Content listeners already see
                // the new size. Example: a 512-byte stream gives 512, and a null or empty stream
                // gives 0.
                Size = Content?.Length > 0 ? Convert.ToUInt64(Content.Length) : 0;
                OnPropertyChanged(nameof(Content));
            }
        }

        private ulong _size;
        public ulong Size
        {
            get => _size;
            private set
            {
                if (_size == value)
                    return;

                _size = value;
                OnPropertyChanged(nameof(Size));
            }
        }

        private FTLFileType GetFTLFileType(string path)
        {
            if (string.IsNullOrEmpty(path))
                return FTLFileType.Unknown;

            // Both file-name constants hold the same text: inside a project folder it is project
            // variables, elsewhere robot variables.
            if (path.EndsWith(PROJECT_DIRECTORY_EXTENSION + PathSeparator + PROJECT_VARIABLES_FILENAME))
                return FTLFileType.ProjectVariables;

            // This check must come after the project check and before the ".tid" check. Otherwise
            // every global variables file would be typed ProgramVariables, because the name also
            // ends in ".tid".
            if (path.EndsWith(ROBOT_VARIABLES_FILENAME))
                return FTLFileType.RobotVariables;

            // Example: "main.tid" is ProgramVariables, "main.tip" is ProgramCode, and a path
            // matching none of the checks is Unknown.
            if (path.EndsWith(PROGRAM_VARIABLES_FILEEXTENSION))
                return FTLFileType.ProgramVariables;

            if (path.EndsWith(PROGRAM_CODE_FILEEXTENSION))
                return FTLFileType.ProgramCode;

            return FTLFileType.Unknown;
        }
    }
}
