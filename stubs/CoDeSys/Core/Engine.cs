// Stand-in for CODESYS: engine contracts (engine, projects, message service, lengthy operations).
using System;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Views;

namespace _3S.CoDeSys.Core
{
    public static class ProjectAttributes
    {
        public static readonly Guid ProvidesLanguageModel = new Guid("{8B6C1E52-5C0B-4F0A-9D5E-6A1C2F3E4D01}");
        public static readonly Guid Library = new Guid("{8B6C1E52-5C0B-4F0A-9D5E-6A1C2F3E4D02}");
    }

    public interface IProject
    {
        int Handle { get; }
        string Path { get; }
        bool Primary { get; }
        bool Dirty { get; }
        Guid ActiveApplication { get; set; }
        ISVNode[] SelectedSVNodes { get; }
        bool HasAttribute(Guid attribute);
        void Save();
    }

    public interface IProjectManager
    {
        IProject PrimaryProject { get; }
        IProject[] Projects { get; }
        IProject GetProjectByHandle(int nProjectHandle);
    }

    public interface IMessageService
    {
        void Information(string stMessage);
        void Warning(string stMessage);
        void Error(string stMessage);
    }

    /// <summary>Progress of a lengthy operation.</summary>
    public interface IProgressCallback
    {
        bool Aborting { get; }
        void NextTask(string stTask, int nTotalWork, string stUnit);
        void TaskProgress(string stSubTask, int nWorked = 0);
        void Finish();
    }

    public interface IEngine
    {
        IProjectManager Projects { get; }
        IMessageService MessageService { get; }
        IFrame Frame { get; }
        void UpdateLanguageModel(int nProjectHandle, Guid objectGuid);
        IProgressCallback StartLengthyOperation();
    }
}
