namespace Zallevia.Robotics
{
    /// <summary>
    /// The system interface under which the host creates the plug-in's <see cref="Main"/> once.
    /// </summary>
    public interface ISystemInstance
    {
    }
}
