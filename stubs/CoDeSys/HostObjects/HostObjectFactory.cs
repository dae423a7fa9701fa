// Stand-in for CODESYS: common behaviour of the factories of the host's own objects.
using System;
using System.Drawing;
using System.Windows.Forms;
using _3S.CoDeSys.Core.Objects;

namespace _3S.CoDeSys.HostObjects
{
    public abstract class HostObjectFactory<T> : IObjectFactory where T : IObject, new()
    {
        protected HostObjectFactory(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public virtual Guid Namespace => Guid.Empty;
        public string Name { get; }
        public string Description { get; }
        public Icon SmallIcon => null;
        public Icon LargeIcon => null;
        public Control WizardPage => null;
        public Control ObjectNameControl => null;
        public string ObjectBaseName => Name;
        public Type ObjectType => typeof(T);
        public Type[] EmbeddedObjectTypes => null;
        public bool AcceptsParentObject(IObject parentObject) => new T().AcceptsParentObject(parentObject);
        public IObject Create() => new T();
        public IObject Create(string[] stBatchArguments) => new T();
        public virtual void ObjectCreated(int projectHandle, Guid guidObject) { }
    }
}
