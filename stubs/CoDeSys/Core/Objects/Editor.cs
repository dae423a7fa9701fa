// Stand-in for CODESYS: the editor contract of object editors.
using System;
using _3S.CoDeSys.Core.Views;

namespace _3S.CoDeSys.Core.Objects
{
    public interface IEditor : IEditorView
    {
        int ProjectHandle { get; }
        Guid ObjectGuid { get; }
        void SetObject(int nProjectHandle, Guid objectGuid);
        IMetaObject GetObjectToRead();
        IMetaObject GetObjectToModify();
        void Reload();
        void Save(bool bCommit);
        void Select(long nPosition, int nLength);
        bool CanExecuteStandardCommand(Guid commandGuid);
        void ExecuteStandardCommand(Guid commandGuid);
    }
}
