// Stand-in for CODESYS: device objects (PLC and fieldbus devices) with their identification and bus task.
using System;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.HostObjects;

namespace _3S.CoDeSys.DeviceObject
{
    public interface IDeviceIdentification
    {
        int Type { get; }
        string Id { get; }
        string Version { get; }
    }

    public interface IDeviceObject : IObject
    {
        IDeviceIdentification DeviceIdentification { get; }
    }

    public interface IDeviceObject16 : IDeviceObject
    {
        /// <summary>The task that drives the bus of this (fieldbus master) device; Guid.Empty when none is set.</summary>
        Guid GetBusTask(out long lTaskId);
    }

    /// <summary>A device of the project tree: a PLC at top level, or a fieldbus device below it.</summary>
    public class DeviceObject : HostObject, IDeviceObject16
    {
        [DefaultSerialization("Identification")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private IDeviceIdentification _identification;

        public DeviceObject() : this(new global::_3S.CoDeSys.DeviceIdentification.DeviceIdent(0, "", "")) { }

        public DeviceObject(IDeviceIdentification identification)
        {
            _identification = identification ?? throw new ArgumentNullException(nameof(identification));
        }

        public DeviceObject(int type, string id, string version = "3.5.17.0") : this(new global::_3S.CoDeSys.DeviceIdentification.DeviceIdent(type, id, version)) { }

        public IDeviceIdentification DeviceIdentification => _identification;

        /// <summary>Number of processor cores of the target (more than one: a multicore target).</summary>
        [DefaultSerialization("Cores")]
        public int Cores { get; set; } = 1;

        /// <summary>The task chosen as bus cycle task of this device.</summary>
        [DefaultSerialization("BusTask")]
        public Guid BusTaskGuid { get; set; }

        public Guid GetBusTask(out long lTaskId)
        {
            lTaskId = BusTaskGuid == Guid.Empty ? -1 : BitConverter.ToInt64(BusTaskGuid.ToByteArray(), 0);
            return BusTaskGuid;
        }

        public override bool AcceptsTopLevel(int projectHandle) => true;
        public override bool AcceptsParentObject(IObject parentObject) => parentObject is IDeviceObject;
        public override bool AcceptsChildObject(Type childObjectType) => true;
    }
}
