// Stand-in for CODESYS: the task configuration contract (task configuration, tasks, their program calls, task groups).
using System.Collections.Generic;
using _3S.CoDeSys.Core.Objects;

namespace _3S.CoDeSys.TaskConfig
{
    public enum KindOfTask
    {
        Cyclic,
        Event,
        Freewheeling,
        Status,
        ExternalEvent
    }

    public interface IWatchdog
    {
        bool Enabled { get; set; }
        string Time { get; set; }
        string TimeUnit { get; set; }
        string Sensitivity { get; set; }
    }

    /// <summary>A program call of a task.</summary>
    public interface IPouObject
    {
        string Name { get; }
    }

    public interface ITaskObject : IObject
    {
        string Name { get; }
        string Interval { get; set; }
        string IntervalUnit { get; set; }
        KindOfTask KindOf { get; set; }
        IWatchdog Watchdog { get; }
        string Priority { get; set; }
        IList<IPouObject> POUs { get; }
        IPouObject CreatePOU(string stName);
    }

    public interface ITaskObject3 : ITaskObject
    {
        bool Implicit { get; set; }
        bool WithinSPSTimeSlicing { get; set; }
        int Core { get; set; }
    }

    public interface ITaskObject6 : ITaskObject3
    {
        string TaskGroup { get; set; }
    }

    public interface ITaskGroup
    {
        string Groupname { get; set; }
        int Core { get; set; }
    }

    public interface ITargetTaskInfo
    {
    }

    public interface ITargetTaskInfo9 : ITargetTaskInfo
    {
        bool MultiCore { get; }
    }

    public interface ITaskConfigObject : IObject
    {
        /// <summary>The tasks of the configuration (its child objects), in tree order.</summary>
        ITaskObject[] Tasks { get; }
    }

    public interface ITaskConfigObject6 : ITaskConfigObject
    {
    }

    public interface ITaskConfigObject7 : ITaskConfigObject6
    {
        ITargetTaskInfo GetITargetTaskInfo();
        ITaskGroup CreateTaskGroup();
        ITaskGroup GetTaskGroup(string stGroupname);
        ITaskGroup[] TaskGroups { get; }
        void SetTaskGroups(ITaskGroup[] groups);
    }
}
