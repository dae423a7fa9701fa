// Stand-in for CODESYS: the language model manager (system instance) with its builder, kept models, build and compile contexts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.LanguageModel.Nodes;
using _3S.CoDeSys.Core.Objects;

namespace _3S.CoDeSys.LanguageModel
{
    public sealed class LMGlobVarlist : ILMGlobVarlist
    {
        public LMGlobVarlist(string name, Guid guid)
        {
            Name = name;
            Guid = guid;
            ObjectGuid = guid;
        }

        public string Name { get; }
        public Guid Guid { get; }
        public Guid ObjectGuid { get; set; }
        public ISequenceStatement Interface { get; set; }
    }

    public sealed class StructuredLanguageModel : ILanguageModel
    {
        public StructuredLanguageModel(string xml, Guid applicationGuid, Guid deviceGuid, Guid objectGuid)
        {
            Xml = xml ?? string.Empty;
            ApplicationGuid = applicationGuid;
            DeviceGuid = deviceGuid;
            ObjectGuid = objectGuid;
        }

        public string Xml { get; }
        public Guid ApplicationGuid { get; }
        public Guid DeviceGuid { get; }
        public Guid ObjectGuid { get; }
        public List<LMGlobVarlist> GlobalVariableLists { get; } = new List<LMGlobVarlist>();

        public void AddGlobalVariableList(ILMGlobVarlist globVarlist)
        {
            if (globVarlist is LMGlobVarlist gvl && !GlobalVariableLists.Contains(gvl))
                GlobalVariableLists.Add(gvl);
        }

        /// <summary>No XML but the empty model list that the plug-in writes.</summary>
        public bool HasDefaultXml => Xml.Length == 0 || Xml.Replace(" ", "") == "<language-model-list><language-model/></language-model-list>";

        public bool IsEmpty => GlobalVariableLists.Count == 0 && HasDefaultXml;
    }

    public sealed class LanguageModelBuilder : ILanguageModelBuilder8
    {
        public ILMGlobVarlist CreateGlobVarlist(string name, Guid guid) => new LMGlobVarlist(name, guid);

        public ISequenceStatement ParseInterfaceSnippet(string declaration, bool bSkipErrors) => DeclarationParser.Parse(declaration);

        public ILanguageModel CreateLanguageModel(Guid applicationGuid, Guid deviceGuid, Guid objectGuid, string xml) =>
            new StructuredLanguageModel(xml, applicationGuid, deviceGuid, objectGuid);

        public ILanguageModel CreateLanguageModelOfXml(string xml, object context = null) =>
            new StructuredLanguageModel(xml, Guid.Empty, Guid.Empty, Guid.Empty);
    }

    internal sealed class Signature : ISignature
    {
        public Signature(string name, string libraryPath) { Name = name; LibraryPath = libraryPath; }
        public string Name { get; }
        public string LibraryPath { get; }
    }

    /// <summary>What a build of an application knows: the global variable lists of the kept models as signatures.</summary>
    internal sealed class CompileContext : ICompileContext21
    {
        private readonly List<LMGlobVarlist> _lists;

        public CompileContext(Guid applicationGuid, List<LMGlobVarlist> lists)
        {
            ApplicationGuid = applicationGuid;
            _lists = lists;
            AllSignatures = lists.Select(l => (ISignature)new Signature(l.Name, string.Empty)).ToArray();
        }

        public Guid ApplicationGuid { get; }
        public ISignature[] AllSignatures { get; }

        /// <summary>Paths of the global variables whose type is the signature's name.</summary>
        public string[] InstancePaths(ISignature signature, out IVariableDeclaration[] variables, out ICompiledType[] types, bool bGlobals, bool bLocals, bool bLibraries)
        {
            var found = new List<Tuple<string, VariableDeclarationNode>>();
            foreach (var gvl in _lists.Where(l => bGlobals && l.Interface is SequenceStatementNode))
                foreach (var decl in ((SequenceStatementNode)gvl.Interface).AllDeclarations)
                {
                    var typeName = decl.DeclaredType?.BaseType?.ToString() ?? string.Empty;
                    if (typeName.Equals(signature.Name, StringComparison.OrdinalIgnoreCase) || typeName.EndsWith("." + signature.Name, StringComparison.OrdinalIgnoreCase))
                        found.AddRange(decl.VariableNames.Select(n => Tuple.Create(gvl.Name + "." + n, decl)));
                }
            variables = found.Select(f => (IVariableDeclaration)f.Item2).ToArray();
            types = found.Select(f => f.Item2.DeclaredType).ToArray();
            return found.Select(f => f.Item1).ToArray();
        }
    }

    [SystemInterface("_3S.CoDeSys.Core.LanguageModel.ILanguageModelManager")]
    [TypeGuid("{30788CD6-F7CF-459C-8879-B53CCEF067BC}")]
    public sealed class LanguageModelManager : ILanguageModelManager21
    {
        private sealed class Entry
        {
            public object Provider;
            public int ProjectHandle;
            public Guid OwnerGuid;
            public string Name;
            public StructuredLanguageModel Model;
        }

        private readonly List<Entry> _entries = new List<Entry>();
        private readonly Dictionary<Guid, CompileContext> _contexts = new Dictionary<Guid, CompileContext>();
        private readonly LanguageModelBuilder _builder = new LanguageModelBuilder();
        private HashSet<object> _putInBuild;
        private int _projectHandle = -1;
        private int _pendingLibraries;

        public event EventHandler<CompileEventArgs> BeforeCompile;
        public event EventHandler AfterLazyLibraryLoad;
        public event EventHandler<AddLanguageModelEventArgs> AddLateLanguageModel;

        public int PendingLibrariesInLoadQueue => _pendingLibraries;

        /// <summary>A library manager announces a library that is loaded later (lazily).</summary>
        public void EnqueueLibraryLoad() => _pendingLibraries++;

        /// <summary>A queued library has been loaded: raises AfterLazyLibraryLoad.</summary>
        public void FinishLibraryLoad()
        {
            if (_pendingLibraries > 0)
                _pendingLibraries--;
            AfterLazyLibraryLoad?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Asks the provider for its model and keeps it for the provider's object, replacing the one kept before.</summary>
        public void PutLanguageModel(ILanguageModelProvider provider, bool bDelayed)
        {
            if (provider == null)
                throw new ArgumentNullException(nameof(provider));
            var model = (provider is IStructuredLanguageModelProvider structured
                ? structured.GetStructuredLanguageModel(_builder)
                : _builder.CreateLanguageModelOfXml(provider.GetLanguageModel())) as StructuredLanguageModel;

            var meta = (provider as IObject)?.MetaObject;
            int projectHandle = meta?.ProjectHandle ?? (_putInBuild != null ? _projectHandle : PrimaryProject?.Handle ?? _projectHandle);
            Guid owner = meta?.ObjectGuid ?? Guid.Empty;
            _entries.RemoveAll(e => ReferenceEquals(e.Provider, provider) || (owner != Guid.Empty && e.OwnerGuid == owner && e.ProjectHandle == projectHandle));
            _putInBuild?.Add(provider);
            if (model == null)
                return;
            _entries.Add(new Entry
            {
                Provider = provider, ProjectHandle = projectHandle, OwnerGuid = owner, Model = model,
                Name = meta?.Name ?? model.GlobalVariableLists.FirstOrDefault()?.Name ?? provider.GetType().Name
            });
            if (_putInBuild == null)
                AddLateLanguageModel?.Invoke(this, new AddLanguageModelEventArgs(projectHandle, owner, model));
        }

        /// <summary>Drops the model kept for the object, and any kept global variable list with that guid.</summary>
        public void RemoveLanguageModelOfObject(int projectHandle, Guid objectGuid)
        {
            _entries.RemoveAll(e => e.ProjectHandle == projectHandle && e.OwnerGuid == objectGuid);
            foreach (var e in _entries.Where(e => e.ProjectHandle == projectHandle))
                e.Model.GlobalVariableLists.RemoveAll(l => l.Guid == objectGuid);
        }

        public ICompileContext GetCompileContext(Guid applicationGuid)
        {
            _contexts.TryGetValue(applicationGuid, out var context);
            return context;
        }

        private static IProject PrimaryProject => ComponentManager.Singleton.InstanceFactory.TryGetSystemInstance<IEngine>()?.Projects?.PrimaryProject;

        /// <summary>Builds the project's active application.</summary>
        public string Build(int projectHandle)
        {
            var project = ComponentManager.Singleton.InstanceFactory.TryGetSystemInstance<IEngine>()?.Projects?.GetProjectByHandle(projectHandle);
            return Build(projectHandle, project?.ActiveApplication ?? Guid.Empty);
        }

        /// <summary>
        /// Builds a project: raises BeforeCompile, drops the kept models of removed objects, asks every object of the project
        /// that provides a language model and has not put it meanwhile to put it, makes the application's compile context and
        /// returns the kept models as text.
        /// </summary>
        public string Build(int projectHandle, Guid applicationGuid)
        {
            var problems = new StringBuilder();
            _projectHandle = projectHandle;
            _putInBuild = new HashSet<object>();
            try
            {
                var args = new CompileEventArgs(projectHandle, applicationGuid);
                foreach (EventHandler<CompileEventArgs> handler in BeforeCompile?.GetInvocationList() ?? new Delegate[0])
                    Run(problems, "BeforeCompile handler " + handler.Method.DeclaringType?.Name, () => handler(this, args));

                var objectManager = ComponentManager.Singleton.InstanceFactory.TryGetSystemInstance<IObjectManager>();
                var guids = new Guid[0];
                Run(problems, "listing the objects of project " + projectHandle, () => guids = objectManager?.GetAllObjects(projectHandle) ?? guids);
                _entries.RemoveAll(e => e.ProjectHandle == projectHandle && e.OwnerGuid != Guid.Empty && objectManager?.ExistsObject(projectHandle, e.OwnerGuid) == false);
                foreach (var guid in guids)
                {
                    var meta = objectManager.GetObjectToRead(projectHandle, guid);
                    if (meta?.Object is ILanguageModelProvider provider && !_putInBuild.Contains(provider))
                        Run(problems, "language model of " + meta.Name, () => PutLanguageModel(provider, false));
                }
            }
            finally
            {
                _putInBuild = null;
            }
            _contexts[applicationGuid] = new CompileContext(applicationGuid,
                _entries.Where(e => e.ProjectHandle == projectHandle).SelectMany(e => e.Model.GlobalVariableLists).ToList());
            return problems + ListLanguageModels(projectHandle);
        }

        private static void Run(StringBuilder problems, string what, Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                problems.AppendLine("// " + what + " failed: " + ex.GetType().Name + ": " + ex.Message);
            }
        }

        /// <summary>Every kept, non-empty model of the project as text: its XML and each global variable list's declarations with the errors and warnings found in them.</summary>
        public string ListLanguageModels(int projectHandle)
        {
            var sb = new StringBuilder();
            foreach (var e in _entries.Where(e => e.ProjectHandle == projectHandle && !e.Model.IsEmpty).OrderBy(e => e.Name, StringComparer.Ordinal))
            {
                sb.AppendLine("// Language model of '" + e.Name + "' (" + e.Provider.GetType().Name + ")");
                if (!e.Model.HasDefaultXml)
                    sb.AppendLine(e.Model.Xml.TrimEnd());
                foreach (var gvl in e.Model.GlobalVariableLists)
                {
                    sb.AppendLine("// GVL " + gvl.Name);
                    var seq = gvl.Interface as SequenceStatementNode;
                    sb.AppendLine((seq?.Source ?? gvl.Interface?.ToString() ?? string.Empty).Replace("\r\n", "\n").TrimEnd('\n').Replace("\n", Environment.NewLine));
                    foreach (var decl in seq?.AllDeclarations ?? Enumerable.Empty<VariableDeclarationNode>())
                    {
                        foreach (var error in decl.Errors)
                            sb.AppendLine("// ERROR in '" + string.Join(", ", decl.VariableNames) + "': " + error);
                        foreach (var warning in decl.Warnings)
                            sb.AppendLine("// WARNING in '" + string.Join(", ", decl.VariableNames) + "': " + warning);
                    }
                }
            }
            return sb.ToString();
        }
    }
}
