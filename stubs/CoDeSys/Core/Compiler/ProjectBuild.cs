// Stand-in for CODESYS: the build command's entry point for the host (compiles a project through the language model manager).
using System;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.LanguageModel;

namespace _3S.CoDeSys.Core.Compiler
{
    public static class ProjectBuild
    {
        /// <summary>Builds the project's active application and returns the language models kept for the project as text.</summary>
        public static string Build(int projectHandle) => Manager.Build(projectHandle);

        /// <summary>Builds the application of the project and returns the language models kept for the project as text.</summary>
        public static string Build(int projectHandle, Guid applicationGuid)
        {
            return Manager.Build(projectHandle, applicationGuid);
        }

        private static LanguageModelManager Manager =>
            (LanguageModelManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance<ILanguageModelManager>();
    }
}
