// Stand-in for CODESYS: object manager contract, its events and the project structure nodes.
using System;
using System.Collections.Generic;

namespace _3S.CoDeSys.Core.Objects
{
    public class ObjectEventArgs : EventArgs
    {
        public ObjectEventArgs(int projectHandle, Guid objectGuid) { ProjectHandle = projectHandle; ObjectGuid = objectGuid; }
        public int ProjectHandle { get; }
        public Guid ObjectGuid { get; }
    }

    /// <summary>Args of an ...ing event: a handler may cancel the change with an exception, which the changing call then throws.</summary>
    public class ObjectCancelEventArgs : ObjectEventArgs
    {
        public ObjectCancelEventArgs(int projectHandle, Guid objectGuid) : base(projectHandle, objectGuid) { }
        public Exception CancelException { get; private set; }
        public bool IsCancelled => CancelException != null;
        public void Cancel(Exception reason) { CancelException = reason ?? new OperationCanceledException(); }
    }

    public class ObjectAddingEventArgs : ObjectCancelEventArgs
    {
        public ObjectAddingEventArgs(int projectHandle, Guid parentObjectGuid, Guid objectGuid, IObject obj, string name)
            : base(projectHandle, objectGuid) { ParentObjectGuid = parentObjectGuid; Object = obj; Name = name; }
        public Guid ParentObjectGuid { get; }
        public IObject Object { get; }
        public string Name { get; }
    }

    public class ObjectPropertyCancelEventArgs : ObjectCancelEventArgs
    {
        public ObjectPropertyCancelEventArgs(int projectHandle, Guid objectGuid, Guid propertyGuid) : base(projectHandle, objectGuid) { PropertyGuid = propertyGuid; }
        public Guid PropertyGuid { get; }
    }

    public class ObjectRenamingEventArgs : ObjectCancelEventArgs
    {
        public ObjectRenamingEventArgs(int projectHandle, Guid objectGuid, string oldName, string newName) : base(projectHandle, objectGuid) { OldName = oldName; NewName = newName; }
        public string OldName { get; }
        public string NewName { get; }
    }

    public class ObjectRenamedEventArgs : ObjectEventArgs
    {
        public ObjectRenamedEventArgs(int projectHandle, Guid objectGuid, string oldName, string newName) : base(projectHandle, objectGuid) { OldName = oldName; NewName = newName; }
        public string OldName { get; }
        public string NewName { get; }
    }

    public class ObjectModifiedEventArgs : ObjectEventArgs
    {
        public ObjectModifiedEventArgs(int projectHandle, Guid objectGuid, IEditor editor) : base(projectHandle, objectGuid) { Editor = editor; }
        public IEditor Editor { get; }
    }

    public class ObjectRemovedEventArgs : ObjectEventArgs
    {
        public ObjectRemovedEventArgs(IMetaObject metaObject) : base(metaObject.ProjectHandle, metaObject.ObjectGuid) { MetaObject = metaObject; }
        public IMetaObject MetaObject { get; }
    }

    public class ProjectLoadFinishedEventArgs : EventArgs
    {
        public ProjectLoadFinishedEventArgs(int projectHandle) { ProjectHandle = projectHandle; }
        public int ProjectHandle { get; }
    }

    /// <summary>A node of the project structure (the tree of all objects of a project).</summary>
    public interface IPSNode
    {
        int ProjectHandle { get; }
        Guid ObjectGuid { get; }
        Type ObjectType { get; }
        bool IsFolder { get; }
        IPSNode ParentNode { get; }
        string GetName(bool bWithNamespace);
        IPSNode[] GetNodes();
        IPSNode[] GetAllNodes();
        IPSNode FindNode(Guid objectGuid, bool bRecursive);
        IPSNode AddNode(Guid objectGuid, IObject obj, string stName, int nIndex);
        IObject GetObject(bool bToModify);
        IMetaObject GetObjectToRead();
        IMetaObjectStub GetMetaObjectStub();
    }

    /// <summary>The root node of a project's structure.</summary>
    public interface IProjectStructure : IPSNode
    {
    }

    /// <summary>A node of a structured view (project tree) as selected by the user.</summary>
    public interface ISVNode
    {
        int ProjectHandle { get; }
        Guid ObjectGuid { get; }
        IMetaObjectStub GetMetaObjectStub();
        IMetaObject GetObjectToRead();
    }

    public interface IFolderObject : IObject
    {
    }

    public interface IObjectManager
    {
        event EventHandler<ObjectAddingEventArgs> ObjectAdding;
        event EventHandler<ObjectEventArgs> ObjectAdded;
        event EventHandler<ObjectCancelEventArgs> ObjectModifying;
        event EventHandler<ObjectPropertyCancelEventArgs> ObjectPropertyModifying;
        event EventHandler<ObjectModifiedEventArgs> ObjectModified;
        event EventHandler<ObjectRenamingEventArgs> ObjectRenaming;
        event EventHandler<ObjectRenamedEventArgs> ObjectRenamed;
        event EventHandler<ObjectCancelEventArgs> ObjectRemoving;
        event EventHandler<ObjectRemovedEventArgs> ObjectRemoved;
        event EventHandler<ProjectLoadFinishedEventArgs> ProjectLoadFinished;

        IObjectFactoryManager ObjectFactoryManager { get; }
        bool ExistsObject(int nProjectHandle, Guid objectGuid);
        Guid[] GetAllObjects(int nProjectHandle);
        IMetaObjectStub GetMetaObjectStub(int nProjectHandle, Guid objectGuid);
        IMetaObject GetObjectToRead(int nProjectHandle, Guid objectGuid);
        IMetaObject GetObjectToModify(int nProjectHandle, Guid objectGuid);
        void SetObject(IMetaObject metaObject, bool bCommit, object editor);
        void SetObject(IMetaObject metaObject, bool bCommit);
        string GetFullName(int nProjectHandle, Guid objectGuid);
        Guid AddObject(int nProjectHandle, Guid parentObjectGuid, Guid objectGuid, IObject obj, string stName);
        Guid AddObject(int nProjectHandle, Guid parentObjectGuid, Guid objectGuid, IObject obj, string stName, int nIndex);
        Guid AddObjectUnchecked(int nProjectHandle, Guid parentObjectGuid, Guid objectGuid, IObject obj, string stName, int nIndex);
        void RemoveObject(int nProjectHandle, Guid objectGuid);
        void RemoveObjectWithoutParentCheck(int nProjectHandle, Guid objectGuid);
        void RenameObject(int nProjectHandle, Guid objectGuid, string stNewName);
        IProjectStructure GetProjectStructure(int nProjectHandle);
        bool IsLoadProjectFinished(int nProjectHandle, out bool bSuccess);
    }

    public interface IObjectManager8 : IObjectManager
    {
    }
}
