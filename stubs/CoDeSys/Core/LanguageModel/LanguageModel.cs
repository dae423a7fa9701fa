// Stand-in for CODESYS: language model interfaces (providers, builders, global variable lists, manager, compile context and events).
using System;
using System.Collections.Generic;

namespace _3S.CoDeSys.Core.LanguageModel
{
    /// <summary>Pragma attribute names that the plug-in writes into its declarations.</summary>
    public static class CompileAttributes
    {
        public const string ATTRIBUTE_QUALIFIED_ONLY = "qualified_only";
        public const string ATTRIBUTE_GLOBAL_INIT_SLOT = "global_init_slot";
        public const string ATTRIBUTE_LINK_ALWAYS = "linkalways";
    }

    /// <summary>An object that hands the language model manager its language model as XML text.</summary>
    public interface ILanguageModelProvider
    {
        string GetLanguageModel();
    }

    /// <summary>An object that builds its language model through the builder.</summary>
    public interface IStructuredLanguageModelProvider : ILanguageModelProvider
    {
        ILanguageModel GetStructuredLanguageModel(ILanguageModelBuilder lmBuilder);
    }

    public interface ILanguageModel
    {
        void AddGlobalVariableList(ILMGlobVarlist globVarlist);
    }

    public interface ILMGlobVarlist
    {
        Guid ObjectGuid { get; set; }
        ISequenceStatement Interface { get; set; }
    }

    public interface ILanguageModelBuilder
    {
        ILMGlobVarlist CreateGlobVarlist(string name, Guid guid);
    }

    public interface ILanguageModelBuilder3 : ILanguageModelBuilder
    {
        /// <summary>Parses IEC declaration text (VAR_... END_VAR blocks) into a sequence of declaration lists.</summary>
        ISequenceStatement ParseInterfaceSnippet(string declaration, bool bSkipErrors);
    }

    public interface ILanguageModelBuilder8 : ILanguageModelBuilder3
    {
        ILanguageModel CreateLanguageModel(Guid applicationGuid, Guid deviceGuid, Guid objectGuid, string xml);
        ILanguageModel CreateLanguageModelOfXml(string xml, object context = null);
    }

    public class CompileEventArgs : EventArgs
    {
        public CompileEventArgs(int projectHandle, Guid applicationGuid)
        {
            ProjectHandle = projectHandle;
            ApplicationGuid = applicationGuid;
        }

        public int ProjectHandle { get; }
        public Guid ApplicationGuid { get; }
    }

    public class AddLanguageModelEventArgs : EventArgs
    {
        public AddLanguageModelEventArgs(int projectHandle, Guid objectGuid, ILanguageModel languageModel)
        {
            ProjectHandle = projectHandle;
            ObjectGuid = objectGuid;
            LanguageModel = languageModel;
        }

        public int ProjectHandle { get; }
        public Guid ObjectGuid { get; }
        public ILanguageModel LanguageModel { get; }
    }

    public interface ILanguageModelManager
    {
        event EventHandler<CompileEventArgs> BeforeCompile;
        event EventHandler AfterLazyLibraryLoad;
        int PendingLibrariesInLoadQueue { get; }
        void PutLanguageModel(ILanguageModelProvider provider, bool bDelayed);
        void RemoveLanguageModelOfObject(int projectHandle, Guid objectGuid);
        ICompileContext GetCompileContext(Guid applicationGuid);
    }

    public interface ILanguageModelManager21 : ILanguageModelManager
    {
        event EventHandler<AddLanguageModelEventArgs> AddLateLanguageModel;
    }

    public interface ISignature
    {
        string Name { get; }
        string LibraryPath { get; }
    }

    public interface ICompileContext
    {
    }

    public interface ICompileContext8 : ICompileContext
    {
        ISignature[] AllSignatures { get; }
        string[] InstancePaths(ISignature signature, out IVariableDeclaration[] variables, out ICompiledType[] types, bool bGlobals, bool bLocals, bool bLibraries);
    }

    public interface ICompileContext10 : ICompileContext8
    {
    }

    public interface ICompileContext21 : ICompileContext10
    {
    }
}
