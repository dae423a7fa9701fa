/*
 * Builds the compare row of a project folder together with its child rows: an optional variables
 * item and one item per program, pairing local and remote programs. The project's state is
 * recomputed with its own comparer whenever a child reports a new comparison state. An action
 * chosen on the project is pushed down to every child that is not equal. The project item owns its
 * children and disposes them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Zallevia.Robotics.FTLFileSystem.Comparer;

namespace Zallevia.Robotics.FTLSync.Model
{
    /// <summary>
    /// A project folder (&lt;project&gt;.tt) of both sides with the compare items of its variables and
    /// of its programs, the programs matched by name.
    /// </summary>
    public class FTLProjectCompareItem : FTLCompareItemBase
    {
        private static readonly FTLProjectFullEqualityComparer ProjectFullComparer = new FTLProjectFullEqualityComparer();
        private static readonly FTLProgramFastEqualityComparer ProgramFastComparer = new FTLProgramFastEqualityComparer();

        private readonly List<FTLProgramCompareItem> _programCompareItems = new List<FTLProgramCompareItem>();

        public FTLProjectCompareItem(FTLFileSystem.FTLProject localProject, FTLFileSystem.FTLProject remoteProject, CompareMode compareMode)
        {
            LocalProject = localProject;
            RemoteProject = remoteProject;
            _compareMode = compareMode;
            LocalName = GetName(localProject);
            RemoteName = GetName(remoteProject);

            // A variables row exists only when at least one side has a variables file; otherwise
            // ChildCompareItems starts directly with the programs.
            if (localProject?.FTLProjectVariables != null || remoteProject?.FTLProjectVariables != null)
            {
                ProjectVariablesCompareItem = new FTLProjectVariablesCompareItem(localProject?.FTLProjectVariables, remoteProject?.FTLProjectVariables, compareMode);
            }
            // Working copy of the remote programs. Each one that pairs with a local program is
            // removed so it pairs only once, and the ones left over become remote-only rows placed
            // after all local ones.
            var remotePrograms = remoteProject?.FTLPrograms.ToList() ?? new List<FTLFileSystem.FTLProgram>();
            foreach (var localProgram in localProject?.FTLPrograms ?? Enumerable.Empty<FTLFileSystem.FTLProgram>())
            {
                // Pairing uses the fast program comparer; the full comparison is left to each
                // program row's own state. A local program with no match gets a row whose remote
                // side is null.
                var remoteProgram = remotePrograms.FirstOrDefault(program => ProgramFastComparer.Equals(localProgram, program));
                remotePrograms.Remove(remoteProgram);
                _programCompareItems.Add(new FTLProgramCompareItem(localProgram, remoteProgram, compareMode));
            }
            _programCompareItems.AddRange(remotePrograms.Select(program => new FTLProgramCompareItem(null, program, compareMode)));

            // The project recomputes its state whenever a child's state changes, because it
            // listens to no file events of its own.
            foreach (var childItem in ChildCompareItems)
            {
                childItem.PropertyChanged += ChildItemOnPropertyChanged;
            }
            UpdateComparisonState();
        }

        public FTLFileSystem.FTLProject LocalProject { get; }
        public FTLFileSystem.FTLProject RemoteProject { get; }

        public FTLProjectVariablesCompareItem ProjectVariablesCompareItem { get; }

        public IReadOnlyList<FTLProgramCompareItem> ProgramCompareItems => _programCompareItems;

        /// <summary>
        /// The variables item first (only where a side has variables), then the programs.
        /// </summary>
        public IEnumerable<FTLCompareItemBase> ChildCompareItems => new FTLCompareItemBase[] { ProjectVariablesCompareItem }.Where(item => item != null).Concat(_programCompareItems);

        /// <summary>
        /// "&lt;robot&gt;.&lt;project&gt;" from a path like $PlcLogic$/&lt;robot&gt;/ftl/&lt;project&gt;.tt.
        /// </summary>
        private static string GetName(FTLFileSystem.FTLProject project)
        {
            if (project == null || string.IsNullOrEmpty(project.Path))
                return null;

            string robotName = Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(project.Path)));
            string projectName = Path.GetFileNameWithoutExtension(project.Path);
            // Example: $PlcLogic$/R1/ftl/Main.tt gives robot R1 and project Main, so the name is
            // R1.Main; an empty robot segment leaves just Main.
            return string.IsNullOrEmpty(robotName) ? projectName : robotName + "." + projectName;
        }

        private void ChildItemOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only ComparisonState changes matter; a child's new selected action or name leaves
            // the project's state alone.
            if (e.PropertyName == nameof(ComparisonState))
            {
                UpdateComparisonState();
            }
        }

        protected override void UpdateComparisonState()
        {
            ComparisonState = GetComparisonState(LocalProject, RemoteProject, _compareMode,
                (LocalProject?.IsContentDataInitialized ?? false) || (RemoteProject?.IsContentDataInitialized ?? false),
                () => ProjectFullComparer.Equals(LocalProject, RemoteProject));
        }

        /// <summary>
        /// A project is copied, created or deleted with all it holds, so its differing items follow
        /// its action.
        /// </summary>
        protected override void OnSelectedActionChanged()
        {
            // Equal children keep their action. For example, choosing ToLocal on the project sets
            // ToLocal on an Unequal or TargetOnly program but leaves an Equal one untouched. A new
            // project state also resets the project's action, so this runs after state changes as
            // well.
            foreach (var childItem in ChildCompareItems.Where(item => item.ComparisonState != ComparisonState.Equal))
            {
                childItem.SelectedAction = SelectedAction;
            }
        }

        public override void Dispose()
        {
            // Unsubscribes before disposing each child, so a late state change from that child
            // cannot recompute this item.
            foreach (var childItem in ChildCompareItems)
            {
                childItem.PropertyChanged -= ChildItemOnPropertyChanged;
                childItem.Dispose();
            }
            base.Dispose();
        }
    }
}
