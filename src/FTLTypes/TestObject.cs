using _3S.CoDeSys.Core.Objects;
using System;

namespace Zallevia.Robotics.FTLTypes
{
    /// <summary>
    /// Provides all information concerning an ObjectManager entry.
    /// </summary>
    public class TestObject :  ISVObjectStreamEntry2
    {
        /// <summary>
        /// Initializes a new instance of the TestObject class.
        /// </summary>
        public TestObject(bool isRoot, IMetaObject metaObject, IObject o, Guid parentSvNodeGuid,
            string[] path, int childIndex)
        {
            this.IsRoot = isRoot;
            this.MetaObject = metaObject;
            this.Object = o;
            this.ParentSVNodeGuid = parentSvNodeGuid;
            this.Path = path;
            this.ChildIndex = childIndex;
        }

        public bool IsRoot { get; }
        public IMetaObject MetaObject { get; }
        public IObject Object { get; }
        public Guid ParentSVNodeGuid { get; }
        public System.String[] Path { get; }
        public int ChildIndex { get; }
    }
}
