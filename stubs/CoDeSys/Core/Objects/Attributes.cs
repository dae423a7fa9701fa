// Stand-in for CODESYS: serialization and duplication attributes of persistent object members.
using System;

namespace _3S.CoDeSys.Core.Objects
{
    public enum DuplicationMethod
    {
        Reference,
        Copy,
        Deep,
        DeepCopyAllValues,
        New
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class DefaultSerializationAttribute : Attribute
    {
        public DefaultSerializationAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class DefaultDuplicationAttribute : Attribute
    {
        public DefaultDuplicationAttribute(DuplicationMethod method) { Method = method; }
        public DuplicationMethod Method { get; }
    }
}
