/*
 * Shows a WinForms axis mapping control inside WPF. The AxisMapping dependency property holds the
 * control, and its change callback places it in a docked Panel within the view's WindowsFormsHost.
 * Mouse wheel input on that panel is passed on to the nearest ScrollViewer above the host, so the
 * surrounding WPF page scrolls.
 */
namespace Zallevia.Robotics.Robot.ConfigurationTabs.AdvancedTab
{
    using _3S.CoDeSys.AxisGroupEditor;
    using Zallevia.Robotics.Helper;
    using Zallevia.ThemeLoader;
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms;
    using System.Windows.Forms.Integration;

    /// <summary>
    /// Interaction logic for AxisMappingWpf.xaml
    /// </summary>
    public partial class AxisMappingWpf : System.Windows.Controls.UserControl
    {
        public static readonly DependencyProperty AxisMappingProperty =
            DependencyProperty.Register(nameof(AxisMapping), typeof(I3SControl), typeof(AxisMappingWpf),
                new PropertyMetadata(null, AxisMappingChanged));

        /// <summary>
        /// The scroll viewer above this view's host.
        /// </summary>
        private ScrollViewer _scrollViewer;

        public I3SControl AxisMapping
        {
            get => (I3SControl)GetValue(AxisMappingProperty);
            set => SetValue(AxisMappingProperty, value);
        }

        /// <summary>
        /// A null new value empties the host. Any other value must be a WinForms UserControl,
        /// because it is cast to one before being added to the panel. A view whose host is not yet
        /// created ignores the change.
        /// </summary>
        private static void AxisMappingChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var view = dependencyObject as AxisMappingWpf;
            var windowsFormHost = view?.AxisMappingWindowsFormsHost;
            if (windowsFormHost == null)
            {
                return;
            }

            if (dependencyPropertyChangedEventArgs.NewValue == null)
            {
                windowsFormHost.Child = null;
                return;
            }

            try
            {
                windowsFormHost.Child = new System.Windows.Forms.Panel() { Dock = DockStyle.Fill, Controls = { (System.Windows.Forms.UserControl)dependencyPropertyChangedEventArgs.NewValue } };
                windowsFormHost.Child.MouseWheel += view.ChildOnMouseWheel;
                // The scroll viewer is looked up again on each assignment, after the new child is
                // in place.
                view._scrollViewer = XamlHelper.FindParentOfType<ScrollViewer>(windowsFormHost);
            }
            // Exception can be thrown and the MouseWheel event needs to be unsubscribed because of:
            // https://stackoverflow.com/questions/28317137/win32exception-modifyworldtransform-failed-with-error-487
            catch (Win32Exception)
            {
                // If a Win32Exception is thrown while the child is built or hooked up, the wheel
                // handler is detached again.
                windowsFormHost.Child.MouseWheel -= view.ChildOnMouseWheel;
            }
        }

        private void ChildOnMouseWheel(object sender, MouseEventArgs e)
        {
            // A positive Delta lowers the offset; for example a Delta of 120 at offset 300 scrolls
            // to 180. With no scroll viewer found, the wheel does nothing.
            _scrollViewer?.ScrollToVerticalOffset(_scrollViewer.VerticalOffset - e.Delta);
        }

        public AxisMappingWpf()
        {
            ThemeLoaderService.LoadZalleviaThemeDlls(this, InitializeComponent);
        }
    }
}
