using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;

namespace Zallevia.Robotics.Robot.ConfigurationTabs.WristTab
{
    [TypeGuid("{53523C04-5468-401A-BA08-6B690282B240}")]
    [StorageVersion("1.2.0.0")]
    public class ToolSettings : GenericObject2, IToolSettings
    {
        public int HandAxesCount { get; set; }

        [DefaultSerialization("OffsetC")]
        [StorageVersion("1.2.0.0"), StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Deep)]
        public double OffsetC { get; set; }

        [DefaultSerialization("OffsetX")]
        [StorageVersion("1.2.0.0"), StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Deep)]
        public double OffsetX { get; set; }

        [DefaultSerialization("OffsetY")]
        [StorageVersion("1.2.0.0"), StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Deep)]
        public double OffsetY { get; set; }

        /// <summary>
        /// OffsetZ is stored under the serialization name "Offset" rather than under its own
        /// property name.
        /// </summary>
        [DefaultSerialization("Offset")]
        [StorageVersion("1.2.0.0"), StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Deep)]
        public double OffsetZ { get; set; }
    }
}
