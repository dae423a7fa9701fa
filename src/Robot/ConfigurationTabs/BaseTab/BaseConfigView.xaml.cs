/*
 * Code-behind for the base tab view; the theme loader receives InitializeComponent as a callback
 * instead of it being called directly.
 */
namespace Zallevia.Robotics.Robot.ConfigurationTabs.BaseTab
{
    public partial class BaseConfigView
    {
        public BaseConfigView()
        {
            Zallevia.ThemeLoader.ThemeLoaderService.LoadZalleviaThemeDlls(this, InitializeComponent);
        }
    }
}
