// Stand-in for CODESYS: common behaviour of the host's own objects (device, application, tasks, POUs, folders, visualizations).
using System;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;

namespace _3S.CoDeSys.HostObjects
{
    public abstract class HostObject : GenericObject2, IObject
    {
        public IMetaObject MetaObject { get; set; }
        public virtual Guid Namespace => Guid.Empty;
        public IEmbeddedObject[] EmbeddedObjects => new IEmbeddedObject[0];
        public virtual IUniqueIdGenerator UniqueIdGenerator => null;
        public virtual bool AcceptsChildObject(Type childObjectType) => false;
        public virtual bool AcceptsParentObject(IObject parentObject) => parentObject != null;
        public virtual bool AcceptsTopLevel(int projectHandle) => false;
        public virtual bool CheckName(string stName) => !string.IsNullOrWhiteSpace(stName);
        public int CheckRelationships(IObject parentObject, IObject[] childObjects) => 0;
        public virtual string GetContentString(ref long nPosition, ref int nLength, bool bWord) => "";
        public string GetPositionText(long nPosition) => "";

        internal static IObjectManager ObjectManager => ComponentManager.Singleton.InstanceFactory.GetSystemInstance<IObjectManager>();

        /// <summary>Walks up from this object (through the object manager) to the first ancestor of type T.</summary>
        internal T FindParent<T>() where T : class
        {
            var mgr = ObjectManager;
            if (MetaObject == null) return null;
            var guid = MetaObject.ParentObjectGuid;
            while (guid != Guid.Empty && mgr.ExistsObject(MetaObject.ProjectHandle, guid))
            {
                var mo = mgr.GetObjectToRead(MetaObject.ProjectHandle, guid);
                if (mo.Object is T t) return t;
                guid = mo.ParentObjectGuid;
            }
            return null;
        }

        internal static bool IsIdentifier(string name)
        {
            if (string.IsNullOrEmpty(name) || !(char.IsLetter(name[0]) || name[0] == '_')) return false;
            foreach (var c in name) if (!(char.IsLetterOrDigit(c) || c == '_')) return false;
            return !name.Contains("__");
        }
    }
}
