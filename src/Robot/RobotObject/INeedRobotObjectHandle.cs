using System;
using _3S.CoDeSys.Core.Objects;

namespace Zallevia.Robotics.Robot.RobotObject
{
    /// <summary>
    /// Interface definition for objects that require the back reference to a robot objecthandle.
    /// When serializing an object, there can't be any references any more, so we temporarily store the 
    /// reference as a Guid.
    /// </summary>
    public interface INeedRobotObjectHandle : IObject2
    {
        /// <summary>
        /// Only a Guid is stored because a serialized object cannot hold references; the handle is
        /// found again from it.
        /// </summary>
        Guid LinkedRobotObjectHandleGuid { get; }
        void SetLinkedRobotObjectHandleGuid(Guid guid);
    }
}
