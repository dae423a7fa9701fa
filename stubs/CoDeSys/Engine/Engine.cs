// Stand-in for CODESYS: the engine (projects, primary project and its selection, message service, frame, language model updates).
using System;
using System.Collections.Generic;
using System.Linq;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Messages;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Views;
using _3S.CoDeSys.MessageService;
using _3S.CoDeSys.ObjectManager;

namespace _3S.CoDeSys.Engine
{
    [SystemInterface("_3S.CoDeSys.Core.IEngine")]
    [TypeGuid("{5E8A1C1E-0B7A-4C43-9C7E-2E3F0A11D004}")]
    public sealed class Engine : IEngine, ISystemInstanceRequiresInitialization
    {
        private MessageServiceImpl _messageService;

        public ProjectManager ProjectManager { get; } = new ProjectManager();
        public IProjectManager Projects => ProjectManager;
        public IMessageService MessageService => _messageService ?? (_messageService = new MessageServiceImpl(ComponentManager.Singleton.InstanceFactory.TryGetSystemInstance<IMessageStorage>()));
        public MessageServiceImpl MessageServiceImpl => (MessageServiceImpl)MessageService;
        public Frame FrameImpl => (Frame)ComponentManager.Singleton.InstanceFactory.TryGetSystemInstance<IWinFormWrapper>();
        public IFrame Frame => FrameImpl;

        /// <summary>Raised for each lengthy operation that starts.</summary>
        public event EventHandler<LengthyOperationEventArgs> LengthyOperationStarted;

        public void OnAllSystemInstancesAvailable() { }

        /// <summary>
        /// Marks the object's language model as out of date. It is not put at once: the next build asks every object
        /// of the project that provides a language model for it, this one included.
        /// </summary>
        public void UpdateLanguageModel(int nProjectHandle, Guid objectGuid)
        {
        }

        public IProgressCallback StartLengthyOperation()
        {
            var p = new ProgressCallback();
            LengthyOperationStarted?.Invoke(this, new LengthyOperationEventArgs(p));
            return p;
        }
    }

    public sealed class LengthyOperationEventArgs : EventArgs
    {
        public LengthyOperationEventArgs(ProgressCallback progress) { Progress = progress; }
        public ProgressCallback Progress { get; }
    }

    public sealed class ProgressCallback : IProgressCallback
    {
        public bool Aborting { get; set; }
        public bool Finished { get; private set; }
        public string Task { get; private set; }
        public int TotalWork { get; private set; }
        public string SubTask { get; private set; }
        public int Worked { get; private set; }
        public void NextTask(string stTask, int nTotalWork, string stUnit) { Task = stTask; TotalWork = nTotalWork; Worked = 0; }
        public void TaskProgress(string stSubTask, int nWorked = 0) { SubTask = stSubTask; Worked = nWorked; }
        public void Finish() { Finished = true; }
    }

    public sealed class Project : IProject
    {
        private readonly HashSet<Guid> _attributes;
        internal Project(int handle, string path, IEnumerable<Guid> attributes) { Handle = handle; Path = path; _attributes = new HashSet<Guid>(attributes ?? new Guid[0]); }
        public int Handle { get; }
        public string Path { get; set; }
        public bool Primary { get; internal set; }
        public bool Dirty { get; set; }
        public Guid ActiveApplication { get; set; }
        public ISVNode[] SelectedSVNodes { get; private set; } = new ISVNode[0];
        public int SaveCount { get; private set; }
        public bool HasAttribute(Guid attribute) => _attributes.Contains(attribute);
        public void Save() { SaveCount++; Dirty = false; }

        /// <summary>Selects the given objects in the project tree.</summary>
        public void SelectNodes(params Guid[] objectGuids)
        {
            var om = ObjectManager;
            SelectedSVNodes = objectGuids.Select(g => (ISVNode)om.GetProjectStructure(Handle).FindNode(g, true)).Where(n => n != null).ToArray();
        }

        internal static ObjectManagerService ObjectManager => (ObjectManagerService)ComponentManager.Singleton.InstanceFactory.TryGetSystemInstance<IObjectManager>();
    }

    public sealed class ProjectManager : IProjectManager
    {
        private readonly List<Project> _projects = new List<Project>();
        private int _nextHandle = 1;

        public IProject PrimaryProject => _projects.FirstOrDefault(p => p.Primary);
        public IProject[] Projects => _projects.ToArray();
        public IProject GetProjectByHandle(int nProjectHandle) => _projects.FirstOrDefault(p => p.Handle == nProjectHandle);

        /// <summary>Creates an empty project (the primary one if asked) with an empty object tree.</summary>
        public Project CreateProject(string path, bool primary, params Guid[] attributes)
        {
            var attrs = attributes != null && attributes.Length > 0 ? attributes : new[] { ProjectAttributes.ProvidesLanguageModel };
            var p = new Project(_nextHandle++, path, attrs);
            Project.ObjectManager.CreateProjectStore(p.Handle);
            _projects.Add(p);
            if (primary) SetPrimaryProject(p);
            return p;
        }

        public void SetPrimaryProject(Project project)
        {
            foreach (var p in _projects) p.Primary = ReferenceEquals(p, project);
            (ComponentManager.Singleton.InstanceFactory.TryGetSystemInstance<IMessageStorage>() as MessageStorage)?.OnPrimaryProjectSwitched();
        }

        public void CloseProject(Project project)
        {
            _projects.Remove(project);
            Project.ObjectManager.DropProjectStore(project.Handle);
        }
    }
}
