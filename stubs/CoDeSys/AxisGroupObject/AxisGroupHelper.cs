// Stand-in for CODESYS: finds the bus task of an axis group (the bus task of a fieldbus master of its device).
using System;
using System.Linq;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.DeviceObject;

namespace _3S.CoDeSys.AxisGroupObject
{
    [TypeGuid("{E1A7C4D2-93B5-4F68-8C0A-2B7D6E5F4A13}")]
    public class AxisGroupHelper : IAxisGroupHelper
    {
        public Guid DetermineBusTask(IAxisGroupObject axisGroup)
        {
            var meta = (axisGroup as IObject)?.MetaObject;
            if (meta == null) return Guid.Empty;
            var om = ComponentManager.Singleton.InstanceFactory.GetSystemInstance<IObjectManager>();
            var top = om.GetProjectStructure(meta.ProjectHandle).FindNode(meta.ObjectGuid, true);
            while (top?.ParentNode != null && top.ParentNode.ObjectGuid != Guid.Empty) top = top.ParentNode;
            if (top == null) return Guid.Empty;
            return top.GetAllNodes().Select(n => n.GetObject(false)).OfType<IDeviceObject16>()
                .Select(d => d.GetBusTask(out _)).FirstOrDefault(g => g != Guid.Empty && om.ExistsObject(meta.ProjectHandle, g));
        }
    }
}
