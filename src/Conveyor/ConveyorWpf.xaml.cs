/*
 * Hosts a Windows Forms conveyor control inside a WPF user control and passes its mouse wheel on
 * to the enclosing WPF ScrollViewer. Setting the Conveyor dependency property runs
 * ConveyorChanged, which wraps the new control in a fill-docked panel inside
 * ConveyorWindowsFormsHost. It also hooks that panel's wheel event and caches the nearest
 * ScrollViewer above the host, which ChildOnMouseWheel then scrolls.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

using System.ComponentModel;
using Zallevia.Robotics.Helper;
using Zallevia.ThemeLoader;
using Control = System.Windows.Controls.Control;
using UserControl = System.Windows.Controls.UserControl;

namespace Zallevia.Robotics.Conveyor
{
    /// <summary>
    /// Interaction logic for ConveyorWpf.xaml
    /// </summary>
    public partial class ConveyorWpf : UserControl
    {
        public ConveyorWpf()
        {
            // Register Zallevia stylessheet and add them to the current mutable application object
            ThemeLoaderService.LoadZalleviaThemeDlls(this, InitializeComponent);
        }

        public IConveyorObject Conveyor
        {
            get { return (IConveyorObject)GetValue(ConveyorProperty); }
            set { SetValue(ConveyorProperty, value); }
        }
        /// <summary>
        /// The default is null, and ConveyorChanged runs on each change of value, so setting null
        /// afterwards empties the host.
        /// </summary>
        public static readonly DependencyProperty ConveyorProperty = DependencyProperty.Register("Conveyor",
            typeof(IConveyorObject), typeof(ConveyorWpf), new PropertyMetadata(null, ConveyorChanged));

        private static void ConveyorChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var conveyorWpf = dependencyObject as ConveyorWpf;
            var windowsFormsHost = conveyorWpf?.ConveyorWindowsFormsHost;
            if (windowsFormsHost == null)
            {
                return;
            }

            if (dependencyPropertyChangedEventArgs.NewValue == null)
            {
                windowsFormsHost.Child = null;
                return;
            }

            try
            {
                // The assigned IConveyorObject must also be a Windows Forms UserControl, because
                // this cast is not guarded. A Win32Exception thrown while building the panel is
                // swallowed, and the wheel hookup is then skipped.
                windowsFormsHost.Child = new System.Windows.Forms.Panel
                {
                    Dock = DockStyle.Fill,
                    Controls =
                    {
                        (System.Windows.Forms.UserControl)dependencyPropertyChangedEventArgs.NewValue
                    }
                };

                windowsFormsHost.Child.MouseWheel += conveyorWpf.ChildOnMouseWheel;
                // The viewer is looked up again for every new conveyor. It stays null when no
                // ScrollViewer encloses the host, and wheel events are then ignored.
                conveyorWpf._scrollViewer = XamlHelper.FindParentOfType<ScrollViewer>(windowsFormsHost);
            }
            catch (Win32Exception)
            {
            }
        }

        /// <summary>
        /// The scroll viewer above this view's host.
        /// </summary>
        private ScrollViewer _scrollViewer;
        private void ChildOnMouseWheel(object sender, MouseEventArgs e)
        {
            // Turning the wheel away from the user gives a positive Delta, for example 120 for one
            // notch, so the offset drops by 120 and the view moves up.
            _scrollViewer?.ScrollToVerticalOffset(_scrollViewer.VerticalOffset - e.Delta);
        }
    }
}
