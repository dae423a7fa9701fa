/*
 * Hosts a WinForms online control inside a WPF view. Setting the OnlineControl dependency property
 * places the control, docked to fill, in the view's WindowsFormsHost. Its mouse wheel is then
 * forwarded to the nearest enclosing WPF ScrollViewer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zallevia.Robotics.Helper;
using Zallevia.ThemeLoader;
using System.Windows.Forms;

namespace Zallevia.Robotics.Robot.ConfigurationTabs.KinematicTab
{
    public partial class OnlineControlMappingWpf
    {
        /// <summary>
        /// The scroll viewer above this view's host.
        /// </summary>
        private ScrollViewer _scrollViewer;

        /// <summary>
        /// Defaults to null; every change runs OnlineControlChanged.
        /// </summary>
        public static readonly DependencyProperty OnlineControlProperty =
            DependencyProperty.Register(nameof(OnlineControl), typeof(System.Windows.Forms.UserControl),
                typeof(OnlineControlMappingWpf), new PropertyMetadata(null, OnlineControlChanged));

        public System.Windows.Forms.UserControl OnlineControl
        {
            get { return (System.Windows.Forms.UserControl) GetValue(OnlineControlProperty); }
            set { SetValue(OnlineControlProperty, value); }
        }

        private static void OnlineControlChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var view = dependencyObject as OnlineControlMappingWpf;
            var windowsFormsHost = view?.OnlineControlWindowsFormsHost;
            // If the host element does not exist yet, the change is not applied to it.
            if (windowsFormsHost == null) return;
            if (dependencyPropertyChangedEventArgs.NewValue == null)
            {
                // Clearing the property empties the host.
                windowsFormsHost.Child = null;
                return;
            }
            ((System.Windows.Forms.UserControl)dependencyPropertyChangedEventArgs.NewValue).Dock = DockStyle.Fill;
            windowsFormsHost.Child = (System.Windows.Forms.UserControl)dependencyPropertyChangedEventArgs.NewValue;
            windowsFormsHost.Child.MouseWheel += view.ChildOnMouseWheel;
            // The scroll viewer is looked up again for each new control; the wheel handler does
            // nothing if none is found.
            view._scrollViewer = XamlHelper.FindParentOfType<ScrollViewer>(windowsFormsHost);
        }

        private void ChildOnMouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // WinForms Delta is positive when the wheel turns away from the user, so one notch of
            // 120 lowers the offset by 120 and scrolls up.
            _scrollViewer?.ScrollToVerticalOffset(_scrollViewer.VerticalOffset - e.Delta);
        }


        public OnlineControlMappingWpf()
        {
            ThemeLoaderService.LoadZalleviaThemeDlls(this, InitializeComponent);
        }
    }
}
