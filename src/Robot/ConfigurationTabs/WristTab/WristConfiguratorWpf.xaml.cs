/*
 * Shows the WinForms control of a kinematics configurator inside WPF. Setting WristConfigurator
 * puts the configurator's Control into a docked Panel hosted by the view's WindowsFormsHost, and
 * clearing it empties the host. Mouse wheel input on the panel is passed to the nearest
 * ScrollViewer above the host so the WPF page scrolls.
 */
namespace Zallevia.Robotics.Robot.ConfigurationTabs.WristTab
{
    using _3S.CoDeSys.AxisGroupEditor;
    using Zallevia.Robotics.Helper;
    using Zallevia.ThemeLoader;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms;

    public partial class WristConfiguratorWpf : System.Windows.Controls.UserControl
    {
        public static readonly DependencyProperty WristConfiguratorProperty =
           DependencyProperty.Register(nameof(WristConfigurator), typeof(IKinematicsConfigurator), typeof(WristConfiguratorWpf),
               new PropertyMetadata(null, WristConfiguratorChanged));

        /// <summary>
        /// The scroll viewer above this view's host.
        /// </summary>
        private ScrollViewer _scrollViewer;

        public IKinematicsConfigurator WristConfigurator
        {
            get => (IKinematicsConfigurator)GetValue(WristConfiguratorProperty);
            set => SetValue(WristConfiguratorProperty, value);
        }

        /// <summary>
        /// Called by WPF whenever the dependency property changes; a view whose host is not yet
        /// created ignores the change.
        /// </summary>
        private static void WristConfiguratorChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var view = dependencyObject as WristConfiguratorWpf;
            var windowsFormHost = view?.WristConfiguratorWindowsFormsHost;
            if (windowsFormHost == null)
            {
                return;
            }

            if (dependencyPropertyChangedEventArgs.NewValue == null)
            {
                windowsFormHost.Child = null;
                return;
            }
            // Each change builds a new panel; the previous child's wheel handler is removed first.
            if (windowsFormHost.Child != null)
            {
                windowsFormHost.Child.MouseWheel -= view.ChildOnMouseWheel;
            }
            // The panel shows the configurator's Control, not the configurator object itself.
            windowsFormHost.Child = new System.Windows.Forms.Panel() { Dock = DockStyle.Fill, Controls = { ((IKinematicsConfigurator)dependencyPropertyChangedEventArgs.NewValue).Control } };
            windowsFormHost.Child.MouseWheel += view.ChildOnMouseWheel;
            // The scroll viewer is looked up again after each replacement of the child.
            view._scrollViewer = XamlHelper.GetParentObject<ScrollViewer>(windowsFormHost);
        }

        private void ChildOnMouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // A Delta of 120 at offset 300 scrolls to 180; with no scroll viewer found, the wheel
            // does nothing.
            _scrollViewer?.ScrollToVerticalOffset(_scrollViewer.VerticalOffset - e.Delta);
        }

        public WristConfiguratorWpf()
        {
            // The theme loader is given InitializeComponent so the XAML is loaded through it.
            ThemeLoaderService.LoadZalleviaThemeDlls(this, InitializeComponent);
        }
    }
}
