/*
 * Code-behind for the WPF conveyor configuration view; the constructor passes itself and
 * InitializeComponent to the theme loader instead of calling InitializeComponent directly.
 */
using Zallevia.ThemeLoader;

namespace Zallevia.Robotics.Conveyor
{
    /// <inheritdoc cref="System.Windows.Controls.UserControl" />
    /// <inheritdoc cref="System.Windows.Markup.IComponentConnector" />
    public partial class ConveyorConfigView
    {
        /// <inheritdoc />
        public ConveyorConfigView()
        {
            ThemeLoaderService.LoadZalleviaThemeDlls(this, this.InitializeComponent);
        }
    }
}
