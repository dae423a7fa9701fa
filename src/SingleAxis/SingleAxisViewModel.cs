/*
 * Holds the view model for a single-axis configuration tab, which mirrors a stored object's name,
 * axis reference, timing and homing values and writes accepted changes back. The editor
 * constructor loads the object's values straight into backing fields and fills the axis reference
 * list from LanguageModelHelper. The list is rebuilt when the refresh command runs and whenever
 * the language model manager raises AddLateLanguageModel. Setters store a changed value, call
 * UpdateSingleAxisParameters to write the whole current state into the object, clear that
 * property's error entry and raise PropertyChanged. When no references are found, the list holds
 * only a placeholder message, the reference choice is disabled, and the placeholder is saved as a
 * null reference.
 */
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Objects;
using Zallevia.Robotics.Conveyor;
using Zallevia.Robotics.Helper;
using Zallevia.Robotics.Resources;
using Zallevia.Robotics.Robot;
using Zallevia.Robotics.Robot.ConfigurationTabs;
using Zallevia.Theme.Infrastructure;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Zallevia.Robotics.SingleAxis
{
    public class SingleAxisViewModel : TabItemViewModel
    {
        #region Private Properties
        private string _selectedAxisReference;
        private bool _isAxisReferenceEnabled;
        private string _selectedAxisName;
        private string _delayBreakRelease;
        private string _timeoutPowerOn;
        private double _programStopFactor;
        private string _homingTimeout;
        private int _homingMethod;
        private double _homingOffset;
        private double _homingVelocitySwitch;
        private double _homingVelocityZero;
        private double _homingAcceleration;
        /// <summary>
        /// The list starts with the placeholder message as its only item, so it is not empty before
        /// any references are loaded.
        /// </summary>
        private ObservableCollection<string> _axisReferenceItems = new ObservableCollection<string>() { Resources.Resources.SingleAxis_GenerateCode_Message };
        #endregion

        #region Public Commands

        /// <summary>
        /// This is assigned in Initialize, so it stays null when the parameterless constructor is
        /// used.
        /// </summary>
        public ICommand RefreshAxisReferenceItemsCommand { get; set; }
        #endregion

        #region Public Properties
        public ObservableCollection<string> AxisReferenceItems
        {
            get
            {
                return _axisReferenceItems;
            }
            set
            {
                _axisReferenceItems = value;
                // Replacing the collection clears its error entry, but it leaves the selection and
                // the stored object untouched.
                ErrorMessages.Remove(nameof(AxisReferenceItems));
                OnPropertyChanged(nameof(AxisReferenceItems));
            }
        }
        public string SelectedAxisName
        {
            get
            {
                return _selectedAxisName;
            }
            set
            {
                // An equal string returns early, so nothing is written and no notification is
                // raised.
                if (_selectedAxisName == value)
                {
                    return;
                }
                _selectedAxisName = value;

                UpdateSingleAxisParameters();
                ErrorMessages.Remove(nameof(SelectedAxisName));
                OnPropertyChanged(nameof(SelectedAxisName));
            }
        }
        public string SelectedAxisReference
        {
            get
            {
                return _selectedAxisReference;
            }
            set
            {
                // Null and the placeholder are dropped silently, so the UI cannot pick the
                // placeholder. ClearSelectedAxisObjectReference sets those values through the
                // backing field instead.
                if (value == null)
                {
                    return;
                }
                if (value.Equals(Resources.Resources.SingleAxis_GenerateCode_Message))
                {
                    return;
                }

                _selectedAxisReference = value;

                UpdateSingleAxisParameters();
                ErrorMessages.Remove(nameof(SelectedAxisReference));
                OnPropertyChanged(nameof(SelectedAxisReference));
            }
        }
        public bool IsAxisReferenceEnabled
        {
            get
            {
                return _isAxisReferenceEnabled;
            }
            set
            {
                // Only this flag is set here, with nothing written to the object, and the
                // notification below is raised even when the value did not change.
                if (_isAxisReferenceEnabled != value)
                {
                    _isAxisReferenceEnabled = value;
                }
                ErrorMessages.Remove(nameof(IsAxisReferenceEnabled));
                OnPropertyChanged(nameof(IsAxisReferenceEnabled));
            }
        }
        public string DelayBreakRelease
        {
            get
            {
                return _delayBreakRelease;
            }
            set
            {
                if (_delayBreakRelease == value)
                {
                    return;
                }
                _delayBreakRelease = value;

                UpdateSingleAxisParameters();
                ErrorMessages.Remove(nameof(DelayBreakRelease));
                OnPropertyChanged(nameof(DelayBreakRelease));
            }
        }
        public string TimeoutPowerOn
        {
            get
            {
                return _timeoutPowerOn;
            }
            set
            {
                if (_timeoutPowerOn == value)
                {
                    return;
                }
                _timeoutPowerOn = value;

                UpdateSingleAxisParameters();
                ErrorMessages.Remove(nameof(TimeoutPowerOn));
                OnPropertyChanged(nameof(TimeoutPowerOn));
            }
        }
        public double ProgramStopFactor
        {
            get
            {
                return _programStopFactor;
            }
            set
            {
                if (_programStopFactor == value)
                {
                    return;
                }

                // Numeric values get a second check. The value is kept, and the object written,
                // only when it differs from the object's stored ProgramStopFactor by more than
                // Common.DOUBLE_TOLERANCE. Otherwise, including when there is no object, the field
                // keeps its old value, yet the error is still cleared and PropertyChanged raised,
                // so the binding reads back the previous value.
                var singleAxisObject = SingleAxisEditor?.GetSingleAxisObjectToRead();
                if (singleAxisObject != null)
                {
                    if (Math.Abs(singleAxisObject.ProgramStopFactor - value) > Common.DOUBLE_TOLERANCE)
                    {
                        _programStopFactor = value;
                        UpdateSingleAxisParameters();
                    }
                }
                ErrorMessages.Remove(nameof(ProgramStopFactor));
                OnPropertyChanged(nameof(ProgramStopFactor));
            }
        }
        public string HomingTimeout
        {
            get
            {
                return _homingTimeout;
            }
            set
            {
                if (_homingTimeout == value)
                {
                    return;
                }
                _homingTimeout = value;

                UpdateSingleAxisParameters();
                ErrorMessages.Remove(nameof(HomingTimeout));
                OnPropertyChanged(nameof(HomingTimeout));
            }
        }
        public int HomingMethod
        {
            get
            {
                return _homingMethod;
            }
            set
            {
                if (_homingMethod == value)
                {
                    return;
                }
                _homingMethod = value;

                UpdateSingleAxisParameters();
                ErrorMessages.Remove(nameof(HomingMethod));
                OnPropertyChanged(nameof(HomingMethod));
            }
        }
        public double HomingOffset
        {
            get
            {
                return _homingOffset;
            }
            set
            {
                if (_homingOffset == value)
                {
                    return;
                }

                // Uses the same tolerance check as ProgramStopFactor, here against the stored
                // HomingOffset.
                var singleAxisObject = SingleAxisEditor?.GetSingleAxisObjectToRead();
                if (singleAxisObject != null)
                {
                    if (Math.Abs(singleAxisObject.HomingOffset - value) > Common.DOUBLE_TOLERANCE)
                    {
                        _homingOffset = value;
                        UpdateSingleAxisParameters();
                    }
                }
                ErrorMessages.Remove(nameof(HomingOffset));
                OnPropertyChanged(nameof(HomingOffset));
            }
        }
        public double HomingVelocitySwitch
        {
            get
            {
                return _homingVelocitySwitch;
            }
            set
            {
                if (_homingVelocitySwitch == value)
                {
                    return;
                }

                // Uses the same tolerance check, here against the stored HomingVelocitySwitch.
                var singleAxisObject = SingleAxisEditor?.GetSingleAxisObjectToRead();
                if (singleAxisObject != null)
                {
                    if (Math.Abs(singleAxisObject.HomingVelocitySwitch - value) > Common.DOUBLE_TOLERANCE)
                    {
                        _homingVelocitySwitch = value;
                        UpdateSingleAxisParameters();
                    }
                }
                ErrorMessages.Remove(nameof(HomingVelocitySwitch));
                OnPropertyChanged(nameof(HomingVelocitySwitch));
            }
        }
        public double HomingVelocityZero
        {
            get
            {
                return _homingVelocityZero;
            }
            set
            {
                if (_homingVelocityZero == value)
                {
                    return;
                }

                // Uses the same tolerance check, here against the stored HomingVelocityZero.
                var singleAxisObject = SingleAxisEditor?.GetSingleAxisObjectToRead();
                if (singleAxisObject != null)
                {
                    if (Math.Abs(singleAxisObject.HomingVelocityZero - value) > Common.DOUBLE_TOLERANCE)
                    {
                        _homingVelocityZero = value;
                        UpdateSingleAxisParameters();
                    }
                }
                ErrorMessages.Remove(nameof(HomingVelocityZero));
                OnPropertyChanged(nameof(HomingVelocityZero));
            }
        }
        public double HomingAcceleration
        {
            get
            {
                return _homingAcceleration;
            }
            set
            {
                if (_homingAcceleration == value)
                {
                    return;
                }

                // Uses the same tolerance check, here against the stored HomingAcceleration.
                var singleAxisObject = SingleAxisEditor?.GetSingleAxisObjectToRead();
                if (singleAxisObject != null)
                {
                    if (Math.Abs(singleAxisObject.HomingAcceleration - value) > Common.DOUBLE_TOLERANCE)
                    {
                        _homingAcceleration = value;
                        UpdateSingleAxisParameters();
                    }
                }
                ErrorMessages.Remove(nameof(HomingAcceleration));
                OnPropertyChanged(nameof(HomingAcceleration));
            }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// The parameterless constructor loads no values, creates no command and subscribes to no
        /// event.
        /// </summary>
        public SingleAxisViewModel()
        {
        }

        public SingleAxisViewModel(SingleAxisEditor editor) : base(editor)
        {
            Initialize();
        }

        private void Initialize()
        {
            // Values and the reference list are loaded before the command exists and before the
            // language model event is subscribed to.
            GetSingleAxisParameters();
            // The command passes null event args, the same as the first load does; only the
            // AddLateLanguageModel handler passes real args through.
            RefreshAxisReferenceItemsCommand = new RelayCommand(update =>
            {
                GetAxisReferenceItems(null);
            });
            ((ILanguageModelManager21)APEnvironment.LanguageModelMgr).AddLateLanguageModel += LanguageModelMgr_AddLateLanguageModel;
        }
        #endregion

        #region Private Methods

        private void LanguageModelMgr_AddLateLanguageModel(object sender, AddLanguageModelEventArgs e)
        {
            // Passes the event's args on to LanguageModelHelper.GetAllAxisReferenceNames.
            GetAxisReferenceItems(e);
        }

        private void GetSingleAxisParameters()
        {
            // Values go straight into the backing fields, so loading triggers no write-back and no
            // notifications. Without an object, the strings stay null and the numbers stay 0.
            var singleAxisObject = SingleAxisEditor?.GetSingleAxisObjectToRead();
            if (singleAxisObject != null)
            {
                _selectedAxisName = singleAxisObject?.SingleAxisObjectName ?? SingleAxisObject.DefaultName;

                // A null stored string falls back to the literal shown; for example, a null
                // DelayBreakRelease loads as "T#500MS".
                _delayBreakRelease = singleAxisObject?.DelayBreakRelease ?? "T#500MS";
                _timeoutPowerOn = singleAxisObject?.TimeoutPowerOn ?? "T#10S";
                _programStopFactor = singleAxisObject?.ProgramStopFactor ?? 70;

                _homingTimeout = singleAxisObject?.HomingTimeout ?? "T#20S";
                _homingMethod = singleAxisObject?.HomingMethod ?? 0;
                _homingOffset = singleAxisObject?.HomingOffset ?? 0;
                _homingVelocitySwitch = singleAxisObject?.HomingVelocitySwitch ?? 0;
                _homingVelocityZero = singleAxisObject?.HomingVelocityZero ?? 0;
                _homingAcceleration = singleAxisObject?.HomingAcceleration ?? 0;
            }
            // This runs even when there is no object, so the reference list is still filled.
            GetAxisReferenceItems();
        }

        private void GetAxisReferenceItems(AddLanguageModelEventArgs e = null)
        {
            var allAxisReferences = LanguageModelHelper.GetAllAxisReferenceNames(e);
            // Clearing first removes the placeholder from the field initializer or any earlier
            // load, so names are never listed twice across reloads.
            AxisReferenceItems.Clear();
            if (allAxisReferences != null && allAxisReferences.Any())
            {
                foreach (var axisReference in allAxisReferences)
                {
                    AxisReferenceItems.Add(axisReference);
                }
                // Enabled before the selection is resolved, so a clear below empties the selection
                // instead of choosing the placeholder, which is no longer in the list.
                IsAxisReferenceEnabled = true;
                var singleAxisObject = SingleAxisEditor?.GetSingleAxisObjectToRead();
                // The stored reference is kept only if it is still among the found names; with no
                // object the lookup is on null, so the selection is cleared.
                if (AxisReferenceItems.Contains(singleAxisObject?.SelectedAxisReference))
                {
                    // This goes through the setter, which has no equality check, so every reload
                    // that keeps the reference also rewrites all values and notifies.
                    SelectedAxisReference = singleAxisObject.SelectedAxisReference;
                }
                else
                {
                    ClearSelectedAxisObjectReference();
                }
            }
            else
            {
                // With no references found, the placeholder becomes the only item and the choice
                // is disabled before the selection is cleared, so the clear shows the placeholder.
                AxisReferenceItems.Add(Resources.Resources.SingleAxis_GenerateCode_Message);
                IsAxisReferenceEnabled = false;
                ClearSelectedAxisObjectReference();
            }
        }

        /// <summary>
        /// Every property is written, not just the changed one, so any setter saves the whole
        /// current state; with no object, nothing is written.
        /// </summary>
        private void UpdateSingleAxisParameters()
        {
            var singleAxisObject = SingleAxisEditor?.GetSingleAxisObjectToRead();
            if (singleAxisObject == null)
            {
                return;
            }
            CoDeSysHelper.ModifyObject<SingleAxisObject>(
                singleAxisObject.MetaObject.ProjectHandle,
                singleAxisObject.MetaObject.ObjectGuid,
                (singleAxisObjectToModify =>
                {
                    singleAxisObjectToModify.SingleAxisObjectName = SelectedAxisName;
                    // The placeholder is stored as a null reference, so the shown message never
                    // ends up in the object.
                    singleAxisObjectToModify.SelectedAxisReference = SelectedAxisReference == Resources.Resources.SingleAxis_GenerateCode_Message ? null : SelectedAxisReference;
                    singleAxisObjectToModify.DelayBreakRelease = DelayBreakRelease;
                    singleAxisObjectToModify.TimeoutPowerOn = TimeoutPowerOn;
                    singleAxisObjectToModify.ProgramStopFactor = ProgramStopFactor;
                    singleAxisObjectToModify.HomingTimeout = HomingTimeout;
                    singleAxisObjectToModify.HomingMethod = HomingMethod;
                    singleAxisObjectToModify.HomingOffset = HomingOffset;
                    singleAxisObjectToModify.HomingVelocitySwitch = HomingVelocitySwitch;
                    singleAxisObjectToModify.HomingVelocityZero = HomingVelocityZero;
                    singleAxisObjectToModify.HomingAcceleration = HomingAcceleration;
                    return singleAxisObjectToModify?.MetaObject;
                })
            );
        }

        /// <summary>
        /// This bypasses the SelectedAxisReference setter, which rejects both values used here.
        /// When disabled, the selection shows the placeholder, the only item; when enabled, it
        /// becomes null. Either way the saved reference is null.
        /// </summary>
        private void ClearSelectedAxisObjectReference()
        {
            if (!IsAxisReferenceEnabled)
            {
                _selectedAxisReference = Resources.Resources.SingleAxis_GenerateCode_Message;
            }
            else
            {
                _selectedAxisReference = null;
            }
            UpdateSingleAxisParameters();
            OnPropertyChanged(nameof(SelectedAxisReference));
        }

        /// <summary>
        /// This hides rather than overrides, so it runs only when called through a
        /// SingleAxisViewModel reference. It empties the list and unsubscribes from the language
        /// model event before the base Dispose.
        /// </summary>
        public new void Dispose()
        {
            AxisReferenceItems?.Clear();
            ((ILanguageModelManager21)APEnvironment.LanguageModelMgr).AddLateLanguageModel -= LanguageModelMgr_AddLateLanguageModel;
            base.Dispose();
        }
        #endregion
    }
}
