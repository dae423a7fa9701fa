using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Zallevia.Robotics.FTLValidation.Interface;

namespace Zallevia.Robotics.FTLFileSystem
{
    public partial class FTLProject : FTLFileBase, IDisposable
    {
        private FTLFile _ftlProjectVariables;

        public string AssociatedRobotName { get; }

        public FTLFile FTLProjectVariables
        {
            get => _ftlProjectVariables;
            set
            {
                // Equals is checked only against a non-null old value, so assigning null when the
                // field is already null still raises the change notification below.
                if (_ftlProjectVariables != null && _ftlProjectVariables.Equals(value))
                    return;

                if (_ftlProjectVariables != null)
                {
                    // Detach from the old file before replacing it, or a replaced file would keep
                    // re-evaluating this project's state.
                    _ftlProjectVariables.PropertyChanged -= FtlProjectVariablesOnPropertyChanged;
                }

                _ftlProjectVariables = value;

                if (_ftlProjectVariables != null)
                {
                    _ftlProjectVariables.PropertyChanged += FtlProjectVariablesOnPropertyChanged;
                }

                OnPropertyChanged(nameof(FTLProjectVariables));
                // Recomputed after the notification because the new file may already carry
                // initialized content.
                IsContentDataInitialized = GetIsContentDataInitialized();
            }
        }

        private readonly AdvancedObservableCollection<FTLProgram> _ftlPrograms;
        /// <summary>
        /// Exposed read-only so that every change goes through the collection, whose change event
        /// keeps program subscriptions in step.
        /// </summary>
        public IReadOnlyList<FTLProgram> FTLPrograms => _ftlPrograms;

        public void AddPrograms(IEnumerable<FTLProgram> programsToAdd)
        {
            _ftlPrograms.Add(programsToAdd);
        }

        public void AddProgram(FTLProgram programToAdd)
        {
            _ftlPrograms.Add(programToAdd);
        }

        public void RemovePrograms(IEnumerable<FTLProgram> programsToRemove)
        {
            _ftlPrograms.Remove(programsToRemove);
        }

        public void RemoveProgram(FTLProgram programToRemove)
        {
            _ftlPrograms.Remove(programToRemove);
        }

        public void ClearPrograms()
        {
            _ftlPrograms.Clear();
        }

        /// <summary>
        /// If the underlying ftlProject variables change need to create a new IsContentDataInitialized event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FtlProjectVariablesOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only this property matters here; other file changes (content, size) do not affect
            // the aggregate flag.
            if (e.PropertyName == nameof(IsContentDataInitialized))
            {
                IsContentDataInitialized = GetIsContentDataInitialized();
            }
        }

        /// <summary>
        /// If the collection of programs change, register to or deregister from its inner elements,
        /// so the ftlFileProject can recognize if it should create a new IsContentDataInitialized event
        /// when a underlying ftlProgram changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FtlProgramsOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Old items are detached before new ones are attached, so a replace does not leave a
            // stale handler on the outgoing program.
            if (e.OldItems != null)
            {
                foreach (var elem in e.OldItems.OfType<INotifyPropertyChanged>())
                {
                    elem.PropertyChanged -= ProgramOnPropertyChanged;
                }
            }

            if (e.NewItems != null)
            {
                foreach (var elem in e.NewItems.OfType<INotifyPropertyChanged>())
                {
                    elem.PropertyChanged += ProgramOnPropertyChanged;
                }
            }

            // Re-evaluated on every change, so removing the only initialized program clears it.
            IsContentDataInitialized = GetIsContentDataInitialized();
        }

        /// <summary>
        /// If the underlying ftlProgram changes need to create a new IsContentDataInitialized event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProgramOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsContentDataInitialized))
            {
                IsContentDataInitialized = GetIsContentDataInitialized();
            }
        }

        /// <summary>
        /// Get the current state of contentInitialization to enable behaviours that require initialized data
        /// </summary>
        /// <returns></returns>
        private bool GetIsContentDataInitialized()
        {
            // True when either the project variables or at least one program is initialized; with
            // no variables file and no programs this returns false.
            if (FTLProjectVariables == null || !FTLProjectVariables.IsContentDataInitialized)
            {
                return _ftlPrograms.Any(p => p.IsContentDataInitialized);
            }
            else
            {
                return true;
            }
        }
    }
}
