// Stand-in for CODESYS: the identification (type, id, version) of a device.
namespace _3S.CoDeSys.DeviceIdentification
{
    public class DeviceIdent : _3S.CoDeSys.DeviceObject.IDeviceIdentification
    {
        public DeviceIdent(int type, string id, string version)
        {
            Type = type;
            Id = id ?? "";
            Version = version ?? "";
        }

        public int Type { get; }
        public string Id { get; }
        public string Version { get; }
    }
}
