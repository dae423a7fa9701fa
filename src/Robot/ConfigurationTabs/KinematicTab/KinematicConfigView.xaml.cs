/*
 * WPF user control with no logic of its own; its constructor passes its own InitializeComponent to
 * ThemeLoaderService.LoadZalleviaThemeDlls instead of calling it directly.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using Zallevia.ThemeLoader;
using MessageBox = System.Windows.Forms.MessageBox;

namespace Zallevia.Robotics.Robot.ConfigurationTabs.KinematicTab
{
    /// <summary>
    /// Interaction logic for KinematicConfigView.xaml
    /// </summary>
    public partial class KinematicConfigView : UserControl
    {
        public KinematicConfigView()
        {
            ThemeLoaderService.LoadZalleviaThemeDlls(this, InitializeComponent);
        }
    }
}
