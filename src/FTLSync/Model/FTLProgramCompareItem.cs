/*
 * Compares one program that exists locally, remotely or on both sides, and recomputes its state
 * whenever either side reports a change to its code or variables file.
 */
using Zallevia.Robotics.FTLFileSystem.Comparer;

namespace Zallevia.Robotics.FTLSync.Model
{
    /// <summary>
    /// A program (its .tid and .tip files) of both sides, matched by name.
    /// </summary>
    public class FTLProgramCompareItem : FTLCompareItemBase
    {
        private static readonly FTLProgramFullEqualityComparer ProgramFullComparer = new FTLProgramFullEqualityComparer();

        public FTLProgramCompareItem(FTLFileSystem.FTLProgram localProgram, FTLFileSystem.FTLProgram remoteProgram, CompareMode compareMode)
        {
            LocalProgram = localProgram;
            RemoteProgram = remoteProgram;
            // Sets the field rather than the CompareMode property so that no comparison runs
            // before both sides are stored and subscribed; the single call below does the first
            // comparison.
            _compareMode = compareMode;
            LocalName = localProgram?.Name;
            RemoteName = remoteProgram?.Name;
            foreach (var program in new[] { localProgram, remoteProgram })
            {
                if (program != null)
                {
                    program.CodeFileChanged += UpdateComparisonState;
                    program.VariablesFileChanged += UpdateComparisonState;
                }
            }
            UpdateComparisonState();
        }

        public FTLFileSystem.FTLProgram LocalProgram { get; }
        public FTLFileSystem.FTLProgram RemoteProgram { get; }

        protected override void UpdateComparisonState()
        {
            // Contents count as loaded once either side has loaded them; with both programs
            // present, Full and SelectedObject modes then run the full program comparer.
            ComparisonState = GetComparisonState(LocalProgram, RemoteProgram, _compareMode,
                (LocalProgram?.IsContentDataInitialized ?? false) || (RemoteProgram?.IsContentDataInitialized ?? false),
                () => ProgramFullComparer.Equals(LocalProgram, RemoteProgram));
        }

        public override void Dispose()
        {
            // Detaches the same two handlers from each non-null side, so those programs no longer
            // call into this item after disposal.
            foreach (var program in new[] { LocalProgram, RemoteProgram })
            {
                if (program != null)
                {
                    program.CodeFileChanged -= UpdateComparisonState;
                    program.VariablesFileChanged -= UpdateComparisonState;
                }
            }
            base.Dispose();
        }
    }
}
