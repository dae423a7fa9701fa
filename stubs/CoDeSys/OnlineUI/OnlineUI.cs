// Stand-in for CODESYS: online UI services (online state selection, online modification brackets).
using System;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;

namespace _3S.CoDeSys.OnlineUI
{
    public struct OnlineState
    {
        public Guid OnlineApplication;
        public string InstancePath;
    }

    public interface IOnlineUIServices
    {
        bool SelectOnlineState(int nProjectHandle, Guid objectGuid, out OnlineState onlineState);
        void BeginAllowOnlineModification();
        void EndAllowOnlineModification();
    }

    public interface IHasOnlineMode
    {
        bool SelectOnlineState(IOnlineUIServices uiServices, out OnlineState onlineState);
        OnlineState OnlineState { get; set; }
    }

    [SystemInterface("_3S.CoDeSys.OnlineUI.IOnlineUIServices")]
    [TypeGuid("{5E8A1C1E-0B7A-4C43-9C7E-2E3F0A11D006}")]
    public sealed class OnlineUIServices : IOnlineUIServices
    {
        /// <summary>Depth of open online-modification brackets (Begin adds one, End removes one, never below zero).</summary>
        public int AllowOnlineModificationDepth { get; private set; }

        public void BeginAllowOnlineModification() => AllowOnlineModificationDepth++;

        public void EndAllowOnlineModification()
        {
            if (AllowOnlineModificationDepth > 0) AllowOnlineModificationDepth--;
        }

        /// <summary>Selects the active application of the object's project; the instance path is the object's full name.</summary>
        public bool SelectOnlineState(int nProjectHandle, Guid objectGuid, out OnlineState onlineState)
        {
            onlineState = default(OnlineState);
            var om = ComponentManager.Singleton.InstanceFactory.TryGetSystemInstance<IObjectManager>();
            if (om == null || !om.ExistsObject(nProjectHandle, objectGuid)) throw new InvalidObjectGuidException(objectGuid);
            var project = ComponentManager.Singleton.InstanceFactory.TryGetSystemInstance<IEngine>()?.Projects.GetProjectByHandle(nProjectHandle);
            if (project == null || project.ActiveApplication == Guid.Empty) return false;
            onlineState.OnlineApplication = project.ActiveApplication;
            onlineState.InstancePath = om.GetFullName(nProjectHandle, objectGuid);
            return true;
        }
    }
}
