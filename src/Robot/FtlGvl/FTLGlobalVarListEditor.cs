/*
 * A WinForms user control that fills itself with a WPF view through an ElementHost and serves as
 * the editor for one object in a project, identified by a project handle and an object guid. Most
 * editor calls, such as set object, reload, save, mark, select and selection queries, are
 * forwarded to a switchable declaration editor built in the constructor and handed to that view.
 * The control also caches a meta object from the object manager: read access loads it lazily,
 * modify access replaces a read-only copy with a modifiable one, and Save writes a modified copy
 * back and clears the cache. Equality compares project handle and object guid, and setting the
 * online state passes it to the declaration editor and refreshes the frame caption.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Online;
using _3S.CoDeSys.Core.Views;
using _3S.CoDeSys.DeclarationObjectProvider;
using _3S.CoDeSys.IECTextEditor;
using _3S.CoDeSys.OnlineUI;
using _3S.CoDeSys.TabularDeclarationEditor;
using Zallevia.Robotics.Resources;

namespace Zallevia.Robotics.Robot.FtlGvl
{
  [TypeGuid("4C042DC5-E975-4174-BEF4-B8AA77D2CDAA")]
  public partial class FTLGlobalVarListEditor : UserControl, IEditor, IEditorView, IView, IHasOnlineMode
  {
    private IMetaObject _objectToEdit;
    private Guid _objectToEditGuid;

    private int _projectHandle;

    private FTLGlobalVarListEditorView _globalVarListEditorView;

    private readonly ISwitchableDeclarationEditor _switchableDeclEditor;
    private OnlineState _onlineState;

    public FTLGlobalVarListEditor()
    {
      InitializeComponent();

      _switchableDeclEditor = APEnvironment.CreateSwitchableDeclarationEditor;
      // The static TextDocumentProvider and the icons are already set before this constructor
      // runs, so Initialize receives non-null values. The editor is initialized before the WPF
      // view gets it.
      _switchableDeclEditor.Initialize(this, SmallIcon, LargeIcon, TextDocumentProvider, UnresolvedDeclarationContext.GCL);
      _globalVarListEditorView = new FTLGlobalVarListEditorView
      {
        SwitchableDeclEditor = _switchableDeclEditor
      };
      _elementHostWpf.Child = _globalVarListEditorView;
    }

    protected bool Equals(FTLGlobalVarListEditor other)
    {
      // Equal only when both are in the same project, the other's object still exists, and that
      // object's stub guid matches ours.
      if (ProjectHandle != other.Editor.ProjectHandle)
        return false;
      if (APEnvironment.ObjectMgr.ExistsObject(other.Editor.ProjectHandle, other.Editor.ObjectGuid))
      {
        var otherMetaObject = APEnvironment.ObjectMgr?.GetMetaObjectStub(other.Editor.ProjectHandle, other.Editor.ObjectGuid);
        return (ObjectGuid == otherMetaObject.ObjectGuid);
      }
      return false;
    }

    public override bool Equals(object obj)
    {
      var other = obj as IEditor;
      // Any IEditor with the same project handle and object guid counts as equal, not only
      // instances of this class.
      return other != null && ProjectHandle == other.ProjectHandle && ObjectGuid == other.ObjectGuid;
    }

    public override int GetHashCode()
    {
      unchecked // Overflow is fine, just wrap
      {
        // Starts from a fixed seed, then multiplies and xors in each field's hash in turn. A zero
        // handle or an empty guid adds 0.
        int hash = (int)2166136261;

        hash = (hash * 16777619) ^ (!object.Equals(0, Editor.ProjectHandle) ? Editor.ProjectHandle.GetHashCode() : 0);
        hash = (hash * 16777619) ^ (!Guid.Empty.Equals(ObjectGuid) ? ObjectGuid.GetHashCode() : 0);
        return hash;
      }
    }


    public static bool operator ==(FTLGlobalVarListEditor left, FTLGlobalVarListEditor right)
    {
      return object.Equals(left, right);
    }

    public static bool operator !=(FTLGlobalVarListEditor left, FTLGlobalVarListEditor right)
    {
      return !object.Equals(left, right);
    }

    public void SetObject(int projectHandle, Guid objectGuid)
    {
      // Dropping the cached object makes the next GetObjectToRead or GetObjectToModify fetch the
      // newly assigned object.
      _objectToEdit = null;
      _projectHandle = projectHandle;
      _objectToEditGuid = objectGuid;

      _switchableDeclEditor?.SetObject(_projectHandle, _objectToEditGuid);
    }

    public void Reload()
    {
      _objectToEdit = null;
      _switchableDeclEditor?.Reload();
    }

    public void Save(bool bCommit)
    {
      _switchableDeclEditor?.Save(bCommit);

      // Only a modifiable cached copy is written back. Clearing it afterwards makes later reads
      // load fresh state.
      if (_objectToEdit != null && _objectToEdit.IsToModify)
      {
        APEnvironment.ObjectMgr?.SetObject(_objectToEdit, bCommit, this);
        _objectToEdit = null;
      }
    }

    public IMetaObject GetObjectToRead()
    {
      // Loads lazily and only if the object exists. If nothing is cached and the object is
      // missing, this returns null.
      if (_objectToEdit == null && APEnvironment.ObjectMgr != null &&
          APEnvironment.ObjectMgr.ExistsObject(_projectHandle, _objectToEditGuid))
      {
        _objectToEdit = APEnvironment.ObjectMgr?.GetObjectToRead(_projectHandle, _objectToEditGuid);
      }
      return _objectToEdit;
    }

    public IMetaObject GetObjectToModify()
    {
      try
      {
        // A cached read-only copy is replaced by a modifiable one. Any exception from the object
        // manager makes the method return null.
        if (_objectToEdit == null || !_objectToEdit.IsToModify)
          _objectToEdit = APEnvironment.ObjectMgr?.GetObjectToModify(_projectHandle, _objectToEditGuid);
        return _objectToEdit;
      }
      catch
      {
        return null;
      }
    }

    public int ProjectHandle => _projectHandle;

    public Guid ObjectGuid => _objectToEditGuid;

    public bool CanExecuteStandardCommand(Guid commandGuid)
    {
      return false;
    }

    public void ExecuteStandardCommand(Guid commandGuid)
    {
    }

    public Control Control => this;

    public Control[] Panes => new Control[] {_elementHostWpf};

    public string Caption => Zallevia.Robotics.Resources.Resources.FTLGVLEditor_Caption;

    /// <summary>
    /// Inserts the object's full name from the object manager into the resource format string.
    /// </summary>
    public string Description => string.Format(Zallevia.Robotics.Resources.Resources.FTLGVLEditor_Description, APEnvironment.ObjectMgr.GetFullName(_projectHandle, _objectToEditGuid));

    /// <summary>
    /// A single 16x16 icon is shared by all instances and used as both the small and the large
    /// icon.
    /// </summary>
    private static readonly Icon FtlGvlIcon = new Icon(Zallevia.Robotics.Resources.Resources.ftl_gvl, new Size(16, 16));

    public Icon SmallIcon => FtlGvlIcon;

    public Icon LargeIcon => SmallIcon;

    public DockingPosition DefaultDockingPosition => DockingPosition.Document;

    public DockingPosition PossibleDockingPositions => DockingPosition.Document;

    public void Mark(long nPosition, int nLength, object tag)
    {
      _switchableDeclEditor?.Mark(nPosition, nLength, tag);
    }

    public void UnmarkAll(object tag)
    {
      _switchableDeclEditor?.UnmarkAll(tag);
    }

    public void Select(long line, int nLength)
    {
      // Exceptions raised while selecting in the declaration editor are swallowed, so callers
      // never see them.
      try
      {
        _switchableDeclEditor?.Select(line, nLength);
      }
      catch (Exception e)
      {
      }
    }

    public void GetSelection(out long nPosition, out int nLength)
    {
      // These defaults stay in place when there is no declaration editor.
      nPosition = -1;
      nLength = 0;

      _switchableDeclEditor?.GetSelection(out nPosition, out nLength);
    }

    public int ComparePositions(long nPosition1, long nPosition2)
    {
      // Returns 0, meaning equal, when there is no declaration editor to compare with.
      return _switchableDeclEditor?.ComparePositions(nPosition1, nPosition2) ?? 0;
    }

    public IEditor Editor => this;
    
    private static readonly ITextDocumentProvider TextDocumentProvider = new FTLGlobalVarListDocumentProvider();

    private void OnDeviceOnlineStateChange(object sender, OnlineEventArgs unused)
    {
      // Reload clears the cached object and reloads the declaration editor, so values are read
      // again under the new device state.
      Reload();
    }

    public bool SelectOnlineState(IOnlineUIServices uiServices, out OnlineState onlineState)
    {
      if (uiServices == null)
        throw new ArgumentNullException("uiServices");
      onlineState = new OnlineState();
      // The caller gets whatever state the UI services chose for this editor's project and object,
      // and the return value is passed through unchanged.
      return uiServices.SelectOnlineState(Editor.ProjectHandle, Editor.ObjectGuid, out onlineState);
    }

    public OnlineState OnlineState 
    {  
      get 
      { 
        return _onlineState; 
      } 
      set 
      {
        // A state with no online application or no instance path is normalized to an empty
        // application guid before it is passed on or stored.
        if (value.OnlineApplication == Guid.Empty || value.InstancePath == null)
          value.OnlineApplication = Guid.Empty;
        // The state is forwarded only if the declaration editor supports online mode itself.
        if (_switchableDeclEditor is IHasOnlineMode)
          ((IHasOnlineMode)_switchableDeclEditor).OnlineState = value;

        _onlineState = value;      
        try
        {
          // The caption may depend on the new state. A failure here is reported as a warning
          // instead of being thrown from the setter.
          APEnvironment.Engine?.Frame.UpdateCaption(this);
        }
        catch(Exception e)
        {
          APEnvironment.Engine?.MessageService?.Warning(Zallevia.Robotics.Resources.Resources.Error_CouldNotCreate_Message + " FTLGlobalVarListEditor UpdateCaption " + e.InnerException?.ToString());
        }
      }
    }
  }
}
