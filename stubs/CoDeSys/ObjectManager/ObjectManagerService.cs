// Stand-in for CODESYS: the object manager, an in-memory tree of meta objects per project, with its events.
using System;
using System.Collections.Generic;
using System.Linq;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;

namespace _3S.CoDeSys.ObjectManager
{
    internal sealed class ObjectEntry
    {
        public Guid Guid;
        public Guid ParentGuid;
        public string Name;
        public IObject Object;
        public readonly List<Guid> Children = new List<Guid>();
    }

    internal sealed class ProjectStore
    {
        public readonly Dictionary<Guid, ObjectEntry> Entries = new Dictionary<Guid, ObjectEntry>();
        public readonly List<Guid> Roots = new List<Guid>();
        public bool LoadFinished;
    }

    /// <summary>A live view on one object of the tree: it always shows the current name, parent and children.</summary>
    internal sealed class MetaObjectView : IMetaObject
    {
        private readonly ObjectManagerService _om;
        public MetaObjectView(ObjectManagerService om, int projectHandle, Guid objectGuid, bool toModify)
        {
            _om = om; ProjectHandle = projectHandle; ObjectGuid = objectGuid; IsToModify = toModify;
        }
        private ObjectEntry _entry;
        /// <summary>A meta object read before its object was removed keeps showing it as it was.</summary>
        private ObjectEntry Entry => _entry = _entry == null || _om.ExistsObject(ProjectHandle, ObjectGuid) ? _om.GetEntry(ProjectHandle, ObjectGuid) : _entry;
        public int ProjectHandle { get; }
        public Guid ObjectGuid { get; }
        public bool IsToModify { get; internal set; }
        public Guid ParentObjectGuid => Entry.ParentGuid;
        public string Name => Entry.Name;
        public IObject Object => Entry.Object;
        public Type ObjectType => Entry.Object?.GetType();
        public Type[] EmbeddedObjectTypes => Entry.Object?.EmbeddedObjects?.Select(e => e.GetType()).ToArray() ?? new Type[0];
        public Guid[] SubObjectGuids => Entry.Children.ToArray();
        public override string ToString() => Name;
    }

    public sealed class ObjectFactoryManager : IObjectFactoryManager
    {
        private readonly Dictionary<Guid, IObjectFactory> _factories = new Dictionary<Guid, IObjectFactory>();

        public IObjectFactory GetFactory(Guid factoryGuid)
        {
            if (!_factories.TryGetValue(factoryGuid, out var f))
            {
                f = ComponentManager.Singleton.TryCreateInstance<IObjectFactory>(factoryGuid);
                if (f == null) throw new ComponentNotFoundException("No object factory " + factoryGuid.ToString("B"));
                _factories[factoryGuid] = f;
            }
            return f;
        }

        /// <summary>Factories that could not be created by <see cref="GetFactories"/>, with the reason.</summary>
        public Dictionary<Type, Exception> FactoryErrors { get; } = new Dictionary<Type, Exception>();

        /// <summary>All factories that can be created; the others are left out and listed in <see cref="FactoryErrors"/>.</summary>
        public IObjectFactory[] GetFactories()
        {
            var result = new List<IObjectFactory>();
            foreach (var t in ComponentManager.Singleton.GetTypesImplementing(typeof(IObjectFactory)))
            {
                try { result.Add(GetFactory(TypeGuidAttribute.Get(t).Value)); }
                catch (Exception e) when (e is System.Reflection.TargetInvocationException || e is TypeInitializationException)
                {
                    FactoryErrors[t] = e.InnerException ?? e;
                }
            }
            return result.ToArray();
        }
    }

    [SystemInterface("_3S.CoDeSys.Core.Objects.IObjectManager")]
    [TypeGuid("{5E8A1C1E-0B7A-4C43-9C7E-2E3F0A11D001}")]
    public sealed class ObjectManagerService : IObjectManager8
    {
        private readonly Dictionary<int, ProjectStore> _projects = new Dictionary<int, ProjectStore>();

        public event EventHandler<ObjectAddingEventArgs> ObjectAdding;
        public event EventHandler<ObjectEventArgs> ObjectAdded;
        public event EventHandler<ObjectCancelEventArgs> ObjectModifying;
        public event EventHandler<ObjectPropertyCancelEventArgs> ObjectPropertyModifying;
        public event EventHandler<ObjectModifiedEventArgs> ObjectModified;
        public event EventHandler<ObjectRenamingEventArgs> ObjectRenaming;
        public event EventHandler<ObjectRenamedEventArgs> ObjectRenamed;
        public event EventHandler<ObjectCancelEventArgs> ObjectRemoving;
        public event EventHandler<ObjectRemovedEventArgs> ObjectRemoved;
        public event EventHandler<ProjectLoadFinishedEventArgs> ProjectLoadFinished;

        public IObjectFactoryManager ObjectFactoryManager { get; } = new ObjectFactoryManager();

        // ---- project stores (used by the project manager and the host) ----

        public void CreateProjectStore(int projectHandle)
        {
            _projects[projectHandle] = new ProjectStore();
        }

        public void DropProjectStore(int projectHandle)
        {
            _projects.Remove(projectHandle);
        }

        /// <summary>Marks the project as loaded and raises ProjectLoadFinished, as CODESYS does when a project is opened.</summary>
        public void RaiseProjectLoadFinished(int projectHandle)
        {
            Store(projectHandle).LoadFinished = true;
            ProjectLoadFinished?.Invoke(this, new ProjectLoadFinishedEventArgs(projectHandle));
        }

        private ProjectStore Store(int projectHandle)
        {
            if (!_projects.TryGetValue(projectHandle, out var s)) throw new InvalidProjectHandleException(projectHandle);
            return s;
        }

        internal ObjectEntry GetEntry(int projectHandle, Guid objectGuid)
        {
            if (!Store(projectHandle).Entries.TryGetValue(objectGuid, out var e)) throw new InvalidObjectGuidException(objectGuid);
            return e;
        }

        /// <summary>Top-level objects of a project, in order.</summary>
        public Guid[] GetRootObjects(int projectHandle) => Store(projectHandle).Roots.ToArray();

        // ---- reading ----

        public bool ExistsObject(int nProjectHandle, Guid objectGuid)
        {
            return _projects.TryGetValue(nProjectHandle, out var s) && s.Entries.ContainsKey(objectGuid);
        }

        public Guid[] GetAllObjects(int nProjectHandle)
        {
            var s = Store(nProjectHandle);
            var result = new List<Guid>();
            void Walk(IEnumerable<Guid> guids)
            {
                foreach (var g in guids) { result.Add(g); Walk(s.Entries[g].Children); }
            }
            Walk(s.Roots);
            return result.ToArray();
        }

        public IMetaObjectStub GetMetaObjectStub(int nProjectHandle, Guid objectGuid)
        {
            GetEntry(nProjectHandle, objectGuid);
            return new MetaObjectView(this, nProjectHandle, objectGuid, false);
        }

        public IMetaObject GetObjectToRead(int nProjectHandle, Guid objectGuid)
        {
            GetEntry(nProjectHandle, objectGuid);
            return new MetaObjectView(this, nProjectHandle, objectGuid, false);
        }

        public string GetFullName(int nProjectHandle, Guid objectGuid)
        {
            var names = new List<string>();
            for (var e = GetEntry(nProjectHandle, objectGuid); ; e = GetEntry(nProjectHandle, e.ParentGuid))
            {
                names.Insert(0, e.Name);
                if (e.ParentGuid == Guid.Empty) break;
            }
            return string.Join(".", names);
        }

        public bool IsLoadProjectFinished(int nProjectHandle, out bool bSuccess)
        {
            bSuccess = _projects.TryGetValue(nProjectHandle, out var s);
            return bSuccess && s.LoadFinished;
        }

        public IProjectStructure GetProjectStructure(int nProjectHandle)
        {
            Store(nProjectHandle);
            return new PSNode(this, nProjectHandle, Guid.Empty);
        }

        // ---- modifying ----

        private static void Raise<T>(EventHandler<T> handler, object sender, T args) where T : ObjectCancelEventArgs
        {
            if (handler == null) return;
            foreach (EventHandler<T> h in handler.GetInvocationList())
            {
                h(sender, args);
                if (args.IsCancelled) throw args.CancelException;
            }
        }

        /// <summary>Raises ObjectModifying (cancellable) and hands out the object for modification.</summary>
        public IMetaObject GetObjectToModify(int nProjectHandle, Guid objectGuid)
        {
            GetEntry(nProjectHandle, objectGuid);
            Raise(ObjectModifying, this, new ObjectCancelEventArgs(nProjectHandle, objectGuid));
            var view = new MetaObjectView(this, nProjectHandle, objectGuid, true);
            if (view.Object != null) view.Object.MetaObject = view;
            return view;
        }

        public void SetObject(IMetaObject metaObject, bool bCommit) => SetObject(metaObject, bCommit, null);

        /// <summary>Stores a modified object and raises ObjectModified; a committed meta object is no longer modifiable.</summary>
        public void SetObject(IMetaObject metaObject, bool bCommit, object editor)
        {
            if (metaObject == null) throw new ArgumentNullException(nameof(metaObject));
            if (!metaObject.IsToModify) throw new InvalidOperationException("The meta object is not opened for modification.");
            var entry = GetEntry(metaObject.ProjectHandle, metaObject.ObjectGuid);
            if (metaObject.Object != null && !ReferenceEquals(entry.Object, metaObject.Object))
            {
                entry.Object = metaObject.Object;
                entry.Object.MetaObject = new MetaObjectView(this, metaObject.ProjectHandle, metaObject.ObjectGuid, false);
            }
            if (bCommit && metaObject is MetaObjectView v) v.IsToModify = false;
            ObjectModified?.Invoke(this, new ObjectModifiedEventArgs(metaObject.ProjectHandle, metaObject.ObjectGuid, editor as IEditor));
        }

        /// <summary>Changes a property of an object: raises ObjectPropertyModifying (cancellable), runs the change and raises ObjectModified.</summary>
        public void ModifyObjectProperty(int nProjectHandle, Guid objectGuid, Guid propertyGuid, Action<IObject> change)
        {
            var entry = GetEntry(nProjectHandle, objectGuid);
            Raise(ObjectPropertyModifying, this, new ObjectPropertyCancelEventArgs(nProjectHandle, objectGuid, propertyGuid));
            change(entry.Object);
            ObjectModified?.Invoke(this, new ObjectModifiedEventArgs(nProjectHandle, objectGuid, null));
        }

        public Guid AddObject(int nProjectHandle, Guid parentObjectGuid, Guid objectGuid, IObject obj, string stName)
        {
            return AddObject(nProjectHandle, parentObjectGuid, objectGuid, obj, stName, -1);
        }

        public Guid AddObject(int nProjectHandle, Guid parentObjectGuid, Guid objectGuid, IObject obj, string stName, int nIndex)
        {
            return Add(nProjectHandle, parentObjectGuid, objectGuid, obj, stName, nIndex, true);
        }

        public Guid AddObjectUnchecked(int nProjectHandle, Guid parentObjectGuid, Guid objectGuid, IObject obj, string stName, int nIndex)
        {
            return Add(nProjectHandle, parentObjectGuid, objectGuid, obj, stName, nIndex, false);
        }

        private Guid Add(int projectHandle, Guid parentGuid, Guid objectGuid, IObject obj, string name, int index, bool check)
        {
            if (obj == null) throw new ArgumentNullException(nameof(obj));
            var store = Store(projectHandle);
            if (objectGuid == Guid.Empty) objectGuid = Guid.NewGuid();
            if (store.Entries.ContainsKey(objectGuid)) throw new ArgumentException("An object with guid " + objectGuid.ToString("B") + " already exists.");
            ObjectEntry parent = parentGuid == Guid.Empty ? null : GetEntry(projectHandle, parentGuid);
            var siblings = parent?.Children ?? store.Roots;
            var sameName = siblings.FirstOrDefault(g => string.Equals(store.Entries[g].Name, name, StringComparison.OrdinalIgnoreCase));
            if (sameName != Guid.Empty) throw new ObjectNameNotUniqueException2(projectHandle, sameName, name);
            if (check)
            {
                if (parent == null ? !obj.AcceptsTopLevel(projectHandle)
                    : !(parent.Object.AcceptsChildObject(obj.GetType()) && obj.AcceptsParentObject(parent.Object)))
                    throw new AddObjectConstraintException(projectHandle, objectGuid, name, parent?.Name ?? "");
                if (!obj.CheckName(name)) throw new ArgumentException($"Invalid object name '{name}'.");
            }
            Raise(ObjectAdding, this, new ObjectAddingEventArgs(projectHandle, parentGuid, objectGuid, obj, name));

            var entry = new ObjectEntry { Guid = objectGuid, ParentGuid = parentGuid, Name = name, Object = obj };
            store.Entries[objectGuid] = entry;
            if (index >= 0 && index < siblings.Count) siblings.Insert(index, objectGuid); else siblings.Add(objectGuid);
            obj.MetaObject = new MetaObjectView(this, projectHandle, objectGuid, false);
            (parent?.Object as IOrderedSubObjects)?.AddChild(objectGuid, index);

            ObjectAdded?.Invoke(this, new ObjectEventArgs(projectHandle, objectGuid));
            return objectGuid;
        }

        /// <summary>Removes the object unless its parent's relationship check refuses the parent without it.</summary>
        public void RemoveObject(int nProjectHandle, Guid objectGuid)
        {
            var e = GetEntry(nProjectHandle, objectGuid);
            if (e.ParentGuid != Guid.Empty)
            {
                var parent = GetEntry(nProjectHandle, e.ParentGuid);
                var grandParent = parent.ParentGuid == Guid.Empty ? null : GetEntry(nProjectHandle, parent.ParentGuid).Object;
                var rest = parent.Children.Where(g => g != objectGuid).Select(g => GetEntry(nProjectHandle, g).Object).ToArray();
                if (parent.Object.CheckRelationships(grandParent, rest) != 0)
                    throw new DeleteObjectConstraintException(nProjectHandle, objectGuid, e.Name, parent.Name);
            }
            RemoveObjectWithoutParentCheck(nProjectHandle, objectGuid);
        }

        /// <summary>Removes the object and its subtree: ObjectRemoving for each (any cancel stops all), then ObjectRemoved for each.</summary>
        public void RemoveObjectWithoutParentCheck(int nProjectHandle, Guid objectGuid)
        {
            var store = Store(nProjectHandle);
            var top = GetEntry(nProjectHandle, objectGuid);
            var subtree = new List<ObjectEntry>();
            void Collect(ObjectEntry e) { subtree.Add(e); foreach (var c in e.Children.ToList()) Collect(store.Entries[c]); }
            Collect(top);

            foreach (var e in subtree)
                Raise(ObjectRemoving, this, new ObjectCancelEventArgs(nProjectHandle, e.Guid));

            var removed = new List<MetaObjectView>();
            for (int i = subtree.Count - 1; i >= 0; i--)
            {
                var e = subtree[i];
                if (!store.Entries.ContainsKey(e.Guid)) continue;
                removed.Add(new MetaObjectView(this, nProjectHandle, e.Guid, false));
            }
            var snapshot = removed.Select(v => new RemovedMetaObject(v)).ToList();
            if (top.ParentGuid == Guid.Empty) store.Roots.Remove(top.Guid);
            else if (store.Entries.TryGetValue(top.ParentGuid, out var p)) p.Children.Remove(top.Guid);
            foreach (var e in subtree) store.Entries.Remove(e.Guid);
            foreach (var m in snapshot)
                ObjectRemoved?.Invoke(this, new ObjectRemovedEventArgs(m));
        }

        public void RenameObject(int nProjectHandle, Guid objectGuid, string stNewName)
        {
            var e = GetEntry(nProjectHandle, objectGuid);
            if (e.Name == stNewName) return;
            if (e.Object is IObject2 o2 && !o2.CanRename) throw new InvalidOperationException($"'{e.Name}' cannot be renamed.");
            if (!e.Object.CheckName(stNewName)) throw new ArgumentException($"Invalid object name '{stNewName}'.");
            var oldName = e.Name;
            Raise(ObjectRenaming, this, new ObjectRenamingEventArgs(nProjectHandle, objectGuid, oldName, stNewName));
            e.Name = stNewName;
            ObjectRenamed?.Invoke(this, new ObjectRenamedEventArgs(nProjectHandle, objectGuid, oldName, stNewName));
            (e.Object as IObject2)?.HandleRenamed();
        }
    }

    /// <summary>What a removed object was, kept after it left the tree.</summary>
    internal sealed class RemovedMetaObject : IMetaObject
    {
        public RemovedMetaObject(IMetaObject m)
        {
            ProjectHandle = m.ProjectHandle; ObjectGuid = m.ObjectGuid; ParentObjectGuid = m.ParentObjectGuid; Name = m.Name;
            Object = m.Object; ObjectType = m.ObjectType; EmbeddedObjectTypes = m.EmbeddedObjectTypes; SubObjectGuids = m.SubObjectGuids;
        }
        public int ProjectHandle { get; }
        public Guid ObjectGuid { get; }
        public Guid ParentObjectGuid { get; }
        public string Name { get; }
        public IObject Object { get; }
        public Type ObjectType { get; }
        public Type[] EmbeddedObjectTypes { get; }
        public Guid[] SubObjectGuids { get; }
        public bool IsToModify => false;
    }

    /// <summary>A node of the project structure; the empty guid is the project root.</summary>
    internal sealed class PSNode : IProjectStructure, ISVNode
    {
        private readonly ObjectManagerService _om;
        public PSNode(ObjectManagerService om, int projectHandle, Guid objectGuid) { _om = om; ProjectHandle = projectHandle; ObjectGuid = objectGuid; }
        public int ProjectHandle { get; }
        public Guid ObjectGuid { get; }
        private bool IsRoot => ObjectGuid == Guid.Empty;
        private ObjectEntry Entry => _om.GetEntry(ProjectHandle, ObjectGuid);
        public Type ObjectType => IsRoot ? null : Entry.Object?.GetType();
        public bool IsFolder => !IsRoot && Entry.Object is IFolderObject;
        public IPSNode ParentNode => IsRoot || Entry.ParentGuid == Guid.Empty ? null : new PSNode(_om, ProjectHandle, Entry.ParentGuid);
        public string GetName(bool bWithNamespace) => IsRoot ? "" : Entry.Name;
        private IEnumerable<Guid> ChildGuids => IsRoot ? _om.GetRootObjects(ProjectHandle) : Entry.Children.ToArray();
        public IPSNode[] GetNodes() => ChildGuids.Select(g => (IPSNode)new PSNode(_om, ProjectHandle, g)).ToArray();
        public IPSNode[] GetAllNodes()
        {
            var list = new List<IPSNode>();
            foreach (var n in GetNodes()) { list.Add(n); list.AddRange(n.GetAllNodes()); }
            return list.ToArray();
        }
        public IPSNode FindNode(Guid objectGuid, bool bRecursive)
        {
            if (objectGuid == ObjectGuid) return this;
            return (bRecursive ? GetAllNodes() : GetNodes()).FirstOrDefault(n => n.ObjectGuid == objectGuid);
        }
        public IPSNode AddNode(Guid objectGuid, IObject obj, string stName, int nIndex)
        {
            var g = _om.AddObject(ProjectHandle, ObjectGuid, objectGuid, obj, stName, nIndex);
            return new PSNode(_om, ProjectHandle, g);
        }
        public IObject GetObject(bool bToModify) => IsRoot ? null : (bToModify ? _om.GetObjectToModify(ProjectHandle, ObjectGuid) : _om.GetObjectToRead(ProjectHandle, ObjectGuid)).Object;
        public IMetaObject GetObjectToRead() => IsRoot ? null : _om.GetObjectToRead(ProjectHandle, ObjectGuid);
        public IMetaObjectStub GetMetaObjectStub() => IsRoot ? null : _om.GetMetaObjectStub(ProjectHandle, ObjectGuid);
        public override bool Equals(object obj) => obj is PSNode n && n.ProjectHandle == ProjectHandle && n.ObjectGuid == ObjectGuid;
        public override int GetHashCode() => ProjectHandle ^ ObjectGuid.GetHashCode();
    }
}
