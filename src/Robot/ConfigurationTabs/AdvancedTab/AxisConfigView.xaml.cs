/*
 * Code-behind for the axis configuration view; its constructor hands InitializeComponent to
 * ThemeLoaderService so the XAML is loaded through the theme loader.
 */
namespace Zallevia.Robotics.Robot.ConfigurationTabs.AdvancedTab
{
    using Zallevia.ThemeLoader;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for AxisConfigView.xaml
    /// </summary>
    public partial class AxisConfigView : UserControl
    {
        public AxisConfigView()
        {
            ThemeLoaderService.LoadZalleviaThemeDlls(this, InitializeComponent);
        }
    }
}
