// Stand-in for CODESYS: the folder object of the project tree.
using System;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;

namespace _3S.CoDeSys.HostObjects
{
    [TypeGuid("{738BEA1E-99BB-4f04-90BB-A7A567E74E3A}")]
    public class FolderObject : HostObject, IFolderObject
    {
        public override bool AcceptsChildObject(Type childObjectType) => true;
    }
}
