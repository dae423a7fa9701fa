using _3S.CoDeSys.AxisGroupObject;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using System;

namespace Zallevia.Robotics.Robot.RobotObjectConfig
{
    /// <summary>
    /// Defines the an axis group task.
    /// </summary>
    [TypeGuid("{6B558166-C29B-4678-AF0D-F2297A49B2DB}")]
    [StorageVersion("1.2.0.0")]
    public class RobotAxisGroupTasks : GenericObject2, IAxisGroupTasks
    {
        /// <summary>
        /// The storage default is an empty string, so stored data without this field still loads
        /// with a non-null name.
        /// </summary>
        [DefaultSerialization("PlanningTaskName")]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue("")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private readonly string _planningTaskName;

        /// <summary>
        /// Initializes a new instance of the <see cref="RobotAxisGroupTasks"/> class.
        /// </summary>
        public RobotAxisGroupTasks()
        {
            // Empty rather than null, matching the storage default.
            _planningTaskName = "";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RobotAxisGroupTasks"/> class.
        /// </summary>
        /// <param name="stPlanningTaskName">Name of the planning task.</param>
        public RobotAxisGroupTasks(string stPlanningTaskName)
        {
            // Null is rejected; an empty name is still allowed.
            if (stPlanningTaskName == null)
            {
                throw new ArgumentNullException(nameof(stPlanningTaskName));
            }

            _planningTaskName = stPlanningTaskName;
        }

        /// <summary>
        /// Gets the name of the planning task.
        /// </summary>
        public string PlanningTaskName
        {
            get { return _planningTaskName; }
        }
    }
}
