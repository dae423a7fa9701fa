// Stand-in for CODESYS: the SoftMotion axis group editor contract (kinematic function blocks, selector, configurator, mapping, task config).
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using _3S.CoDeSys.AxisGroupObject;

namespace _3S.CoDeSys.AxisGroupEditor
{
    /// <summary>An editor that shows an axis group object; the kinematics controls read and write through it.</summary>
    public interface ICustomEditorObject
    {
        IAxisGroupObject GetAxisGroupObject(bool bToModify);
        IKinematicsConfig GetMainKinematics(bool bToModify);
        IKinematicsConfig GetToolKinematics(bool bToModify);
    }

    /// <summary>A kinematic function block of a library.</summary>
    public interface IKinematicFB
    {
        string GetQualifiedName(int nProjectHandle, Guid applicationGuid);
        bool IsPositionKinematics { get; }
        string[] AxisNames { get; }
    }

    public interface IKinematicFBUtils
    {
        string KinematicInterfaceName { get; }
        bool EnforcePrecompileComplete();
        IEnumerable<IKinematicFB> LookupKinematics(int nProjectHandle, Guid applicationGuid, string stInterfaceName);
    }

    /// <summary>The parameter page of a chosen kinematic.</summary>
    public interface IKinematicsConfigurator
    {
        event EventHandler ConfigChanged;
        Control Control { get; }
        void Reload();
        void Save(bool bCommit);
    }

    /// <summary>A control of the axis group editor (such as the axis mapping).</summary>
    public interface I3SControl
    {
    }

    /// <summary>The task page of an axis group.</summary>
    public interface ITaskConfig
    {
        void SetBusTaskName(string stName);
    }

    public interface IControlCreation
    {
        IEnumerable<IKinematicFB> LookupKinematics(ICustomEditorObject editor);
        void CreateKinematicsSelector(ICustomEditorObject editor, bool bToolKinematics);
        IKinematicsConfigurator CreateKinematicConfigurator(ICustomEditorObject editor, bool bToolKinematics);
        I3SControl CreateAxisMapping(ICustomEditorObject editor, bool bToolKinematics);
        UserControl CreateOnlineControl(ICustomEditorObject editor);
        ITaskConfig CreateTaskConfig(ICustomEditorObject editor);
    }
}
