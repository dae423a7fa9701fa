/*
 * View model that binds the conveyor settings view to a conveyor editor. Each value property reads
 * through the editor's read object. On set, it writes only when the new value differs, and only
 * then requests the editor's modifiable object. The name and numeric setters then remove their own
 * entry from ErrorMessages, and all setters raise PropertyChanged, the checkbox setter only when
 * its value changes. The editor constructor copies the stored values into the properties once,
 * which is also how the checkbox field gets its starting value. The hosting panel calls
 * PrepareDispose when its handle is destroyed.
 */
using System;
using _3S.CoDeSys.Core.Online;
using _3S.CoDeSys.DeviceObject;
using Zallevia.Robotics.Helper;
using Zallevia.Robotics.Robot.ConfigurationTabs;

namespace Zallevia.Robotics.Conveyor
{
    public class ConveyorViewModel : TabItemViewModel
    {
        /// <summary>
        /// Local copy of the checkbox state; unlike the other properties, it is not read back from
        /// the editor on get.
        /// </summary>
        private bool _isDistanceKeepChecked;

        /// <summary>
        /// Gets or sets the ConveyorName
        /// Is read via the conveyor editor,
        /// is written into the conveyor object to modify
        /// </summary>
        public string ConveyorName
        {
            // Falls back to ConveyorObject.DefaultName when there is no editor or no read object.
            get => ConveyorEditor?.GetConveyorObjectToRead()?.Name ?? ConveyorObject.DefaultName;
            set
            {
                // Because it writes only on a real change, assigning the name that is already
                // stored never requests the modifiable object.
                if (ConveyorEditor?.GetConveyorObjectToRead()?.Name != value)
                {
                    var conveyorObject = ConveyorEditor?.GetConveyorObjectToModifyByEditor();
                    if (conveyorObject != null)
                    {
                        conveyorObject.Name = value;
                    }
                }

                // Cleared even when nothing was written, for example when there is no editor.
                ErrorMessages.Remove(nameof(ConveyorName));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the ConveyorResolution  
        /// Is read via the conveyor editor,
        /// is written into the conveyor object to modify
        /// </summary>
        public double ConveyorResolution
        {
            // Reads 0 when no editor or read object is available.
            get => ConveyorEditor?.GetConveyorObjectToRead()?.Resolution ?? 0;
            set
            {
                // With no read object the value is dropped, yet the error entry is still cleared
                // and PropertyChanged still fires.
                var conveyorObject = ConveyorEditor?.GetConveyorObjectToRead();
                if (conveyorObject != null)
                {
                    //the tiny tolerance is needed to prevent recalculation erors
                    if (Math.Abs(conveyorObject.Resolution - value) > Common.DOUBLE_TOLERANCE)
                    {
                        // Reached only when the difference exceeds Common.DOUBLE_TOLERANCE; a
                        // value that differs by less leaves the stored one untouched.
                        var modifiableConveyorObject = ConveyorEditor?.GetConveyorObjectToModifyByEditor();
                        if (modifiableConveyorObject != null)
                        {
                            modifiableConveyorObject.Resolution = value;
                        }
                    }
                }

                ErrorMessages.Remove(nameof(ConveyorResolution));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the estimated duplication tolerance factor
        /// </summary>
        public double DuplicationTolerance
        {
            get => ConveyorEditor?.GetConveyorObjectToRead()?.DuplicationTolerance ?? 0;
            set
            {
                var conveyorObject = ConveyorEditor?.GetConveyorObjectToRead();
                if (conveyorObject != null)
                {
                    //the tiny tolerance is needed to prevent recalculation erors
                    if (Math.Abs(conveyorObject.DuplicationTolerance - value) > Common.DOUBLE_TOLERANCE)
                    {
                        var modifiableConveyorObject = ConveyorEditor?.GetConveyorObjectToModifyByEditor();
                        if (modifiableConveyorObject != null)
                        {
                            modifiableConveyorObject.DuplicationTolerance = value;
                        }
                    }
                }

                ErrorMessages.Remove(nameof(DuplicationTolerance));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the distance to keep in the work objects
        /// </summary>
        public double DistanceKeepInWorkObjects
        {
            get => ConveyorEditor?.GetConveyorObjectToRead()?.DistanceKeepInWorkObjects ?? 0;
            set
            {
                var conveyorObject = ConveyorEditor?.GetConveyorObjectToRead();
                if (conveyorObject != null)
                {
                    // Compared within Common.DOUBLE_TOLERANCE like the other numeric setters, so
                    // tiny differences are not written.
                    if (Math.Abs(conveyorObject.DistanceKeepInWorkObjects - value) > Common.DOUBLE_TOLERANCE)
                    {
                        var modifiableConveyorObject = ConveyorEditor?.GetConveyorObjectToModifyByEditor();
                        if (modifiableConveyorObject != null)
                        {
                            modifiableConveyorObject.DistanceKeepInWorkObjects = value;
                        }
                    }
                }

                ErrorMessages.Remove(nameof(DistanceKeepInWorkObjects));
                OnPropertyChanged();
            }
        }

        public bool IsDistanceKeepChecked
        {
            get => _isDistanceKeepChecked;
            set
            {
                // An equal value returns before any write and without raising PropertyChanged.
                if (_isDistanceKeepChecked == value)
                {
                    return;
                }

                // Set before the editor write, so the getter shows the new state even when no
                // modifiable object is available.
                _isDistanceKeepChecked = value;
                // With no editor, the comparison is null against a bool and passes, but the modify
                // call then also yields null, so nothing is written.
                if (ConveyorEditor?.GetConveyorObjectToRead()?.EnableCheckbox != value)
                {
                    var conveyorObject = ConveyorEditor?.GetConveyorObjectToModifyByEditor();
                    if (conveyorObject != null)
                    {
                        conveyorObject.EnableCheckbox = value;
                    }
                }
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public ConveyorViewModel()
        {
        }

        /// <inheritdoc />
        public ConveyorViewModel(ConveyorEditor editor) : base(editor)
        {
            // Values go through the public setters, so each is compared with the stored one before
            // any write.
            GetConveyorParameters();
        }

        private void GetConveyorParameters()
        {
            // Runs only when the editor's read object wraps an IConveyorObject; otherwise nothing
            // is assigned and the checkbox field stays false.
            if (ConveyorEditor?.GetObjectToRead()?.Object is IConveyorObject conveyorObject)
            {
                ConveyorName = conveyorObject?.Name ?? ConveyorObject.DefaultName;
                ConveyorResolution = conveyorObject?.Resolution ?? 1.0;
                DuplicationTolerance = conveyorObject?.DuplicationTolerance ?? 0;
                DistanceKeepInWorkObjects = conveyorObject?.DistanceKeepInWorkObjects ?? 600;
                // The only place the checkbox field is loaded from the stored object; afterwards
                // it changes only through its setter.
                IsDistanceKeepChecked = conveyorObject.EnableCheckbox;
            }
        }

        /// <summary>
        /// Detaches the base class's handlers from the online device of the project.
        /// </summary>
        internal void PrepareDispose(int projectHandle)
        {
            PrepareDispose();
        }
    }
}
