using System;

namespace Zallevia.Robotics.FTLSync.Model
{
    /// <summary>
    /// One row of the synchronization dialog: an item of the project and/or of the controller, how
    /// both compare and in which direction the user wants to copy it.
    /// </summary>
    public abstract class FTLCompareItemBase : ObservableBase, IDisposable
    {
        protected CompareMode _compareMode;
        private ComparisonState _comparisonState = ComparisonState.Unchecked;
        private SyncAction _selectedAction = SyncAction.None;
        private string _localName;
        private string _remoteName;

        public CompareMode CompareMode
        {
            get => _compareMode;
            set
            {
                if (_compareMode == value)
                    return;

                _compareMode = value;
                OnPropertyChanged(nameof(CompareMode));
                UpdateComparisonState();
            }
        }

        /// <summary>
        /// A new state resets the selected action to the default of that state.
        /// </summary>
        public ComparisonState ComparisonState
        {
            get => _comparisonState;
            protected set
            {
                if (_comparisonState == value)
                    return;

                _comparisonState = value;
                OnPropertyChanged(nameof(ComparisonState));
                SelectedAction = GetDefaultAction(value);
            }
        }

        public SyncAction SelectedAction
        {
            get => _selectedAction;
            set
            {
                if (_selectedAction == value)
                    return;

                _selectedAction = value;
                OnPropertyChanged(nameof(SelectedAction));
                OnSelectedActionChanged();
            }
        }

        public string LocalName
        {
            get => _localName;
            protected set
            {
                _localName = value;
                OnPropertyChanged(nameof(LocalName));
            }
        }

        public string RemoteName
        {
            get => _remoteName;
            protected set
            {
                _remoteName = value;
                OnPropertyChanged(nameof(RemoteName));
            }
        }

        /// <summary>
        /// An item only in the project goes to the controller, one only on the controller comes
        /// into the project; everything else is left until the user chooses.
        /// </summary>
        public static SyncAction GetDefaultAction(ComparisonState comparisonState)
        {
            switch (comparisonState)
            {
                case ComparisonState.LocalOnly:
                    return SyncAction.ToTarget;
                case ComparisonState.TargetOnly:
                    return SyncAction.ToLocal;
                default:
                    return SyncAction.None;
            }
        }

        /// <summary>
        /// Moves the action one step on the scale ToLocal (left), None, ToTarget (right); equal
        /// items keep None.
        /// </summary>
        public void ShiftSelectedActionLeft()
        {
            if (ComparisonState == ComparisonState.Equal)
                return;

            SelectedAction = SelectedAction == SyncAction.ToTarget ? SyncAction.None : SyncAction.ToLocal;
        }

        public void ShiftSelectedActionRight()
        {
            if (ComparisonState == ComparisonState.Equal)
                return;

            SelectedAction = SelectedAction == SyncAction.ToLocal ? SyncAction.None : SyncAction.ToTarget;
        }

        protected virtual void UpdateComparisonState()
        {
        }

        protected virtual void OnSelectedActionChanged()
        {
        }

        /// <summary>
        /// Both missing is equal and one side missing gives LocalOnly or TargetOnly; the contents
        /// are compared only once either side has loaded them, otherwise the state is None.
        /// </summary>
        protected static ComparisonState GetComparisonState(object local, object remote, CompareMode compareMode, bool isContentDataInitialized, Func<bool> areEqual)
        {
            if (local == null && remote == null)
                return ComparisonState.Equal;
            if (remote == null)
                return ComparisonState.LocalOnly;
            if (local == null)
                return ComparisonState.TargetOnly;
            if ((compareMode == CompareMode.Full || compareMode == CompareMode.SelectedObject) && isContentDataInitialized)
                return areEqual() ? ComparisonState.Equal : ComparisonState.Unequal;

            return ComparisonState.None;
        }

        public virtual void Dispose()
        {
        }
    }
}
