using System;
using _3S.CoDeSys.Core.Objects;
using Zallevia.Robotics.Robot.RobotObject;

namespace Zallevia.Robotics.Robot.RobotObjectHandle
{
    /// <summary>
    /// IRobotObjectHandle interface 
    /// </summary>
    public interface IRobotObjectHandle : IObject2
    {
        #region

        /// <summary>
        /// Get guid of linked robot object
        /// </summary>
        Guid LinkedRobotObjectGuid
        {
            // Read-only here; the link changes only through SetLinkedRobotObject, which takes the
            // guid together with the object.
            get;
        }

        /// <summary>
        /// Get linked robot object
        /// </summary>
        IRobotObject LinkedRobotObject
        {
            // Read-only as well; it is set in the same SetLinkedRobotObject call as
            // LinkedRobotObjectGuid, so both change together.
            get;
        }
        #endregion


        #region Method

        /// <summary>
        /// Set link to robot object
        /// </summary>
        /// <param name="guid">Linked robot object's guid</param>
        /// <param name="robotObject">Linked robot object</param>
        void SetLinkedRobotObject(Guid guid, IRobotObject robotObject);

        #endregion

    }
}
