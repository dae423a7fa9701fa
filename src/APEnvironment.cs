/*
 * Resolves the CODESYS services and component types the plug-in uses, all through
 * ComponentManager.Singleton. The system-instance properties ask the instance factory again on
 * every read. The Create helper builds a fresh object from a type guid on every call, including
 * behind members that look like plain service properties, such as StyleListHelper and
 * SyncViewService. Nothing is cached here, so a caller that needs to keep one instance must hold
 * on to the reference itself.
 */
using System;
using _3S.CoDeSys.AxisGroupEditor;
using _3S.CoDeSys.AxisGroupObject;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Online;
using _3S.CoDeSys.Core.Views;
using _3S.CoDeSys.TabularDeclarationEditor;
using _3S.CoDeSys.LibManObject;
using _3S.CoDeSys.ObjectCommands;
using _3S.CoDeSys.ObjectManagerUtilities;
using _3S.CoDeSys.OnlineUI;
using _3S.CoDeSys.VarDeclObject;
using _3S.CoDeSys.VisualElem;
using _3S.CoDeSys.VisualObject;
using Zallevia.Robotics.FTLSync.Interface;

namespace Zallevia.Robotics
{
    /// <summary>
    /// The plug-in's access to the CODESYS services: each one is looked up through the component
    /// manager on every use, each Create member makes a new instance by its type guid.
    /// </summary>
    public static class APEnvironment
    {
        /// <summary>
        /// Type guids passed to Create; each one selects the component type that TryCreateInstance
        /// builds, so changing a guid changes which registered implementation is made.
        /// </summary>
        private static readonly Guid VAR_DECL_OBJECT_GUID = new Guid("{565CE57B-15FF-4048-A2A9-92D9C3EFC511}");
        private static readonly Guid SWITCHABLE_DECLARATION_EDITOR_GUID = new Guid("{921288FA-9491-4703-B329-D78FE7732150}");
        private static readonly Guid AXIS_GROUP_HELPER_GUID = new Guid("{E1A7C4D2-93B5-4F68-8C0A-2B7D6E5F4A13}");
        private static readonly Guid KINEMATIC_FB_UTILS_GUID = new Guid("{B6C2E0F1-4D3A-4E7B-8A19-6F2D5C3B1E08}");
        private static readonly Guid VISUAL_ELEM_FACTORY_GUID = new Guid("{5B0E7C0B-0D6A-4F52-9C1E-3C2E4A9B7D11}");
        private static readonly Guid VISUAL_PROJECT_SETTINGS_GUID = new Guid("{0F4B8E5D-2C61-4B7A-A3E9-7D5C1B2A9E36}");
        private static readonly Guid STYLE_LIST_HELPER_GUID = new Guid("{8C1E3F52-6A57-4E1B-9D0C-52E1F0B6A2C4}");
        private static readonly Guid SYNC_VIEW_SERVICE_GUID = new Guid("{6D292818-8DAF-4F8F-AD6A-310DB16D9CC9}");

        /// <summary>
        /// Returns whatever TryGetSystemInstance yields for T at the moment of the call; no result
        /// is stored, so two reads ask the factory twice.
        /// </summary>
        private static T SystemInstance<T>() where T : class => ComponentManager.Singleton.InstanceFactory.TryGetSystemInstance<T>();

        private static T Create<T>(Guid typeGuid) where T : class => ComponentManager.Singleton.TryCreateInstance<T>(typeGuid);

        public static IObjectManager ObjectMgr => SystemInstance<IObjectManager>();

        public static IEngine Engine => SystemInstance<IEngine>();

        public static ILanguageModelManager LanguageModelMgr => SystemInstance<ILanguageModelManager>();

        public static IObjectManagerUtilities ObjectMgrUtilities => SystemInstance<IObjectManagerUtilities>();

        public static IOnlineUIServices OnlineUIMgr => SystemInstance<IOnlineUIServices>();

        public static IOnlineManager OnlineManager => SystemInstance<IOnlineManager>();

        public static IWinFormWrapper FrameForm => SystemInstance<IWinFormWrapper>();

        public static ILibraryLoader LibraryLoader => SystemInstance<ILibraryLoader>();

        public static INativeXmlImportService NativeXmlImportService => SystemInstance<INativeXmlImportService>();

        /// <summary>
        /// Although shaped like a service getter, each read creates a new helper from its type
        /// guid, so reading it twice gives two separate objects.
        /// </summary>
        public static IStyleListHelper StyleListHelper => Create<IStyleListHelper>(STYLE_LIST_HELPER_GUID);

        public static IFTLSyncViewService SyncViewService => Create<IFTLSyncViewService>(SYNC_VIEW_SERVICE_GUID);

        /// <summary>
        /// Each read of these Create properties builds a new object, exactly as the Create methods
        /// below do on each call.
        /// </summary>
        public static ITextVarDeclObject CreateVarDeclObject => Create<ITextVarDeclObject>(VAR_DECL_OBJECT_GUID);

        public static ISwitchableDeclarationEditor CreateSwitchableDeclarationEditor => Create<ISwitchableDeclarationEditor>(SWITCHABLE_DECLARATION_EDITOR_GUID);

        public static IAxisGroupHelper CreateAxisGroupHelper => Create<IAxisGroupHelper>(AXIS_GROUP_HELPER_GUID);

        public static IKinematicFBUtils CreateKinematicFBUtils() => Create<IKinematicFBUtils>(KINEMATIC_FB_UTILS_GUID);

        public static IVisualElemCreatorFactory CreateVisualElemFactory() => Create<IVisualElemCreatorFactory>(VISUAL_ELEM_FACTORY_GUID);

        public static IVisualProjectSettings CreateVisualProjectSettings() => Create<IVisualProjectSettings>(VISUAL_PROJECT_SETTINGS_GUID);
    }
}
