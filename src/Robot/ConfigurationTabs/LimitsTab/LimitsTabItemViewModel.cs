/*
 * Presents a robot's motion limits in an editor tab and writes every edit straight back into the
 * robot object in the project. The numeric limit properties keep no local copy. Each getter
 * rereads the robot object through the editor. Each setter compares against that object and, on a
 * change, passes CoDeSysHelper.ModifyObject a callback that updates the matching Limits field.
 * SetObject fills all values at once, either from a limit-settings object or from the defaults in
 * Common. The two Reload methods rebuild the reduced-axis-speed list from the main or tool
 * kinematic and copy it back into the robot object. The library version, read at construction and
 * on each LibraryLoader change event, decides whether the emergency stop factor is supported, and
 * Dispose drops that event subscription.
 */
namespace Zallevia.Robotics.Robot.ConfigurationTabs.LimitsTab
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using global::Zallevia.Robotics.Helper;
    using global::Zallevia.Robotics.Resources;
    using global::Zallevia.Robotics.Robot.ConfigurationTabs;
    using global::Zallevia.Robotics.Robot.RobotObject;
    using _3S.CoDeSys.AxisGroupObject;
    using _3S.CoDeSys.Core.Objects;
    using _3S.CoDeSys.DeviceObject;

    /// <summary>
    /// View model for the limits tab. The robot object behind Editor holds all limit values. This
    /// class itself holds only the reduced-axis-speed list, focus flags for the tab's input fields
    /// and the library-version state.
    /// </summary>
    public class LimitsTabItemViewModel : TabItemViewModel, IDisposable
    {
        /// <summary>
        /// Starts empty and is filled by SetObject and the Reload methods. Items flagged
        /// IsEulerWrist belong to the tool kinematic and the rest to the main kinematic. Each
        /// Reload method touches only its own group.
        /// </summary>
        private ObservableCollection<ReducedAxisSpeedViewItem> _reducedAxisSpeedItems = new ObservableCollection<ReducedAxisSpeedViewItem>();
        /// <summary>
        /// Backing field for HasMainKinematic. Its setter, not this field, adds or removes the
        /// matching error message.
        /// </summary>
        private bool _hasMainKinematic;
        /// <summary>
        /// Focus flags for three input fields. Select sets them to true, and nothing in this class
        /// sets them back to false.
        /// </summary>
        private bool _isEmergencyStopFactorFocused;
        private bool _isLimitSpeedFocused;
        private bool _isMovementMaxSpeedFocused;
        /// <summary>
        /// Library version last taken from LibraryLoader or from the settings passed to SetObject.
        /// </summary>
        private Version _zalleviaRobotics3Version;
        /// <summary>
        /// Result of comparing that version with the threshold constant in Common. It is recomputed
        /// each time the version is assigned.
        /// </summary>
        private bool _supportsEmergencyStopFactor;

        /// <summary>
        /// Reads and writes the robot's limit speed on the robot object obtained from Editor. The
        /// getter returns 0.0 when the editor, the robot object or its Limits is missing, so the
        /// field shows zero instead of throwing.
        /// </summary>
        public double LimitSpeed
        {
            get { return this.Editor?.GetRobotObjectToRead()?.Limits?.LimitSpeed ?? 0.0; }
            set
            {
                // Reads the current object first, so assigning the value already stored never
                // opens a modification through ModifyObject.
                var axisGroup = this.Editor?.GetRobotObjectToRead();
                if (axisGroup != null && axisGroup.Limits?.LimitSpeed != value)
                {
                    // ModifyObject receives the project handle and object GUID rather than the
                    // object itself, and hands the callback an object to modify. The callback sets
                    // the field on that object and returns its MetaObject.
                    CoDeSysHelper.ModifyObject<IRobotObject>(axisGroup.MetaObject.ProjectHandle, axisGroup.MetaObject.ObjectGuid, robotObjectToModify =>
                    {
                        if (robotObjectToModify != null)
                        {
                            robotObjectToModify.Limits.LimitSpeed = value;
                        }

                        return robotObjectToModify.MetaObject;
                    });
                }

                // The error entry keyed by this property's name is cleared and the change raised
                // even when nothing was written. The view therefore refreshes after every
                // assignment, including those made by SetObject.
                this.ErrorMessages.Remove(nameof(this.LimitSpeed));
                this.OnPropertyChanged(nameof(this.LimitSpeed));
            }
        }

        /// <summary>
        /// Maximum movement speed, read through and written through the robot object in the same
        /// way as LimitSpeed. The getter rereads the object on every binding refresh.
        /// </summary>
        public double MovementMaxSpeed
        {
            get { return this.Editor?.GetRobotObjectToRead()?.Limits?.MovementMaxSpeed ?? 0.0; }
            set
            {
                var axisGroup = this.Editor?.GetRobotObjectToRead();
                // Equal values skip the write, so retyping the same number causes no project
                // modification.
                if (axisGroup != null && axisGroup.Limits?.MovementMaxSpeed != value)
                {
                    CoDeSysHelper.ModifyObject<IRobotObject>(axisGroup.MetaObject.ProjectHandle, axisGroup.MetaObject.ObjectGuid, robotObjectToModify =>
                    {
                        if (robotObjectToModify != null)
                        {
                            robotObjectToModify.Limits.MovementMaxSpeed = value;
                        }

                        return robotObjectToModify.MetaObject;
                    });
                }

                this.ErrorMessages.Remove(nameof(this.MovementMaxSpeed));
                this.OnPropertyChanged(nameof(this.MovementMaxSpeed));
            }
        }

        /// <summary>
        /// Point-to-point counterpart of MovementMaxSpeed. It is stored in its own Limits field and
        /// written only when it differs from the stored value.
        /// </summary>
        public double MovementMaxSpeedPTP
        {
            get { return this.Editor?.GetRobotObjectToRead()?.Limits?.MovementMaxSpeedPTP ?? 0.0; }
            set
            {
                var axisGroup = this.Editor?.GetRobotObjectToRead();
                if (axisGroup != null && axisGroup.Limits?.MovementMaxSpeedPTP != value)
                {
                    CoDeSysHelper.ModifyObject<IRobotObject>(axisGroup.MetaObject.ProjectHandle, axisGroup.MetaObject.ObjectGuid, robotObjectToModify =>
                    {
                        if (robotObjectToModify != null)
                        {
                            robotObjectToModify.Limits.MovementMaxSpeedPTP = value;
                        }

                        return robotObjectToModify.MetaObject;
                    });
                }

                this.ErrorMessages.Remove(nameof(this.MovementMaxSpeedPTP));
                this.OnPropertyChanged(nameof(this.MovementMaxSpeedPTP));
            }
        }

        /// <summary>
        /// Maximum movement acceleration, following the same compare, modify and notify steps as
        /// the other limits.
        /// </summary>
        public double MovementMaxAcceleration
        {
            get { return this.Editor?.GetRobotObjectToRead()?.Limits?.MovementMaxAcceleration ?? 0.0; }
            set
            {
                var axisGroup = this.Editor?.GetRobotObjectToRead();
                if (axisGroup != null && axisGroup.Limits?.MovementMaxAcceleration != value)
                {
                    CoDeSysHelper.ModifyObject<IRobotObject>(axisGroup.MetaObject.ProjectHandle, axisGroup.MetaObject.ObjectGuid, robotObjectToModify =>
                    {
                        if (robotObjectToModify != null)
                        {
                            robotObjectToModify.Limits.MovementMaxAcceleration = value;
                        }

                        return robotObjectToModify.MetaObject;
                    });
                }

                this.ErrorMessages.Remove(nameof(this.MovementMaxAcceleration));
                this.OnPropertyChanged(nameof(this.MovementMaxAcceleration));
            }
        }

        /// <summary>
        /// Point-to-point variant of the movement acceleration limit, with 0.0 as the fallback when
        /// no robot object can be read.
        /// </summary>
        public double MovementMaxAccelerationPTP
        {
            get { return this.Editor?.GetRobotObjectToRead()?.Limits?.MovementMaxAccelerationPTP ?? 0.0; }
            set
            {
                var axisGroup = this.Editor?.GetRobotObjectToRead();
                if (axisGroup != null && axisGroup.Limits?.MovementMaxAccelerationPTP != value)
                {
                    CoDeSysHelper.ModifyObject<IRobotObject>(axisGroup.MetaObject.ProjectHandle, axisGroup.MetaObject.ObjectGuid, robotObjectToModify =>
                    {
                        if (robotObjectToModify != null)
                        {
                            robotObjectToModify.Limits.MovementMaxAccelerationPTP = value;
                        }

                        return robotObjectToModify.MetaObject;
                    });
                }

                this.ErrorMessages.Remove(nameof(this.MovementMaxAccelerationPTP));
                this.OnPropertyChanged(nameof(this.MovementMaxAccelerationPTP));
            }
        }

        /// <summary>
        /// Maximum movement jerk. As with every limit here, the setter never caches the value, and
        /// the getter returns whatever the robot object holds afterwards.
        /// </summary>
        public double MovementMaxJerk
        {
            get { return this.Editor?.GetRobotObjectToRead()?.Limits?.MovementMaxJerk ?? 0.0; }
            set
            {
                var axisGroup = this.Editor?.GetRobotObjectToRead();
                if (axisGroup != null && axisGroup.Limits?.MovementMaxJerk != value)
                {
                    CoDeSysHelper.ModifyObject<IRobotObject>(axisGroup.MetaObject.ProjectHandle, axisGroup.MetaObject.ObjectGuid, robotObjectToModify =>
                    {
                        if (robotObjectToModify != null)
                        {
                            robotObjectToModify.Limits.MovementMaxJerk = value;
                        }

                        return robotObjectToModify.MetaObject;
                    });
                }

                this.ErrorMessages.Remove(nameof(this.MovementMaxJerk));
                this.OnPropertyChanged(nameof(this.MovementMaxJerk));
            }
        }

        /// <summary>
        /// Point-to-point movement jerk limit, written only through a ModifyObject callback on the
        /// robot object.
        /// </summary>
        public double MovementMaxJerkPTP
        {
            get { return this.Editor?.GetRobotObjectToRead()?.Limits?.MovementMaxJerkPTP ?? 0.0; }
            set
            {
                var axisGroup = this.Editor?.GetRobotObjectToRead();
                if (axisGroup != null && axisGroup.Limits?.MovementMaxJerkPTP != value)
                {
                    CoDeSysHelper.ModifyObject<IRobotObject>(axisGroup.MetaObject.ProjectHandle, axisGroup.MetaObject.ObjectGuid, robotObjectToModify =>
                    {
                        if (robotObjectToModify != null)
                        {
                            robotObjectToModify.Limits.MovementMaxJerkPTP = value;
                        }

                        return robotObjectToModify.MetaObject;
                    });
                }

                this.ErrorMessages.Remove(nameof(this.MovementMaxJerkPTP));
                this.OnPropertyChanged(nameof(this.MovementMaxJerkPTP));
            }
        }

        /// <summary>
        /// Maximum acceleration for repositioning, stored in Limits.RepositioningMaxAcceleration
        /// and read back on each get.
        /// </summary>
        public double RepositioningMaxAcceleration
        {
            get { return this.Editor?.GetRobotObjectToRead()?.Limits?.RepositioningMaxAcceleration ?? 0.0; }
            set
            {
                var axisGroup = this.Editor?.GetRobotObjectToRead();
                if (axisGroup != null && axisGroup.Limits?.RepositioningMaxAcceleration != value)
                {
                    CoDeSysHelper.ModifyObject<IRobotObject>(axisGroup.MetaObject.ProjectHandle, axisGroup.MetaObject.ObjectGuid, robotObjectToModify =>
                    {
                        if (robotObjectToModify != null)
                        {
                            robotObjectToModify.Limits.RepositioningMaxAcceleration = value;
                        }

                        return robotObjectToModify.MetaObject;
                    });
                }

                this.ErrorMessages.Remove(nameof(this.RepositioningMaxAcceleration));
                this.OnPropertyChanged(nameof(this.RepositioningMaxAcceleration));
            }
        }

        /// <summary>
        /// Point-to-point repositioning acceleration. It clears its own error entry on every
        /// assignment, whether or not the value changed.
        /// </summary>
        public double RepositioningMaxAccelerationPTP
        {
            get { return this.Editor?.GetRobotObjectToRead()?.Limits?.RepositioningMaxAccelerationPTP ?? 0.0; }
            set
            {
                var axisGroup = this.Editor?.GetRobotObjectToRead();
                if (axisGroup != null && axisGroup.Limits?.RepositioningMaxAccelerationPTP != value)
                {
                    CoDeSysHelper.ModifyObject<IRobotObject>(axisGroup.MetaObject.ProjectHandle, axisGroup.MetaObject.ObjectGuid, robotObjectToModify =>
                    {
                        if (robotObjectToModify != null)
                        {
                            robotObjectToModify.Limits.RepositioningMaxAccelerationPTP = value;
                        }

                        return robotObjectToModify.MetaObject;
                    });
                }

                this.ErrorMessages.Remove(nameof(this.RepositioningMaxAccelerationPTP));
                this.OnPropertyChanged(nameof(this.RepositioningMaxAccelerationPTP));
            }
        }


        /// <summary>
        /// Maximum jerk for repositioning, following the same read-through and write-through steps
        /// as the other limits.
        /// </summary>
        public double RepositioningMaxJerk
        {
            get { return this.Editor?.GetRobotObjectToRead()?.Limits?.RepositioningMaxJerk ?? 0.0; }
            set
            {
                var axisGroup = this.Editor?.GetRobotObjectToRead();
                if (axisGroup != null && axisGroup.Limits?.RepositioningMaxJerk != value)
                {
                    CoDeSysHelper.ModifyObject<IRobotObject>(axisGroup.MetaObject.ProjectHandle, axisGroup.MetaObject.ObjectGuid, robotObjectToModify =>
                    {
                        if (robotObjectToModify != null)
                        {
                            robotObjectToModify.Limits.RepositioningMaxJerk = value;
                        }

                        return robotObjectToModify.MetaObject;
                    });
                }

                this.ErrorMessages.Remove(nameof(this.RepositioningMaxJerk));
                this.OnPropertyChanged(nameof(this.RepositioningMaxJerk));
            }
        }

        /// <summary>
        /// Point-to-point repositioning jerk, falling back to 0.0 when the editor or robot object
        /// is unavailable.
        /// </summary>
        public double RepositioningMaxJerkPTP
        {
            get { return this.Editor?.GetRobotObjectToRead()?.Limits?.RepositioningMaxJerkPTP ?? 0.0; }
            set
            {
                var axisGroup = this.Editor?.GetRobotObjectToRead();
                if (axisGroup != null && axisGroup.Limits?.RepositioningMaxJerkPTP != value)
                {
                    CoDeSysHelper.ModifyObject<IRobotObject>(axisGroup.MetaObject.ProjectHandle, axisGroup.MetaObject.ObjectGuid, robotObjectToModify =>
                    {
                        if (robotObjectToModify != null)
                        {
                            robotObjectToModify.Limits.RepositioningMaxJerkPTP = value;
                        }

                        return robotObjectToModify.MetaObject;
                    });
                }

                this.ErrorMessages.Remove(nameof(this.RepositioningMaxJerkPTP));
                this.OnPropertyChanged(nameof(this.RepositioningMaxJerkPTP));
            }
        }

        /// <summary>
        /// Maximum repositioning speed. A write happens only when the new value differs from the
        /// one in the robot object.
        /// </summary>
        public double RepositioningMaxSpeed
        {
            get { return this.Editor?.GetRobotObjectToRead()?.Limits?.RepositioningMaxSpeed ?? 0.0; }
            set
            {
                var axisGroup = this.Editor?.GetRobotObjectToRead();
                if (axisGroup != null && axisGroup.Limits?.RepositioningMaxSpeed != value)
                {
                    CoDeSysHelper.ModifyObject<IRobotObject>(axisGroup.MetaObject.ProjectHandle, axisGroup.MetaObject.ObjectGuid, robotObjectToModify =>
                    {
                        if (robotObjectToModify != null)
                        {
                            robotObjectToModify.Limits.RepositioningMaxSpeed = value;
                        }

                        return robotObjectToModify.MetaObject;
                    });
                }

                this.ErrorMessages.Remove(nameof(this.RepositioningMaxSpeed));
                this.OnPropertyChanged(nameof(this.RepositioningMaxSpeed));
            }
        }

        /// <summary>
        /// Point-to-point repositioning speed, written through ModifyObject and announced under its
        /// own property name.
        /// </summary>
        public double RepositioningMaxSpeedPTP
        {
            get { return this.Editor?.GetRobotObjectToRead()?.Limits?.RepositioningMaxSpeedPTP ?? 0.0; }
            set
            {
                var axisGroup = this.Editor?.GetRobotObjectToRead();
                if (axisGroup != null && axisGroup.Limits?.RepositioningMaxSpeedPTP != value)
                {
                    CoDeSysHelper.ModifyObject<IRobotObject>(axisGroup.MetaObject.ProjectHandle, axisGroup.MetaObject.ObjectGuid, robotObjectToModify =>
                    {
                        if (robotObjectToModify != null)
                        {
                            robotObjectToModify.Limits.RepositioningMaxSpeedPTP = value;
                        }

                        return robotObjectToModify.MetaObject;
                    });
                }

                this.ErrorMessages.Remove(nameof(this.RepositioningMaxSpeedPTP));
                this.OnPropertyChanged(nameof(this.RepositioningMaxSpeedPTP));
            }
        }

        /// <summary>
        /// Maximum jogging acceleration, read from and written to the robot object's Limits each
        /// time.
        /// </summary>
        public double JoggingMaxAcceleration
        {
            get { return this.Editor?.GetRobotObjectToRead()?.Limits?.JoggingMaxAcceleration ?? 0.0; }
            set
            {
                var axisGroup = this.Editor?.GetRobotObjectToRead();
                if (axisGroup != null && axisGroup.Limits?.JoggingMaxAcceleration != value)
                {
                    CoDeSysHelper.ModifyObject<IRobotObject>(axisGroup.MetaObject.ProjectHandle, axisGroup.MetaObject.ObjectGuid, robotObjectToModify =>
                    {
                        if (robotObjectToModify != null)
                        {
                            robotObjectToModify.Limits.JoggingMaxAcceleration = value;
                        }

                        return robotObjectToModify.MetaObject;
                    });
                }

                this.ErrorMessages.Remove(nameof(this.JoggingMaxAcceleration));
                this.OnPropertyChanged(nameof(this.JoggingMaxAcceleration));
            }
        }

        /// <summary>
        /// Point-to-point jogging acceleration, with the same compare-before-modify guard as the
        /// other setters.
        /// </summary>
        public double JoggingMaxAccelerationPTP
        {
            get { return this.Editor?.GetRobotObjectToRead()?.Limits?.JoggingMaxAccelerationPTP ?? 0.0; }
            set
            {
                var axisGroup = this.Editor?.GetRobotObjectToRead();
                if (axisGroup != null && axisGroup.Limits?.JoggingMaxAccelerationPTP != value)
                {
                    CoDeSysHelper.ModifyObject<IRobotObject>(axisGroup.MetaObject.ProjectHandle, axisGroup.MetaObject.ObjectGuid, robotObjectToModify =>
                    {
                        if (robotObjectToModify != null)
                        {
                            robotObjectToModify.Limits.JoggingMaxAccelerationPTP = value;
                        }

                        return robotObjectToModify.MetaObject;
                    });
                }

                this.ErrorMessages.Remove(nameof(this.JoggingMaxAccelerationPTP));
                this.OnPropertyChanged(nameof(this.JoggingMaxAccelerationPTP));
            }
        }

        /// <summary>
        /// Maximum jogging jerk. The change notification is raised after any modification
        /// completes.
        /// </summary>
        public double JoggingMaxJerk
        {
            get { return this.Editor?.GetRobotObjectToRead()?.Limits?.JoggingMaxJerk ?? 0.0; }
            set
            {
                var axisGroup = this.Editor?.GetRobotObjectToRead();
                if (axisGroup != null && axisGroup.Limits?.JoggingMaxJerk != value)
                {
                    CoDeSysHelper.ModifyObject<IRobotObject>(axisGroup.MetaObject.ProjectHandle, axisGroup.MetaObject.ObjectGuid, robotObjectToModify =>
                    {
                        if (robotObjectToModify != null)
                        {
                            robotObjectToModify.Limits.JoggingMaxJerk = value;
                        }

                        return robotObjectToModify.MetaObject;
                    });
                }

                this.ErrorMessages.Remove(nameof(this.JoggingMaxJerk));
                this.OnPropertyChanged(nameof(this.JoggingMaxJerk));
            }
        }

        /// <summary>
        /// Point-to-point jogging jerk, stored only in the robot object.
        /// </summary>
        public double JoggingMaxJerkPTP
        {
            get { return this.Editor?.GetRobotObjectToRead()?.Limits?.JoggingMaxJerkPTP ?? 0.0; }
            set
            {
                var axisGroup = this.Editor?.GetRobotObjectToRead();
                if (axisGroup != null && axisGroup.Limits?.JoggingMaxJerkPTP != value)
                {
                    CoDeSysHelper.ModifyObject<IRobotObject>(axisGroup.MetaObject.ProjectHandle, axisGroup.MetaObject.ObjectGuid, robotObjectToModify =>
                    {
                        if (robotObjectToModify != null)
                        {
                            robotObjectToModify.Limits.JoggingMaxJerkPTP = value;
                        }

                        return robotObjectToModify.MetaObject;
                    });
                }

                this.ErrorMessages.Remove(nameof(this.JoggingMaxJerkPTP));
                this.OnPropertyChanged(nameof(this.JoggingMaxJerkPTP));
            }
        }

        /// <summary>
        /// Maximum jogging speed, falling back to 0.0 on read when no robot object can be reached.
        /// </summary>
        public double JoggingMaxSpeed
        {
            get { return this.Editor?.GetRobotObjectToRead()?.Limits?.JoggingMaxSpeed ?? 0.0; }
            set
            {
                var axisGroup = this.Editor?.GetRobotObjectToRead();
                if (axisGroup != null && axisGroup.Limits?.JoggingMaxSpeed != value)
                {
                    CoDeSysHelper.ModifyObject<IRobotObject>(axisGroup.MetaObject.ProjectHandle, axisGroup.MetaObject.ObjectGuid, robotObjectToModify =>
                    {
                        if (robotObjectToModify != null)
                        {
                            robotObjectToModify.Limits.JoggingMaxSpeed = value;
                        }

                        return robotObjectToModify.MetaObject;
                    });
                }

                this.ErrorMessages.Remove(nameof(this.JoggingMaxSpeed));
                this.OnPropertyChanged(nameof(this.JoggingMaxSpeed));
            }
        }

        /// <summary>
        /// Point-to-point jogging speed. This is the last of the floating-point limits that
        /// SetObject assigns.
        /// </summary>
        public double JoggingMaxSpeedPTP
        {
            get { return this.Editor?.GetRobotObjectToRead()?.Limits?.JoggingMaxSpeedPTP ?? 0.0; }
            set
            {
                var axisGroup = this.Editor?.GetRobotObjectToRead();
                if (axisGroup != null && axisGroup.Limits?.JoggingMaxSpeedPTP != value)
                {
                    CoDeSysHelper.ModifyObject<IRobotObject>(axisGroup.MetaObject.ProjectHandle, axisGroup.MetaObject.ObjectGuid, robotObjectToModify =>
                    {
                        if (robotObjectToModify != null)
                        {
                            robotObjectToModify.Limits.JoggingMaxSpeedPTP = value;
                        }

                        return robotObjectToModify.MetaObject;
                    });
                }

                this.ErrorMessages.Remove(nameof(this.JoggingMaxSpeedPTP));
                this.OnPropertyChanged(nameof(this.JoggingMaxSpeedPTP));
            }
        }

        /// <summary>
        /// Integer limit whose getter falls back to 0 instead of 0.0. The setter writes the value
        /// regardless of SupportsEmergencyStopFactor.
        /// </summary>
        public int EmergencyStopFactor
        {
            get { return this.Editor?.GetRobotObjectToRead()?.Limits?.EmergencyStopFactor ?? 0; }
            set
            {
                var axisGroup = this.Editor?.GetRobotObjectToRead();
                if (axisGroup != null && axisGroup.Limits?.EmergencyStopFactor != value)
                {
                    CoDeSysHelper.ModifyObject<IRobotObject>(axisGroup.MetaObject.ProjectHandle, axisGroup.MetaObject.ObjectGuid, robotObjectToModify =>
                    {
                        if (robotObjectToModify != null)
                        {
                            robotObjectToModify.Limits.EmergencyStopFactor = value;
                        }

                        return robotObjectToModify.MetaObject;
                    });
                }

                this.ErrorMessages.Remove(nameof(this.EmergencyStopFactor));
                this.OnPropertyChanged(nameof(this.EmergencyStopFactor));
            }
        }

        /// <summary>
        /// Replacing the whole collection raises a change so bindings switch to the new instance.
        /// Adds and removes inside the collection are announced by the ObservableCollection itself.
        /// </summary>
        public ObservableCollection<ReducedAxisSpeedViewItem> ReducedAxisSpeedViewItems
        {
            get { return this._reducedAxisSpeedItems; }
            set
            {
                this._reducedAxisSpeedItems = value;
                this.OnPropertyChanged(nameof(this.ReducedAxisSpeedViewItems));
            }
        }

        /// <summary>
        /// Keeps ErrorMessages in step with the flag. False adds the not-configured message under
        /// this property's name, and true removes it.
        /// </summary>
        public bool HasMainKinematic
        {
            get { return this._hasMainKinematic; }
            set
            {
                this._hasMainKinematic = value;
                if (!this._hasMainKinematic)
                {
                    // The ContainsKey check keeps repeated false assignments from adding the same
                    // key twice.
                    if (!this.ErrorMessages.ContainsKey(nameof(this.HasMainKinematic)))
                    {
                        this.ErrorMessages.Add(nameof(this.HasMainKinematic), Resources.Error_MainKinematicNotConfigured);
                    }
                }
                else
                {
                    this.ErrorMessages.Remove(nameof(this.HasMainKinematic));
                }

                this.OnPropertyChanged(nameof(this.HasMainKinematic));
            }
        }

        /// <summary>
        /// Bound focus flag that Select sets to true to request focus on the emergency stop factor
        /// field.
        /// </summary>
        public bool IsEmergencyStopFactorFocused
        {
            get { return this._isEmergencyStopFactorFocused; }
            set
            {
                this._isEmergencyStopFactorFocused = value;
                this.OnPropertyChanged(nameof(this.IsEmergencyStopFactorFocused));
            }
        }

        /// <summary>
        /// Bound focus flag that Select sets to true for the limit speed field.
        /// </summary>
        public bool IsLimitSpeedFocused
        {
            get { return this._isLimitSpeedFocused; }
            set
            {
                this._isLimitSpeedFocused = value;
                this.OnPropertyChanged(nameof(this.IsLimitSpeedFocused));
            }
        }

        /// <summary>
        /// Bound focus flag that Select sets to true for the maximum movement speed field.
        /// </summary>
        public bool IsMovementMaxSpeedFocused
        {
            get { return this._isMovementMaxSpeedFocused; }
            set
            {
                this._isMovementMaxSpeedFocused = value;
                this.OnPropertyChanged(nameof(this.IsMovementMaxSpeedFocused));
            }
        }

        /// <summary>
        /// Stores the version without raising a change notification. In every place the version is
        /// set, SupportsEmergencyStopFactor is assigned immediately afterwards, and that property
        /// does notify.
        /// </summary>
        public Version ZalleviaRobotics3Version
        {
            get
            {
                return this._zalleviaRobotics3Version;
            }
            set
            {
                // Equal versions, including two nulls, end the setter early.
                if (this._zalleviaRobotics3Version == value)
                {
                    return;
                }

                this._zalleviaRobotics3Version = value;
            }
        }

        /// <summary>
        /// Raises a change only when the flag actually flips, so repeated version events with the
        /// same result cause no view refresh.
        /// </summary>
        public bool SupportsEmergencyStopFactor
        {
            get
            {
                return this._supportsEmergencyStopFactor;
            }
            set
            {
                if (this._supportsEmergencyStopFactor == value)
                {
                    return;
                }

                this._supportsEmergencyStopFactor = value;
                this.OnPropertyChanged(nameof(this.SupportsEmergencyStopFactor));
            }
        }

        /// <summary>
        /// Runs the version handler once before subscribing, so both version properties are set
        /// from the start, then follows later changes. The subscription lasts until Dispose.
        /// </summary>
        public LimitsTabItemViewModel(RobotEditor editor) : base(editor)
        {
            this.ZalleviaRobotics3VersionChanged(null, EventArgs.Empty);
            LibraryLoader.ZalleviaRobotics3VersionChanged += this.ZalleviaRobotics3VersionChanged;
        }

        /// <summary>
        /// Prefers the version LibraryLoader already holds and calls UpdateZalleviaRobotics3Version
        /// only when it holds none. The sender and arguments are ignored, which is why the
        /// constructor can call it with null.
        /// </summary>
        private void ZalleviaRobotics3VersionChanged(object sender, EventArgs e)
        {
            this.ZalleviaRobotics3Version = LibraryLoader.ZalleviaRobotics3Version ?? LibraryLoader.UpdateZalleviaRobotics3Version();
            // A version at or above the Common threshold sets the flag to true, and one below it
            // sets the flag to false.
            this.SupportsEmergencyStopFactor = this.ZalleviaRobotics3Version >= Common.ZALLEVIA_ROBOTIC_3_LIB_3_5_16_0_VERSION;
        }

        /// <summary>
        /// Loads all limit values through the property setters, so each value that differs from the
        /// robot object's causes its own ModifyObject call. The reduced-axis-speed list is rebuilt
        /// only from non-null settings.
        /// </summary>
        public void SetObject(ILimitSettings limitSettings)
        {
            // The list is cleared in both branches, so with null settings the tab ends up with no
            // reduced-axis-speed items.
            this.ReducedAxisSpeedViewItems?.Clear();
            if (limitSettings == null)
            {
                // Without settings, every limit falls back to its default constant in Common and
                // is written to the robot object if it differs.
                this.LimitSpeed = Common.LIMIT_SPEED_DEFAULT;
                this.MovementMaxSpeed = Common.MOVEMENT_MAX_SPEED_DEFAULT;
                this.MovementMaxSpeedPTP = Common.MOVEMENT_MAX_SPEED_PTP_DEFAULT;
                this.MovementMaxAcceleration = Common.MOVEMENT_MAX_ACCELERATION_DEFAULT;
                this.MovementMaxAccelerationPTP = Common.MOVEMENT_MAX_ACCELERATION_PTP_DEFAULT;
                this.MovementMaxJerk = Common.MOVEMENT_MAX_JERK_DEFAULT;
                this.MovementMaxJerkPTP = Common.MOVEMENT_MAX_JERK_PTP_DEFAULT;
                this.RepositioningMaxSpeed = Common.REPOSITIONING_MAX_SPEED_DEFAULT;
                this.RepositioningMaxSpeedPTP = Common.REPOSITIONING_MAX_SPEED_PTP_DEFAULT;
                this.RepositioningMaxAcceleration = Common.REPOSITIONING_MAX_ACCELERATION_DEFAULT;
                this.RepositioningMaxAccelerationPTP = Common.REPOSITIONING_MAX_ACCELERATION_PTP_DEFAULT;
                this.RepositioningMaxJerk = Common.REPOSITIONING_MAX_JERK_DEFAULT;
                this.RepositioningMaxJerkPTP = Common.REPOSITIONING_MAX_JERK_PTP_DEFAULT;
                this.JoggingMaxSpeed = Common.JOGGING_MAX_SPEED_DEFAULT;
                this.JoggingMaxSpeedPTP = Common.JOGGING_MAX_SPEED_PTP_DEFAULT;
                this.JoggingMaxAcceleration = Common.JOGGING_MAX_ACCELERATION_DEFAULT;
                this.JoggingMaxAccelerationPTP = Common.JOGGING_MAX_ACCELERATION_PTP_DEFAULT;
                this.JoggingMaxJerk = Common.JOGGING_MAX_JERK_DEFAULT;
                this.JoggingMaxJerkPTP = Common.JOGGING_MAX_JERK_PTP_DEFAULT;
                this.EmergencyStopFactor = Common.EMERGENCY_STOP_FACTOR_DEFAULT;

                // In this branch the version comes from LibraryLoader, while the other branch
                // takes it from the settings.
                this.ZalleviaRobotics3Version = LibraryLoader.ZalleviaRobotics3Version ?? LibraryLoader.UpdateZalleviaRobotics3Version();
                this.SupportsEmergencyStopFactor = this.ZalleviaRobotics3Version >= Common.ZALLEVIA_ROBOTIC_3_LIB_3_5_16_0_VERSION;
            }
            else
            {
                this.LimitSpeed = limitSettings.LimitSpeed;
                this.MovementMaxSpeed = limitSettings.MovementMaxSpeed;
                this.MovementMaxSpeedPTP = limitSettings.MovementMaxSpeedPTP;
                this.MovementMaxAcceleration = limitSettings.MovementMaxAcceleration;
                this.MovementMaxAccelerationPTP = limitSettings.MovementMaxAccelerationPTP;
                this.MovementMaxJerk = limitSettings.MovementMaxJerk;
                this.MovementMaxJerkPTP = limitSettings.MovementMaxJerkPTP;
                this.RepositioningMaxSpeed = limitSettings.RepositioningMaxSpeed;
                this.RepositioningMaxSpeedPTP = limitSettings.RepositioningMaxSpeedPTP;
                this.RepositioningMaxAcceleration = limitSettings.RepositioningMaxAcceleration;
                this.RepositioningMaxAccelerationPTP = limitSettings.RepositioningMaxAccelerationPTP;
                this.RepositioningMaxJerk = limitSettings.RepositioningMaxJerk;
                this.RepositioningMaxJerkPTP = limitSettings.RepositioningMaxJerkPTP;
                this.JoggingMaxSpeed = limitSettings.JoggingMaxSpeed;
                this.JoggingMaxSpeedPTP = limitSettings.JoggingMaxSpeedPTP;
                this.JoggingMaxAcceleration = limitSettings.JoggingMaxAcceleration;
                this.JoggingMaxAccelerationPTP = limitSettings.JoggingMaxAccelerationPTP;
                this.JoggingMaxJerk = limitSettings.JoggingMaxJerk;
                this.JoggingMaxJerkPTP = limitSettings.JoggingMaxJerkPTP;
                this.EmergencyStopFactor = limitSettings.EmergencyStopFactor;

                // Here the settings' own version decides support, so the flag reflects the
                // settings object rather than the loaded library until the next version event.
                this.ZalleviaRobotics3Version = limitSettings.ZalleviaRobotics3Version;
                this.SupportsEmergencyStopFactor = limitSettings.ZalleviaRobotics3Version >= Common.ZALLEVIA_ROBOTIC_3_LIB_3_5_16_0_VERSION;

                // Each saved entry, main or wrist, becomes one view item in its saved order.
                foreach (var item in limitSettings.ReducedAxisSpeed)
                {
                    this.ReducedAxisSpeedViewItems?.Add(new ReducedAxisSpeedViewItem(this.Editor, item));
                }
            }
        }

        /// <summary>
        /// Brings the main-kinematic part of the reduced-axis-speed list into line with the axes of
        /// the main kinematic function block, keeping saved values by axis name. It then writes the
        /// result back to the object the editor modifies.
        /// </summary>
        public void ReloadReducedAxisSpeedSettingsMainKinematic()
        {
            // Nothing changes when the editor has no main kinematic or its function block cannot
            // be resolved.
            if (this.Editor?.GetMainKinematics(false) == null)
            {
                return;
            }

            var kinematic = this.Editor.GetMainKinematicFB();
            if (kinematic == null)
            {
                return;
            }

            // Only non-wrist entries are taken from the stored robot object. The result is null
            // when the editor, the object or Limits is missing.
            var savedSettings = this.Editor?.GetRobotObjectToRead()?.Limits?.ReducedAxisSpeed.Where(item => !item.IsEulerWrist).ToList();
            if (savedSettings != null)
            {
                // Skips the rebuild when the view list and the kinematic both list exactly the
                // saved axis names in the same order. The first test covers all view items, so any
                // wrist item in the list makes it fail and the rebuild runs.
                if (this.ReducedAxisSpeedViewItems.Select(i => i.AxisName).SequenceEqual(savedSettings.Select(i => i.AxisName))
                        && kinematic.AxisNames.SequenceEqual(savedSettings.Select(i => i.AxisName)))
                {
                    return;
                }
            }

            // ToList takes a snapshot so items can be removed from the collection while iterating
            // over it.
            foreach (var viewItem in this.ReducedAxisSpeedViewItems.Where(item => !item.IsEulerWrist).ToList())
            {
                this.ReducedAxisSpeedViewItems.Remove(viewItem);
            }

            // Example: axes A1, A2 and A3, with saved values A1 = 50 and A2 = 70, give view items
            // A1 = 50, A2 = 70 and A3 = REDUCED_AXISSPEED_DEFAULT. They are appended after any
            // wrist items still in the list.
            foreach (var axisName in kinematic.AxisNames)
            {
                ReducedAxisSpeedSettings item = new ReducedAxisSpeedSettings()
                {
                    AxisName = axisName,
                    Value = savedSettings?.FirstOrDefault(itemValue => itemValue.AxisName == axisName)?.Value ?? Common.REDUCED_AXISSPEED_DEFAULT
                };

                this.ReducedAxisSpeedViewItems?.Add(new ReducedAxisSpeedViewItem(this.Editor, item));
            }

            if (this.Editor == null)
            {
                return;
            }

            // The saved non-wrist entries are replaced wholesale by entries copied from the
            // rebuilt view items, and wrist entries stay as they are.
            var robotObject = this.Editor.GetRobotObjectToModifyByEditor();
            robotObject?.Limits?.ReducedAxisSpeed?.RemoveAll(item => !item.IsEulerWrist);
            foreach (var viewItem in this.ReducedAxisSpeedViewItems?.Where(item => !item.IsEulerWrist))
            {
                ReducedAxisSpeedSettings item = new ReducedAxisSpeedSettings()
                {
                    AxisName = viewItem.AxisName,
                    IsEulerWrist = viewItem.IsEulerWrist,
                    Value = viewItem?.Value ?? Common.REDUCED_AXISSPEED_DEFAULT
                };

                robotObject?.Limits?.ReducedAxisSpeed?.Add(item);
            }
        }

        /// <summary>
        /// Mirror of the main-kinematic reload for the wrist entries, which are selected by
        /// IsEulerWrist and always created with that flag set.
        /// </summary>
        public void ReloadReducedAxisSpeedSettingsToolKinematic()
        {
            // With no tool kinematic, wrist entries are removed from the modifiable robot object,
            // and the wrist view items stay in the list.
            if (this.Editor?.GetToolKinematics(false) == null)
            {
                this.Editor.GetRobotObjectToModifyByEditor()?.Limits?.ReducedAxisSpeed?.RemoveAll(item => item.IsEulerWrist);
                return;
            }

            var kinematic = this.Editor.GetToolKinematicFB();
            if (kinematic == null)
            {
                return;
            }

            // Only wrist entries are taken from the stored robot object for comparison and value
            // lookup.
            var savedSettings = this.Editor?.GetRobotObjectToRead()?.Limits?.ReducedAxisSpeed.Where(item => item.IsEulerWrist).ToList();
            if (savedSettings != null)
            {
                // This test succeeds only when the view list holds nothing but the saved wrist
                // names in order. Any main-kinematic items in the list therefore force a rebuild.
                if (this.ReducedAxisSpeedViewItems.Select(i => i.AxisName).SequenceEqual(savedSettings.Select(i => i.AxisName))
                        && kinematic.AxisNames.SequenceEqual(savedSettings.Select(i => i.AxisName)))
                {
                    return;
                }
            }

            foreach (var viewItem in this.ReducedAxisSpeedViewItems.Where(item => item.IsEulerWrist).ToList())
            {
                this.ReducedAxisSpeedViewItems.Remove(viewItem);
            }

            // New items carry IsEulerWrist = true, so later reloads of either kind can tell them
            // apart. Missing saved values fall back to REDUCED_AXISSPEED_DEFAULT.
            foreach (var axisName in kinematic.AxisNames)
            {
                ReducedAxisSpeedSettings item = new ReducedAxisSpeedSettings()
                {
                    AxisName = axisName,
                    IsEulerWrist = true,
                    Value = savedSettings?.FirstOrDefault(itemValue => itemValue.AxisName == axisName)?.Value ?? Common.REDUCED_AXISSPEED_DEFAULT
                };

                this.ReducedAxisSpeedViewItems?.Add(new ReducedAxisSpeedViewItem(this.Editor, item));
            }

            if (this.Editor == null)
            {
                return;
            }

            // The wrist entries in the modifiable robot object are replaced by copies of the wrist
            // view items, and main entries are left untouched.
            var robotObject = this.Editor.GetRobotObjectToModifyByEditor();
            robotObject?.Limits?.ReducedAxisSpeed?.RemoveAll(item => item.IsEulerWrist);
            foreach (var viewItem in this.ReducedAxisSpeedViewItems?.Where(item => item.IsEulerWrist))
            {
                ReducedAxisSpeedSettings item = new ReducedAxisSpeedSettings()
                {
                    AxisName = viewItem.AxisName,
                    IsEulerWrist = viewItem.IsEulerWrist,
                    Value = viewItem?.Value ?? Common.REDUCED_AXISSPEED_DEFAULT
                };

                robotObject?.Limits?.ReducedAxisSpeed?.Add(item);
            }
        }

        /// <summary>
        /// Maps a position code to one of the tab's fields and raises that field's focus flag. It
        /// returns whether the code belongs to this tab.
        /// </summary>
        public bool Select(long position)
        {
            try
            {
                // Casting a long to the enum does not fail on its own. Values with no matching
                // case fall to default and return false.
                switch ((RobotPositionInfo)position)
                {
                    case RobotPositionInfo.RobotLimitSpeedSetting:
                        this.IsLimitSpeedFocused = true;
                        return true;
                    case RobotPositionInfo.MovementMaximumSpeedSetting:
                        this.IsMovementMaxSpeedFocused = true;
                        return true;
                    // Recognised as belonging to this tab, but it sets no focus flag.
                    case RobotPositionInfo.ReducedSpeedPercentage:
                        return true;
                    case RobotPositionInfo.StopCategory1RampDurationFactor:
                        this.IsEmergencyStopFactorFocused = true;
                        return true;
                    default:
                        return false;
                }
            }
            catch
            {
                // Any exception raised while setting a flag, including one from a change handler,
                // is reported as false.
                return false;
            }
        }

        /// <summary>
        /// Removes the handler added in the constructor, so LibraryLoader version changes no longer
        /// call into this instance.
        /// </summary>
        public void Dispose()
        {
            LibraryLoader.ZalleviaRobotics3VersionChanged -= this.ZalleviaRobotics3VersionChanged;
        }
    }
}
