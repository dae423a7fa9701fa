/*
 * Immutable result that pairs a task GUID with a flag telling whether that task was newly created;
 * both values are fixed by the constructor.
 */
using System;

namespace Zallevia.Robotics.Robot.RobotObject
{
    public class VisuTaskResult
    {
        private readonly bool _newlyCreated;
        private readonly Guid _createdTaskGuid;

        public Guid CreatedTaskGuid => _createdTaskGuid;

        public bool NewlyCreated => _newlyCreated;

        public VisuTaskResult(bool newlyCreated, Guid createdTaskGuid)
        {
            _newlyCreated = newlyCreated;
            _createdTaskGuid = createdTaskGuid;
        }
    }
}
