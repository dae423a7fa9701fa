// Stand-in for CODESYS: the task configuration object, task objects and their factory.
using System;
using System.Collections.Generic;
using System.Linq;
using _3S.CoDeSys.ApplicationObject;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.DeviceObject;
using _3S.CoDeSys.HostObjects;
using _3S.CoDeSys.TaskConfig;

namespace _3S.CoDeSys.TaskConfiguration
{
    public class TaskGroup : ITaskGroup
    {
        public string Groupname { get; set; } = "";
        public int Core { get; set; }
        public override string ToString() => Groupname + " (core " + Core + ")";
    }

    public class TargetTaskInfo : ITargetTaskInfo9
    {
        public TargetTaskInfo(bool multiCore) { MultiCore = multiCore; }
        public bool MultiCore { get; }
    }

    [TypeGuid("{AE1DE277-A207-4a28-9EFB-456C06BD52F3}")]
    public class TaskConfigObject : HostObject, ITaskConfigObject7
    {
        public const string DefaultTaskGroup = "IEC-Tasks";

        [DefaultSerialization("TaskGroups")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private List<ITaskGroup> _groups = new List<ITaskGroup> { new TaskGroup { Groupname = DefaultTaskGroup } };

        public ITaskObject[] Tasks
        {
            get
            {
                if (MetaObject == null) return new ITaskObject[0];
                return MetaObject.SubObjectGuids
                    .Select(g => ObjectManager.GetObjectToRead(MetaObject.ProjectHandle, g).Object as ITaskObject)
                    .Where(t => t != null).ToArray();
            }
        }

        public ITargetTaskInfo GetITargetTaskInfo()
        {
            return new TargetTaskInfo((FindParent<IDeviceObject>() as DeviceObject.DeviceObject)?.Cores > 1);
        }

        public ITaskGroup CreateTaskGroup() => new TaskGroup();

        public ITaskGroup GetTaskGroup(string stGroupname) => _groups.FirstOrDefault(g => g.Groupname == stGroupname);

        public ITaskGroup[] TaskGroups => _groups.ToArray();

        public void SetTaskGroups(ITaskGroup[] groups)
        {
            if (groups == null || groups.Any(g => g == null)) throw new ArgumentNullException(nameof(groups));
            _groups = groups.ToList();
        }

        public override bool AcceptsParentObject(IObject parentObject) => parentObject is IApplicationObject;
        public override bool AcceptsChildObject(Type childObjectType) => typeof(ITaskObject).IsAssignableFrom(childObjectType);
    }

    public class Watchdog : IWatchdog
    {
        public bool Enabled { get; set; }
        public string Time { get; set; } = "";
        public string TimeUnit { get; set; } = "ms";
        public string Sensitivity { get; set; } = "1";
    }

    public class TaskPou : IPouObject
    {
        public TaskPou(string name) { Name = name; }
        public string Name { get; }
        public override string ToString() => Name;
    }

    [TypeGuid("{98A2708A-9B18-4f31-82ED-A1465B24FA2D}")]
    public class TaskObject : HostObject, ITaskObject6
    {
        public string Name => MetaObject?.Name;
        [DefaultSerialization("Interval")] public string Interval { get; set; } = "t#10ms";
        [DefaultSerialization("IntervalUnit")] public string IntervalUnit { get; set; } = "ms";
        [DefaultSerialization("KindOf")] public KindOfTask KindOf { get; set; } = KindOfTask.Cyclic;
        [DefaultSerialization("Watchdog")] public IWatchdog Watchdog { get; } = new Watchdog();
        [DefaultSerialization("Priority")] public string Priority { get; set; } = "1";
        [DefaultSerialization("POUs")] public IList<IPouObject> POUs { get; } = new List<IPouObject>();
        [DefaultSerialization("Implicit")] public bool Implicit { get; set; }
        [DefaultSerialization("WithinSPSTimeSlicing")] public bool WithinSPSTimeSlicing { get; set; } = true;
        [DefaultSerialization("Core")] public int Core { get; set; } = -1;
        [DefaultSerialization("TaskGroup")] public string TaskGroup { get; set; } = TaskConfigObject.DefaultTaskGroup;

        public IPouObject CreatePOU(string stName)
        {
            if (string.IsNullOrWhiteSpace(stName)) throw new ArgumentException("Empty program name");
            return new TaskPou(stName.Trim());
        }

        public override bool AcceptsParentObject(IObject parentObject) => parentObject is ITaskConfigObject;
        public override bool CheckName(string stName) => IsIdentifier(stName);
    }

    [TypeGuid("{EBBE0F73-C9FF-42e3-9DF9-113EF094F267}")]
    public class TaskObjectFactory : HostObjectFactory<TaskObject>
    {
        public TaskObjectFactory() : base("Task", "A task of the task configuration") { }
    }
}
