/*
 * Code-behind for the WPF limits view; its constructor hands InitializeComponent to the theme
 * loader instead of calling it directly.
 */
using System.Windows.Controls;
using Zallevia.ThemeLoader;

namespace Zallevia.Robotics.Robot.ConfigurationTabs.LimitsTab
{
    public partial class LimitsConfigView : UserControl
    {
        public LimitsConfigView()
        {
            ThemeLoaderService.LoadZalleviaThemeDlls(this, InitializeComponent);
        }
    }
}
