/*
 * Works out and keeps current whether a local and a remote robot-variables file match, and builds
 * a display name for each side. The constructor stores both files and the compare mode, computes
 * the first state, and subscribes to PropertyChanged on each file that exists. Later changes to a
 * file's content recompute the state with the same rules in GetComparisonState. Dispose removes
 * those handlers again before calling the base class.
 */
using System.ComponentModel;
using System.IO;
using Zallevia.Robotics.FTLFileSystem;
using Zallevia.Robotics.FTLFileSystem.Comparer;
using Zallevia.Robotics.Robot.RobotVariables;

namespace Zallevia.Robotics.FTLSync.Model
{

    public class RobotVariablesCompareItem : FTLCompareItemBase
    {

        /// <summary>
        /// Static, so one comparer serves every instance; it is only used once at least one side's
        /// content has been loaded.
        /// </summary>
        private static readonly FTLFileFullEqualityComparer FileFullComparer = new FTLFileFullEqualityComparer();

        private readonly FTLFile _localRobotVariablesFile;
        private readonly FTLFile _remoteRobotVariablesFile;

        public RobotVariablesCompareItem(FTLFile localRobotVariablesFile, FTLFile remoteRobotVariablesFile, CompareMode compareMode)
        {
            _localRobotVariablesFile = localRobotVariablesFile;
            _remoteRobotVariablesFile = remoteRobotVariablesFile;
            // Must be set before InitializeCompareItem, because GetComparisonState reads the
            // compare mode.
            _compareMode = compareMode;
            InitializeCompareItem();
        }

        private bool ExistsLocal => _localRobotVariablesFile != null;

        private bool ExistsRemote => _remoteRobotVariablesFile != null;

        public FTLFile LocalVariablesFile => _localRobotVariablesFile;
        public FTLFile RemoteVariablesFile => _remoteRobotVariablesFile;

        private void InitializeCompareItem()
        {
            // The state is computed before the handlers are attached, so the item has a state even
            // if no file event ever fires.
            ComparisonState = GetComparisonState(_localRobotVariablesFile, _remoteRobotVariablesFile, _compareMode);

            if (ExistsLocal)
            {
                if (!string.IsNullOrEmpty(_localRobotVariablesFile.Path))
                {
                    // The prefix is the name of the directory two levels above the file: for a
                    // path C:\cells\R1\vars\file.xml it is R1, giving "R1." plus the default name.
                    // If there is no such directory, the null name joins as an empty string and
                    // the result starts with ".".
                    LocalName = Directory.GetParent(_localRobotVariablesFile.Path)?.Parent?.Name + "." + RobotVariablesObject.DefaultName;
                }
                else
                {
                    LocalName = RobotVariablesObject.DefaultName;
                }
                // Subscribed so that content loaded later updates the state; Dispose removes the
                // handler.
                _localRobotVariablesFile.PropertyChanged += VariablesFileOnPropertyChanged;
            }

            if (ExistsRemote)
            {
                if (!string.IsNullOrEmpty(_remoteRobotVariablesFile.Path))
                {
                    RemoteName = Directory.GetParent(_remoteRobotVariablesFile.Path)?.Parent?.Name + "." + RobotVariablesObject.DefaultName;
                }
                else
                {
                    RemoteName = RobotVariablesObject.DefaultName;
                }
                _remoteRobotVariablesFile.PropertyChanged += VariablesFileOnPropertyChanged;
            }
        }

        private void VariablesFileOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var updateComparisonState = false; 
            // A Content change only counts once the file reports its content as initialized, while
            // a change of the initialized flag itself always triggers a recompute.
            if (e.PropertyName == nameof(FTLFile.Content))
            {
                //this event is only interesting when the file content is initialized
                updateComparisonState = ((FTLFile)sender).IsContentDataInitialized;
            }
            else if (e.PropertyName == nameof(FTLFile.IsContentDataInitialized))
            {
                updateComparisonState = true;
            }

            if (updateComparisonState)
            {
                ComparisonState = GetComparisonState(_localRobotVariablesFile, _remoteRobotVariablesFile, _compareMode);
            }
        }

        /// <summary>
        /// A missing side decides the result first: neither file gives Equal, local only gives
        /// LocalOnly, remote only gives TargetOnly. With both files present, only Full and
        /// SelectedObject mode compare contents, and only when at least one side is loaded; any
        /// other case returns None.
        /// </summary>
        private static ComparisonState GetComparisonState(FTLFile localRobotVariablesFile, FTLFile remoteRobotVariablesFile, CompareMode compareMode)
        {
            if (localRobotVariablesFile == null && remoteRobotVariablesFile == null)
            {
                return ComparisonState.Equal;
            }
            if (localRobotVariablesFile != null && remoteRobotVariablesFile == null)
            {
                return ComparisonState.LocalOnly;
            }
            if (localRobotVariablesFile == null)
            {
                return ComparisonState.TargetOnly;
            }
            if (compareMode == CompareMode.Full || compareMode == CompareMode.SelectedObject)
            {
                if (localRobotVariablesFile.IsContentDataInitialized ||
                    remoteRobotVariablesFile.IsContentDataInitialized)
                {
                    return FileFullComparer.Equals(localRobotVariablesFile, remoteRobotVariablesFile)
                        ? ComparisonState.Equal
                        : ComparisonState.Unequal;
                }
            }
            return ComparisonState.None;
        }

        /// <summary>
        /// Removing the handlers stops the files from holding delegates into this item and from
        /// recomputing state after disposal.
        /// </summary>
        public override void Dispose()
        {
            if (_remoteRobotVariablesFile != null)
            {
                _remoteRobotVariablesFile.PropertyChanged -= VariablesFileOnPropertyChanged;
            }
            if (_localRobotVariablesFile != null)
            {
                _localRobotVariablesFile.PropertyChanged -= VariablesFileOnPropertyChanged;
            }
            base.Dispose();
        }
    }
}
