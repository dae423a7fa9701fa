/*
 * Code-behind for the WPF tool view; its constructor hands InitializeComponent to the theme loader
 * instead of calling it directly.
 */
using System.Windows.Controls;
using Zallevia.ThemeLoader;

namespace Zallevia.Robotics.Robot.ConfigurationTabs.WristTab
{
    public partial class ToolConfigView : UserControl
    {
        public ToolConfigView()
        {
            ThemeLoaderService.LoadZalleviaThemeDlls(this, InitializeComponent);
        }
    }
}
