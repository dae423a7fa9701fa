using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Messages;

namespace Zallevia.Robotics
{
    /// <summary>
    /// The CODESYS system instances that the validation and message code uses, looked up through
    /// the component manager on every use.
    /// </summary>
    public static class SystemInstances
    {
        public static IMessageStorage MessageStorage => ComponentManager.Singleton.InstanceFactory.TryGetSystemInstance<IMessageStorage>();

        public static bool IsMessageStorageAvailable => MessageStorage != null;

        public static IEngine Engine => APEnvironment.Engine;

        public static ILanguageModelManager LanguageModelMgr => APEnvironment.LanguageModelMgr;
    }
}
