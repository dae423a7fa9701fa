// Stand-in for CODESYS: object manager utilities (counting children by type, listing objects by type).
using System;
using System.Collections.Generic;
using System.Linq;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;

namespace _3S.CoDeSys.ObjectManagerUtilities
{
    public interface IObjectManagerUtilities
    {
        int GetChildObjectCount(IObject parentObject, Type childType);
        List<IMetaObjectStub> GetAllMetaObjectStubs(int nProjectHandle, Type objectType);
        List<IMetaObjectStub> GetAllMetaObjectStubs(int nProjectHandle, Type objectType, Guid parentObjectGuid);
    }

    [SystemInterface("_3S.CoDeSys.ObjectManagerUtilities.IObjectManagerUtilities")]
    [TypeGuid("{5E8A1C1E-0B7A-4C43-9C7E-2E3F0A11D005}")]
    public sealed class ObjectManagerUtilitiesService : IObjectManagerUtilities
    {
        private static IObjectManager Om => ComponentManager.Singleton.InstanceFactory.TryGetSystemInstance<IObjectManager>();

        public int GetChildObjectCount(IObject parentObject, Type childType)
        {
            var mo = parentObject?.MetaObject;
            if (mo == null || !Om.ExistsObject(mo.ProjectHandle, mo.ObjectGuid)) return 0;
            return mo.SubObjectGuids.Count(g => childType.IsAssignableFrom(Om.GetMetaObjectStub(mo.ProjectHandle, g).ObjectType));
        }

        public List<IMetaObjectStub> GetAllMetaObjectStubs(int nProjectHandle, Type objectType)
        {
            return Om.GetAllObjects(nProjectHandle).Select(g => Om.GetMetaObjectStub(nProjectHandle, g))
                .Where(m => objectType.IsAssignableFrom(m.ObjectType)).ToList();
        }

        /// <summary>The objects of the type in the subtree below the given object.</summary>
        public List<IMetaObjectStub> GetAllMetaObjectStubs(int nProjectHandle, Type objectType, Guid parentObjectGuid)
        {
            var result = new List<IMetaObjectStub>();
            void Walk(Guid g)
            {
                foreach (var c in Om.GetMetaObjectStub(nProjectHandle, g).SubObjectGuids)
                {
                    var m = Om.GetMetaObjectStub(nProjectHandle, c);
                    if (objectType.IsAssignableFrom(m.ObjectType)) result.Add(m);
                    Walk(c);
                }
            }
            Walk(parentObjectGuid);
            return result;
        }
    }
}
