// Stand-in for CODESYS: views, editor views, their factories and the frame (main window) contract.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using _3S.CoDeSys.Core.Objects;

namespace _3S.CoDeSys.Core.Views
{
    [Flags]
    public enum DockingPosition
    {
        None = 0,
        Left = 1,
        Right = 2,
        Top = 4,
        Bottom = 8,
        Float = 16,
        Center = 32,
        Document = 64,
        DocumentWindow = 128
    }

    public interface IView
    {
        Control Control { get; }
        Control[] Panes { get; }
        string Caption { get; }
        string Description { get; }
        Icon SmallIcon { get; }
        Icon LargeIcon { get; }
        DockingPosition DefaultDockingPosition { get; }
        DockingPosition PossibleDockingPositions { get; }
    }

    public interface IEditorView : IView
    {
        IEditor Editor { get; }
        void GetSelection(out long nPosition, out int nLength);
        void Mark(long nPosition, int nLength, object tag);
        void UnmarkAll(object tag);
        int ComparePositions(long nPosition1, long nPosition2);
    }

    public interface IEditorViewFactory
    {
        string Name { get; }
        string Description { get; }
        Icon SmallIcon { get; }
        Icon LargeIcon { get; }
        bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes);
        IEditorView Create();
    }

    public interface IModelessEditorViewFactory : IEditorViewFactory
    {
    }

    /// <summary>Implemented by objects that change the list of editor view factories offered for them.</summary>
    public interface ICustomizedEditorViewFactorySelector
    {
        void EditEditorViewFactoryList(IList<Guid> editorViewFactoryGuids, Type objectType, Type[] embeddedObjectTypes);
    }
}
