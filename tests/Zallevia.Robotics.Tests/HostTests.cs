using System;
using CoDeSysHost;
using Xunit;

namespace Zallevia.Robotics.Tests
{
    /// <summary>The plug-in run through the host stand-in's own wiring (stubs/Host), without its window.</summary>
    public class HostTests
    {
        [Fact]
        public void RemovingARobotIsRefusedByMainWhileLoggedInAndDoneWhenLoggedOut()
        {
            using (var session = HostSession.Start())
            using (var dialogs = new DialogAnswerer())
            {
                var container = session.Add(session.ApplicationGuid, "Zallevia Robotics", "Zallevia Robotics");
                // A robot is added as a handle below the container; its factory adds the robot object to the application.
                session.Add(container, Robot.RobotObjectHandle.RobotObjectHandleFactory.ClassGuid, "Robot1");
                var robot = session.Find("Application/Robot1");
                Assert.IsAssignableFrom<IRobotObject>(session.ObjectOf(robot));

                session.Login();
                var refused = Assert.ThrowsAny<Exception>(() => session.Remove(robot));
                Assert.Equal(string.Format(Resources.Resources.Error_CouldNotDeleteWhileLoggedIn_Message, "Robot1"), refused.Message);
                Assert.True(session.Exists(robot));

                session.Logout();
                session.Remove(robot);
                Assert.False(session.Exists(robot));
            }
        }
    }
}
