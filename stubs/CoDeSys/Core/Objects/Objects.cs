// Stand-in for CODESYS: the object model (objects, meta objects, factories, ordered children, stream entries).
using System;
using System.Drawing;
using System.Windows.Forms;

namespace _3S.CoDeSys.Core.Objects
{
    public interface IUniqueIdGenerator
    {
        void Reset();
        long GetNext(bool bMarkAsUsed);
        void Use(long nId);
        bool IsUsed(long nId);
        void RestoreFromString(string st);
        string StoreToString();
    }

    public interface IEmbeddedObject
    {
    }

    public interface IObject
    {
        IMetaObject MetaObject { get; set; }
        Guid Namespace { get; }
        IEmbeddedObject[] EmbeddedObjects { get; }
        IUniqueIdGenerator UniqueIdGenerator { get; }
        bool AcceptsChildObject(Type childObjectType);
        bool AcceptsParentObject(IObject parentObject);
        bool AcceptsTopLevel(int projectHandle);
        bool CheckName(string stName);
        int CheckRelationships(IObject parentObject, IObject[] childObjects);
        string GetContentString(ref long nPosition, ref int nLength, bool bWord);
    }

    public interface IObject2 : IObject
    {
        bool CanRename { get; }
        void HandleRenamed();
    }

    /// <summary>Base class of persistent data objects: members marked [DefaultSerialization] are the stored state.</summary>
    public abstract class GenericObject2
    {
    }

    public interface IOrderedSubObjects
    {
        void ClearChildren();
        bool AcceptsChildObject(Type childObjectType, int nIndex);
        int GetChildIndex(Guid subObjectGuid);
        void AddChild(Guid subObjectGuid, int nIndex);
    }

    public interface IOrderedSubObjects2 : IOrderedSubObjects
    {
    }

    public interface IMetaObjectStub
    {
        int ProjectHandle { get; }
        Guid ObjectGuid { get; }
        Guid ParentObjectGuid { get; }
        string Name { get; }
        Type ObjectType { get; }
        Type[] EmbeddedObjectTypes { get; }
        Guid[] SubObjectGuids { get; }
    }

    public interface IMetaObject : IMetaObjectStub
    {
        IObject Object { get; }
        bool IsToModify { get; }
    }

    public interface IObjectFactory
    {
        Guid Namespace { get; }
        string Name { get; }
        string Description { get; }
        Icon SmallIcon { get; }
        Icon LargeIcon { get; }
        Control WizardPage { get; }
        Control ObjectNameControl { get; }
        string ObjectBaseName { get; }
        Type ObjectType { get; }
        Type[] EmbeddedObjectTypes { get; }
        bool AcceptsParentObject(IObject parentObject);
        IObject Create();
        IObject Create(string[] stBatchArguments);
        void ObjectCreated(int projectHandle, Guid guidObject);
    }

    public interface IObjectFactory2 : IObjectFactory
    {
        string[] CreateBatchArgumentsFromWizardPage(Control wizardPage);
        void AssignBatchArgumentsToWizardPage(Control wizardPage, string[] stsArguments);
        void ObjectCreated(int projectHandle, Guid guidObject, string[] stsArguments);
    }

    public interface IObjectFactory3 : IObjectFactory2
    {
        Control GetWizardPage(int projectHandle, Guid optParentObjectGuid);
    }

    public interface IObjectFactoryManager
    {
        IObjectFactory GetFactory(Guid factoryGuid);
        IObjectFactory[] GetFactories();
    }

    public interface ISVObjectStreamEntry
    {
        bool IsRoot { get; }
        IMetaObject MetaObject { get; }
        IObject Object { get; }
        Guid ParentSVNodeGuid { get; }
        string[] Path { get; }
    }

    public interface ISVObjectStreamEntry2 : ISVObjectStreamEntry
    {
        int ChildIndex { get; }
    }

    public class InvalidObjectGuidException : ArgumentException
    {
        public InvalidObjectGuidException(Guid objectGuid) : base("Invalid object guid " + objectGuid.ToString("B")) { ObjectGuid = objectGuid; }
        public Guid ObjectGuid { get; }
    }

    public class ObjectManagerException : Exception
    {
        public ObjectManagerException(string message) : base(message) { }
    }

    public class ObjectNameNotUniqueException : ObjectManagerException
    {
        public ObjectNameNotUniqueException(string name) : base($"An object named '{name}' already exists.") { Name = name; }
        public string Name { get; }
    }

    public class ObjectNameNotUniqueException2 : ObjectNameNotUniqueException
    {
        public ObjectNameNotUniqueException2(int projectHandle, Guid existingObjectGuid, string name) : base(name) { ProjectHandle = projectHandle; ExistingObjectGuid = existingObjectGuid; }
        public int ProjectHandle { get; }
        public Guid ExistingObjectGuid { get; }
    }

    /// <summary>Base of the exceptions for a change that the objects' relationship rules refuse.</summary>
    public abstract class ObjectConstraintException : ObjectManagerException
    {
        protected ObjectConstraintException(string verb, int projectHandle, Guid objectGuid, string name, string parentName)
            : base($"'{name}' cannot be {verb} '{parentName}'.")
        {
            ProjectHandle = projectHandle; ObjectGuid = objectGuid; Name = name; ParentName = parentName;
        }
        public int ProjectHandle { get; }
        public Guid ObjectGuid { get; }
        public string Name { get; }
        public string ParentName { get; }
    }

    public class AddObjectConstraintException : ObjectConstraintException
    {
        public AddObjectConstraintException(int projectHandle, Guid objectGuid, string name, string parentName) : base("added below", projectHandle, objectGuid, name, parentName) { }
    }

    public class DeleteObjectConstraintException : ObjectConstraintException
    {
        public DeleteObjectConstraintException(int projectHandle, Guid objectGuid, string name, string parentName) : base("removed from", projectHandle, objectGuid, name, parentName) { }
    }

    public class MoveObjectConstraintException : ObjectConstraintException
    {
        public MoveObjectConstraintException(int projectHandle, Guid objectGuid, string name, string parentName) : base("moved below", projectHandle, objectGuid, name, parentName) { }
    }

    public class ObjectAlreadyInUseException : ObjectManagerException
    {
        public ObjectAlreadyInUseException(string message) : base(message) { }
    }

    public class InvalidProjectHandleException : ArgumentException
    {
        public InvalidProjectHandleException(int projectHandle) : base("Invalid project handle " + projectHandle) { }
    }
}
