/*
 * Holds the Cartesian motion limits of a robot configuration as persisted properties and turns
 * them into the text of a SpeedConfiguration structure initializer, followed by an OrientationMode
 * assignment and, optionally, a RepositionMode assignment. ToGVLCode writes three data sets
 * through AppendLimitSettings in a fixed order, then the stop factor, the reduced Cartesian speed
 * and the per-axis reduced speeds, and finally the mode fields. Which fields appear depends on the
 * library version reported by LibraryLoader and on the contents of ReducedAxisSpeed and
 * RepositionMode. ToolSettings is stored alongside these values but is not written by ToGVLCode.
 */
using Zallevia.Robotics.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.DeviceObject;
using _3S.CoDeSys.Utilities;
using System.ComponentModel.Design;
using System.Windows;
using _3S.CoDeSys.Engine;
using Zallevia.Robotics.Robot.ConfigurationTabs.LimitsTab;
using Zallevia.Robotics.Robot.ConfigurationTabs.WristTab;

namespace Zallevia.Robotics.Robot.ConfigurationTabs.LimitsTab
{
    /// <summary>
    /// The type GUID and storage version identify this object to the persistence framework, and
    /// every property below carries the same storage version, 1.2.0.0.
    /// </summary>
    [TypeGuid("{52BCEA83-94E9-43BF-B612-12F4CBD9D332}")]
    [StorageVersion("1.2.0.0")]
    public class LimitSettings : GenericObject2, ILimitSettings
    {
        /// <summary>
        /// Reads the cached library version and calls UpdateZalleviaRobotics3Version only when the
        /// cache is null; the property is evaluated again on each access, so ToGVLCode sees
        /// whatever the loader holds when the code is generated.
        /// </summary>
        public Version ZalleviaRobotics3Version => LibraryLoader.ZalleviaRobotics3Version ?? LibraryLoader.UpdateZalleviaRobotics3Version();

        /// <summary>
        /// Returns the assignments as one string with no semicolon or newline after the last field.
        /// Up to lrReducedCartesianSpeed, every entry ends with its own comma because another entry
        /// always follows it; after that, each optional field begins with its comma instead, so a
        /// dropped field leaves no dangling separator. With LimitSpeed 250, an empty
        /// ReducedAxisSpeed and RepositionMode None, the text ends with lrReducedCartesianSpeed :=
        /// 250, a newline, a tab and a closing parenthesis, then ,\tOrientationMode :=
        /// SM3_Robotics.SMC_ORIENTATION_MODE.Axis.
        /// </summary>
        public string ToGVLCode()
        {
            StringBuilder strBuilder = new StringBuilder();

            // Opens the SpeedConfiguration parenthesis that the tab and closing parenthesis near
            // the end close; each data set below nests its own parentheses inside it.
            strBuilder.AppendLine("\tSpeedConfiguration := (");
            strBuilder.Append("\t\tstDefaultDataSet := (\n");
            AppendLimitSettings(strBuilder, MovementMaxSpeed, MovementMaxAcceleration, MovementMaxJerk, MovementMaxSpeedPTP, MovementMaxAccelerationPTP, MovementMaxJerkPTP);

            strBuilder.Append("\t\tstJogDataSet := (\n");
            // The Jogging properties feed stJogDataSet and the Repositioning properties feed
            // stRepositionLimits; all six parameters are doubles, so passing the argument groups
            // in the wrong order would exchange data sets without any compile error.
            AppendLimitSettings(strBuilder, JoggingMaxSpeed, JoggingMaxAcceleration, JoggingMaxJerk, JoggingMaxSpeedPTP, JoggingMaxAccelerationPTP, JoggingMaxJerkPTP);

            strBuilder.Append("\t\tstRepositionLimits := (\n");
            AppendLimitSettings(strBuilder, RepositioningMaxSpeed, RepositioningMaxAcceleration, RepositioningMaxJerk, RepositioningMaxSpeedPTP, RepositioningMaxAccelerationPTP, RepositioningMaxJerkPTP);

            // lrProgramStopFactor is only emitted when the loaded library is at least the version
            // in ZALLEVIA_ROBOTIC_3_LIB_3_5_16_0_VERSION. It keeps its trailing comma because
            // lrReducedCartesianSpeed always follows it.
            if (ZalleviaRobotics3Version >= Common.ZALLEVIA_ROBOTIC_3_LIB_3_5_16_0_VERSION)
            {
                // EmergencyStopFactor is an int, so lrProgramStopFactor is always written as a
                // whole number.
                strBuilder.Append(Common.FormatPlcSTCodeIgnoreCulture("\t\tlrProgramStopFactor := {0},\n", EmergencyStopFactor));
            }

            // LimitSpeed is written under the name lrReducedCartesianSpeed and ends without a
            // comma, because it is the last field that is always present; the per-axis list adds
            // its own leading comma.
            strBuilder.Append(Common.FormatPlcSTCodeIgnoreCulture("\t\tlrReducedCartesianSpeed := {0}\n", LimitSpeed));
            // An empty list leaves out alrReducedAxisSpeed entirely rather than writing an empty
            // array.
            if (ReducedAxisSpeed.Count >= 1)
            {
                // The comma starts the line after lrReducedCartesianSpeed, which was written
                // without one, and the array opens on the same line as its first value.
                strBuilder.Append(",\t\talrReducedAxisSpeed := [");
                foreach (var reducedAxisSpeedDataItem in ReducedAxisSpeed)
                {
                    // Only each item's Value is written, so the array order follows the list
                    // order.
                    strBuilder.Append(Common.FormatPlcSTCodeIgnoreCulture("{0}", reducedAxisSpeedDataItem.Value));
                    // The item whose IndexOf position equals the last index closes the array with
                    // a bracket and a newline, and every other item is followed by a comma; values
                    // 30, 40 and 50 yield 30,40,50] on one line.
                    strBuilder.Append(ReducedAxisSpeed.IndexOf(reducedAxisSpeedDataItem) == ReducedAxisSpeed.Count - 1 ? "]\n" : ",");
                }
            }

            // Closes the SpeedConfiguration parenthesis opened at the start, so the mode fields
            // that follow sit beside the structure, not inside it.
            strBuilder.Append("\t)");
            // OrientationMode is a string appended verbatim after the enum type prefix, and its
            // text is not checked against the enum here; its default is the name of
            // OrientationModeType.Axis.
            strBuilder.AppendFormat(",\tOrientationMode := SM3_Robotics.SMC_ORIENTATION_MODE.{0}", OrientationMode);
            // RepositionMode is stored as the enum's invariant name. Null, empty or None omits the
            // field entirely. Any other value that is not exactly the PTP name is written as
            // repos_mode_lin, so an unknown string falls back to linear.
            if (!string.IsNullOrEmpty(RepositionMode) && RepositionMode != Common.RepositionModeType.None.ToString())
            {
                strBuilder.AppendFormat(",\tRepositionMode := FR_REPOS_MODE.repos_mode_{0}", RepositionMode == Common.RepositionModeType.PTP.ToString() ? "ptp" : "lin");
            }

            return strBuilder.ToString();
        }

        /// <summary>
        /// Writes the body of one data set as two lines. The caller writes the opening name := (
        /// line, and this helper writes the matching closing parenthesis and a comma on the second
        /// line. That comma relies on another field always following, at minimum
        /// lrReducedCartesianSpeed.
        /// </summary>
        private void AppendLimitSettings(StringBuilder sb, double maxSpeed, double maxAcceleration, double maxJerk, double maxSpeedPTP, double maxAccelerationPTP, double maxJerkPTP)
        {
            // Speed, acceleration and jerk share the first line; the three PTP values are written
            // as the lrPtp...Factor fields on the next.
            sb.Append(Common.FormatPlcSTCodeIgnoreCulture("\t\t\tlrSpeed := {0}, lrAcceleration := {1}, lrJerk := {2},\n", maxSpeed, maxAcceleration, maxJerk));
            sb.Append(Common.FormatPlcSTCodeIgnoreCulture("\t\t\tlrPtpSpeedFactor := {0}, lrPtpAccelerationFactor := {1}, lrPtpJerkFactor := {2}),\n", maxSpeedPTP, maxAccelerationPTP, maxJerkPTP));
        }

        /// <summary>
        /// Each property below is persisted under the key named in DefaultSerialization and starts
        /// from its matching Common default, so an object that has never been edited still yields
        /// every field.
        /// </summary>
        [DefaultSerialization("LimitSpeed"), StorageVersion("1.2.0.0"), StorageDefaultValue(null), DefaultDuplication(DuplicationMethod.Reference)]
        public double LimitSpeed { get; set; } = Common.LIMIT_SPEED_DEFAULT;

        #region Movement
        /* Cartesian Limit for movement values */

        [DefaultSerialization("MovementMaxSpeed"), StorageVersion("1.2.0.0"), StorageDefaultValue(null), DefaultDuplication(DuplicationMethod.Reference)]
        public double MovementMaxSpeed { get; set; } = Common.MOVEMENT_MAX_SPEED_DEFAULT;

        /// <summary>
        /// The movement PTP values become the lrPtp...Factor fields of stDefaultDataSet.
        /// </summary>
        [DefaultSerialization("MovementMaxSpeedPTP"), StorageVersion("1.2.0.0"), StorageDefaultValue(null), DefaultDuplication(DuplicationMethod.Reference)]
        public double MovementMaxSpeedPTP { get; set; } = Common.MOVEMENT_MAX_SPEED_PTP_DEFAULT;

        [DefaultSerialization("MovementMaxAcceleration"), StorageVersion("1.2.0.0"), StorageDefaultValue(null), DefaultDuplication(DuplicationMethod.Reference)]
        public double MovementMaxAcceleration { get; set; } = Common.MOVEMENT_MAX_ACCELERATION_DEFAULT;

        [DefaultSerialization("MovementMaxAccelerationPTP"), StorageVersion("1.2.0.0"), StorageDefaultValue(null), DefaultDuplication(DuplicationMethod.Reference)]
        public double MovementMaxAccelerationPTP { get; set; } = Common.MOVEMENT_MAX_ACCELERATION_PTP_DEFAULT;

        [DefaultSerialization("MovementMaxJerk"), StorageVersion("1.2.0.0"), StorageDefaultValue(null), DefaultDuplication(DuplicationMethod.Reference)]
        public double MovementMaxJerk { get; set; } = Common.MOVEMENT_MAX_JERK_DEFAULT;

        [DefaultSerialization("MovementMaxJerkPTP"), StorageVersion("1.2.0.0"), StorageDefaultValue(null), DefaultDuplication(DuplicationMethod.Reference)]
        public double MovementMaxJerkPTP { get; set; } = Common.MOVEMENT_MAX_JERK_PTP_DEFAULT;

        #endregion

        /* Cartesian Limit for repositioning values */
        #region Repositioning
        [DefaultSerialization("RepositioningMaxSpeed"), StorageVersion("1.2.0.0"), StorageDefaultValue(null), DefaultDuplication(DuplicationMethod.Reference)]
        public double RepositioningMaxSpeed { get; set; } = Common.REPOSITIONING_MAX_SPEED_DEFAULT;

        /// <summary>
        /// Repositioning values are written into stRepositionLimits, with the PTP ones as its
        /// factor fields.
        /// </summary>
        [DefaultSerialization("RepositioningMaxSpeedPTP"), StorageVersion("1.2.0.0"), StorageDefaultValue(null), DefaultDuplication(DuplicationMethod.Reference)]
        public double RepositioningMaxSpeedPTP { get; set; } = Common.REPOSITIONING_MAX_SPEED_PTP_DEFAULT;

        [DefaultSerialization("RepositioningMaxAcceleration"), StorageVersion("1.2.0.0"), StorageDefaultValue(null), DefaultDuplication(DuplicationMethod.Reference)]
        public double RepositioningMaxAcceleration { get; set; } = Common.REPOSITIONING_MAX_ACCELERATION_DEFAULT;

        [DefaultSerialization("RepositioningMaxAccelerationPTP"), StorageVersion("1.2.0.0"), StorageDefaultValue(null), DefaultDuplication(DuplicationMethod.Reference)]
        public double RepositioningMaxAccelerationPTP { get; set; } = Common.REPOSITIONING_MAX_ACCELERATION_PTP_DEFAULT;

        [DefaultSerialization("RepositioningMaxJerk"), StorageVersion("1.2.0.0"), StorageDefaultValue(null), DefaultDuplication(DuplicationMethod.Reference)]
        public double RepositioningMaxJerk { get; set; } = Common.REPOSITIONING_MAX_JERK_DEFAULT;

        [DefaultSerialization("RepositioningMaxJerkPTP"), StorageVersion("1.2.0.0"), StorageDefaultValue(null), DefaultDuplication(DuplicationMethod.Reference)]
        public double RepositioningMaxJerkPTP { get; set; } = Common.REPOSITIONING_MAX_JERK_PTP_DEFAULT;
        #endregion

        /* Cartesian Limit for Jogging values */
        #region Jogging
        [DefaultSerialization("JoggingMaxSpeed"), StorageVersion("1.2.0.0"), StorageDefaultValue(null), DefaultDuplication(DuplicationMethod.Reference)]
        public double JoggingMaxSpeed { get; set; } = Common.JOGGING_MAX_SPEED_DEFAULT;

        /// <summary>
        /// Jogging values are written into stJogDataSet, with the PTP ones as its factor fields.
        /// </summary>
        [DefaultSerialization("JoggingMaxSpeedPTP"), StorageVersion("1.2.0.0"), StorageDefaultValue(null), DefaultDuplication(DuplicationMethod.Reference)]
        public double JoggingMaxSpeedPTP { get; set; } = Common.JOGGING_MAX_SPEED_PTP_DEFAULT;

        [DefaultSerialization("JoggingMaxAcceleration"), StorageVersion("1.2.0.0"), StorageDefaultValue(null), DefaultDuplication(DuplicationMethod.Reference)]
        public double JoggingMaxAcceleration { get; set; } = Common.JOGGING_MAX_ACCELERATION_DEFAULT;

        [DefaultSerialization("JoggingMaxAccelerationPTP"), StorageVersion("1.2.0.0"), StorageDefaultValue(null), DefaultDuplication(DuplicationMethod.Reference)]
        public double JoggingMaxAccelerationPTP { get; set; } = Common.JOGGING_MAX_ACCELERATION_PTP_DEFAULT;

        [DefaultSerialization("JoggingMaxJerk"), StorageVersion("1.2.0.0"), StorageDefaultValue(null), DefaultDuplication(DuplicationMethod.Reference)]
        public double JoggingMaxJerk { get; set; } = Common.JOGGING_MAX_JERK_DEFAULT;

        [DefaultSerialization("JoggingMaxJerkPTP"), StorageVersion("1.2.0.0"), StorageDefaultValue(null), DefaultDuplication(DuplicationMethod.Reference)]
        public double JoggingMaxJerkPTP { get; set; } = Common.JOGGING_MAX_JERK_PTP_DEFAULT;
        #endregion

        /* Emergency Limit values */
        [DefaultSerialization("EmergencyStopFactor"), StorageVersion("1.2.0.0"), StorageDefaultValue(null), DefaultDuplication(DuplicationMethod.Reference)]
        public int EmergencyStopFactor { get; set; } = Common.EMERGENCY_STOP_FACTOR_DEFAULT;

        /* Reduced Axis Speed values */
        [DefaultSerialization("ReducedAxisSpeed"), StorageVersion("1.2.0.0"), StorageDefaultValue(null), DefaultDuplication(DuplicationMethod.Reference)]
        public List<IReducedAxisSpeedSettings> ReducedAxisSpeed { get; set; } = new List<IReducedAxisSpeedSettings>();

        /* Orientation mode  */
        [DefaultSerialization("OrientationMode"), StorageVersion("1.2.0.0"), StorageDefaultValue(""), DefaultDuplication(DuplicationMethod.Reference)]
        public string OrientationMode { get; set; } = Common.OrientationModeType.Axis.ToString();

        /* Reposition mode  */
        [DefaultSerialization("RepositionMode"), StorageVersion("1.2.0.0"), StorageDefaultValue(""), DefaultDuplication(DuplicationMethod.Reference)]
        public string RepositionMode { get; set; } = Common.RepositionModeType.None.ToString();

        /* Tool Settings */
        [DefaultSerialization("ToolSettings"), StorageVersion("1.2.0.0"), StorageDefaultValue(null), DefaultDuplication(DuplicationMethod.Reference)]
        public IToolSettings ToolSettings { get; set; } = new WristTab.ToolSettings();
    }
}
