// Stand-in for CODESYS: the application object (the program of a PLC device).
using System;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.DeviceObject;
using _3S.CoDeSys.HostObjects;

namespace _3S.CoDeSys.ApplicationObject
{
    public interface IApplicationObject : IObject
    {
    }

    public class ApplicationObject : HostObject, IApplicationObject
    {
        public override bool AcceptsParentObject(IObject parentObject) => parentObject is IDeviceObject || parentObject is IApplicationObject;
        public override bool AcceptsChildObject(Type childObjectType) => !typeof(IDeviceObject).IsAssignableFrom(childObjectType);
        public override bool CheckName(string stName) => IsIdentifier(stName);
    }
}
