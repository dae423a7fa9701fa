/*
 * Stores the robot's base offset as three translations and three rotations and renders them as one
 * line of structured-text code that assigns the MCSOffset structure. The six properties are
 * persisted through the platform's serialization attributes and start from defaults defined in
 * Common.
 */
namespace Zallevia.Robotics.Robot.ConfigurationTabs.BaseTab
{
    using _3S.CoDeSys.Core;
    using _3S.CoDeSys.Core.Components;
    using _3S.CoDeSys.Core.Objects;

    /// <summary>
    /// Holds base settings data.  <see cref="GenericObject2"/>
    /// </summary>
    [TypeGuid("{96467F77-A8AF-4F18-8213-7AEAFCC7BCD4}")]
    [StorageVersion("1.2.0.0")]
    public class BaseSettings : GenericObject2, IBaseSettings
    {
        #region IBaseSettings Members and Methods

        /// <summary>
        /// The placeholders are filled in array order, so A takes RotateZ, B takes RotateY and C
        /// takes RotateZStroke. The line starts with a tab and has no terminating semicolon.
        /// </summary>
        public string ToGVLCode()
        {
            return Common.FormatPlcSTCodeIgnoreCulture(
                "\tMCSOffset := (X := {0}, Y := {1}, Z := {2}, A := {3}, B := {4}, C := {5})",
                new object[] { TranslateX, TranslateY, TranslateZ, RotateZ, RotateY, RotateZStroke });
        }

        #endregion IBaseSettings Members and Methods

        #region Properties

        /// <summary>
        /// The serialization key matches the property name. Each of the six properties carries the
        /// same storage version and deep duplication, and a new object starts from its Common
        /// default.
        /// </summary>
        [DefaultSerialization("TranslateX")]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Deep)]
        public double TranslateX { get; set; } = Common.TRANSLATE_X_DEFAULT;

        [DefaultSerialization("TranslateY")]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Deep)]
        public double TranslateY { get; set; } = Common.TRANSLATE_Y_DEFAULT;

        [DefaultSerialization("TranslateZ")]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Deep)]
        public double TranslateZ { get; set; } = Common.TRANSLATE_Z_DEFAULT;

        [DefaultSerialization("RotateZ")]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Deep)]
        public double RotateZ { get; set; } = Common.ROTATE_Z_DEFAULT;

        [DefaultSerialization("RotateY")]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Deep)]
        public double RotateY { get; set; } = Common.ROTATE_Y_DEFAULT;

        [DefaultSerialization("RotateZStroke")]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Deep)]
        public double RotateZStroke { get; set; } = Common.ROTATE_Z_STROKE_DEFAULT;

        #endregion Properties
    }
}
