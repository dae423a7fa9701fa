using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;

namespace Zallevia.Robotics.Robot.ConfigurationTabs.LimitsTab
{
    /// <summary>
    /// The TypeGuid and storage keys identify the persisted data, so renaming them breaks loading
    /// of existing projects.
    /// </summary>
    [TypeGuid("{C2BD00FC-9A50-42C5-B9D7-ED8BF3DBCC05}")]
    [StorageVersion("1.2.0.0")]
    public class ReducedAxisSpeedSettings : GenericObject2, IReducedAxisSpeedSettings
    {
        [DefaultSerialization("AxisName")]
        [StorageVersion("1.2.0.0"), StorageDefaultValue("")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        public string AxisName { get; set; }

        [DefaultSerialization("IsEulerWrist")]
        [StorageVersion("1.2.0.0"), StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Deep)]
        public bool IsEulerWrist { get; set; }

        [DefaultSerialization("Value")]
        [StorageVersion("1.2.0.0"), StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Deep)]
        public double Value { get; set; } = Common.REDUCED_AXISSPEED_DEFAULT;
    }
}
