// Stand-in for CODESYS: the implementation part of a POU (the body in one of the IEC languages).
using _3S.CoDeSys.Core.Objects;

namespace _3S.CoDeSys.ImplementationObject
{
    public interface IImplementationObject : IEmbeddedObject
    {
    }
}
