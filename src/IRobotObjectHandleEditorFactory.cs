namespace Zallevia.Robotics
{
    /// <summary>
    /// The editor factory of the robot object handle.
    /// </summary>
    public interface IRobotObjectHandleEditorFactory
    {
    }
}
