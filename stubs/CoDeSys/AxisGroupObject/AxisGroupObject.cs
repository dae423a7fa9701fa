// Stand-in for CODESYS: the SoftMotion axis group object contract (kinematics configuration, tasks, parameter values).
using System;
using System.Collections.Generic;

namespace _3S.CoDeSys.AxisGroupObject
{
    public interface IParameterValue
    {
        string Name { get; }
        uint Id { get; }
        string Value { get; set; }
    }

    /// <summary>The kinematic function block chosen for an axis group, its parameters and its axis mapping (one entry per axis).</summary>
    public interface IKinematicsConfig
    {
        string FBName { get; }
        IList<IParameterValue> ParameterValues { get; }
        IList<string> AxisMapping { get; }
        IParameterValue CreateParameterValue(string stName, uint id, string stValue);
    }

    public interface IAxisGroupTasks
    {
        string PlanningTaskName { get; }
    }

    public interface IAxisGroupObject
    {
        /// <summary>The axis group's id, unique in the project (0 is not an id).</summary>
        uint Id { get; set; }
        string FBInstanceName { get; }
        IAxisGroupTasks Tasks { get; set; }
        IAxisGroupTasks CreateTasksObject(string stPlanningTaskName);
        IKinematicsConfig MainKinematics { get; set; }
        IKinematicsConfig ToolKinematics { get; set; }
        IKinematicsConfig CreateKinematicsConfig(string stFBName);
    }

    public interface IAxisGroupObject2 : IAxisGroupObject
    {
    }
}

namespace _3S.CoDeSys.AxisGroupObject
{
    /// <summary>Creates the language model of an axis group (its GVL with the axis group instance) and its implicit calls.</summary>
    public interface IAxisObjectLMCreation2
    {
        void EnableAxisGroupImplicitCodeCreation();
        string CreateAxisGroupLM(IAxisGroupObject axisGroup);
        void CreateImplicitCalls(IAxisGroupObject axisGroup);
    }

    public interface IAxisGroupHelper
    {
        /// <summary>The guid of the task that drives the bus of the axis group, Guid.Empty when there is none.</summary>
        Guid DetermineBusTask(IAxisGroupObject axisGroup);
    }
}
