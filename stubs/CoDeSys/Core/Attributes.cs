// Stand-in for CODESYS: storage attributes of persistent object members (namespace _3S.CoDeSys.Core).
using System;

namespace _3S.CoDeSys.Core
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Struct)]
    public sealed class StorageVersionAttribute : Attribute
    {
        public StorageVersionAttribute(string version) { Version = version; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class StorageDefaultValueAttribute : Attribute
    {
        public StorageDefaultValueAttribute(object value) { Value = value; }
        public object Value { get; }
    }
}
