namespace Zallevia.Robotics.FTLFileSystem
{
    /// <summary>
    /// A project directory on either side of the sync: its variables file and its programs.
    /// </summary>
    public partial class FTLProject
    {
        public FTLProject(string path, string associatedRobotName) : base(path)
        {
            IsDirectory = true;
            AssociatedRobotName = associatedRobotName;
            _ftlPrograms = new AdvancedObservableCollection<FTLProgram>();
            _ftlPrograms.CollectionChanged += FtlProgramsOnCollectionChanged;
        }

        /// <summary>
        /// Only detaches the handlers on the variables file and the programs; those are left to
        /// their owner.
        /// </summary>
        public void Dispose()
        {
            _ftlPrograms.CollectionChanged -= FtlProgramsOnCollectionChanged;
            foreach (var program in _ftlPrograms)
            {
                program.PropertyChanged -= ProgramOnPropertyChanged;
            }

            if (_ftlProjectVariables != null)
            {
                _ftlProjectVariables.PropertyChanged -= FtlProjectVariablesOnPropertyChanged;
            }
        }
    }
}
