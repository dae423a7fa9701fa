// Stand-in for CODESYS: the declaration editor that switches between textual (classic) and tabular views.
using System;
using System.Drawing;
using System.Windows.Forms;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.DeclarationObjectProvider;
using _3S.CoDeSys.IECTextEditor;

namespace _3S.CoDeSys.TabularDeclarationEditor
{
    public enum SwitchableDeclarationEditorMode
    {
        Classic,
        Tabular
    }

    public interface ISwitchableDeclarationEditor
    {
        SwitchableDeclarationEditorMode Mode { get; set; }
        Control Control { get; }
        void Initialize(IEditor editor, Icon smallIcon, Icon largeIcon, ITextDocumentProvider textDocumentProvider, UnresolvedDeclarationContext context);
        void SetObject(int nProjectHandle, Guid objectGuid);
        void Reload();
        void Save(bool bCommit);
        void Mark(long nPosition, int nLength, object tag);
        void UnmarkAll(object tag);
        void Select(long nPosition, int nLength);
        void GetSelection(out long nPosition, out int nLength);
        int ComparePositions(long nPosition1, long nPosition2);
    }
}
