using _3S.CoDeSys.AxisGroupObject;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Views;
using Zallevia.Robotics.Robot.RobotObject;

namespace Zallevia.Robotics
{
    /// <summary>
    /// The robot's axis group object with its limit, base and tool settings.
    /// </summary>
    public interface IRobotObject : IAxisGroupObject2, INeedRobotObjectHandle, IStructuredLanguageModelProvider, ICustomizedEditorViewFactorySelector
    {
        ILimitSettings Limits { get; set; }

        IBaseSettings BaseSettings { get; set; }

        IToolSettings ToolSettings { get; set; }
    }
}
