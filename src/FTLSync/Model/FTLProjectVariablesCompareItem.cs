/*
 * Compares the project variables file of both sides and keeps the comparison state current by
 * listening to each file's property changes. The constructor subscribes each non-null side and
 * computes the first state; Dispose detaches the same handlers.
 */
using System.ComponentModel;
using System.IO;
using Zallevia.Robotics.FTLFileSystem;
using Zallevia.Robotics.FTLFileSystem.Comparer;
using Zallevia.Robotics.FTLProject;

namespace Zallevia.Robotics.FTLSync.Model
{
    /// <summary>
    /// The project variables file (_globalvars.tid in the project folder) of both sides.
    /// </summary>
    public class FTLProjectVariablesCompareItem : FTLCompareItemBase
    {
        private static readonly FTLFileFullEqualityComparer FileFullComparer = new FTLFileFullEqualityComparer();

        public FTLProjectVariablesCompareItem(FTLFile localVariablesFile, FTLFile remoteVariablesFile, CompareMode compareMode)
        {
            LocalVariablesFile = localVariablesFile;
            RemoteVariablesFile = remoteVariablesFile;
            // Setting the field directly keeps the CompareMode setter from running a comparison
            // before the files are subscribed.
            _compareMode = compareMode;
            LocalName = GetName(localVariablesFile);
            RemoteName = GetName(remoteVariablesFile);
            if (localVariablesFile != null)
            {
                localVariablesFile.PropertyChanged += VariablesFileOnPropertyChanged;
            }
            if (remoteVariablesFile != null)
            {
                remoteVariablesFile.PropertyChanged += VariablesFileOnPropertyChanged;
            }
            UpdateComparisonState();
        }

        public FTLFile LocalVariablesFile { get; }
        public FTLFile RemoteVariablesFile { get; }

        /// <summary>
        /// "<project>.Variables", the project's name taken from its folder "<project>.tt".
        /// </summary>
        private static string GetName(FTLFile variablesFile)
        {
            if (variablesFile == null)
                return null;

            // Example: a file at X/Main.tt/_globalvars.tid has the parent folder Main.tt and the
            // project name Main, so the row reads Main followed by the DefaultName; with an empty
            // path only the DefaultName remains.
            string projectName = string.IsNullOrEmpty(variablesFile.Path) ? null : Path.GetFileNameWithoutExtension(Path.GetDirectoryName(variablesFile.Path));
            return string.IsNullOrEmpty(projectName) ? FTLProjectVariablesObject.DefaultName : projectName + "." + FTLProjectVariablesObject.DefaultName;
        }

        private void VariablesFileOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to the content, or to whether it has been loaded, can move the state;
            // other property changes are ignored.
            if (e.PropertyName == nameof(FTLFile.Content) || e.PropertyName == nameof(FTLFile.IsContentDataInitialized))
            {
                UpdateComparisonState();
            }
        }

        protected override void UpdateComparisonState()
        {
            // The full file comparison runs once either side has loaded content, and only in Full
            // or SelectedObject mode with both files present.
            ComparisonState = GetComparisonState(LocalVariablesFile, RemoteVariablesFile, _compareMode,
                (LocalVariablesFile?.IsContentDataInitialized ?? false) || (RemoteVariablesFile?.IsContentDataInitialized ?? false),
                () => FileFullComparer.Equals(LocalVariablesFile, RemoteVariablesFile));
        }

        public override void Dispose()
        {
            if (LocalVariablesFile != null)
            {
                LocalVariablesFile.PropertyChanged -= VariablesFileOnPropertyChanged;
            }
            if (RemoteVariablesFile != null)
            {
                RemoteVariablesFile.PropertyChanged -= VariablesFileOnPropertyChanged;
            }
            base.Dispose();
        }
    }
}
