/*
 * Hosts the Windows Forms control of a CoDeSys kinematics configurator inside a WPF view. Setting
 * the KinematicsConfigurator dependency property runs KinematicsConfiguratorChanged, which wraps
 * the configurator's Control in a fill-docked Panel placed in the named WindowsFormsHost, or
 * clears the host when the new value is null. That callback also hooks the panel's mouse wheel and
 * looks up the enclosing ScrollViewer, so wheel turns over the Forms content scroll that outer
 * viewer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Zallevia.Robotics.Helper;
using Zallevia.ThemeLoader;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using Panel = System.Windows.Forms.Panel;
using UserControl = System.Windows.Controls.UserControl;

namespace Zallevia.Robotics.Robot.ConfigurationTabs.KinematicTab
{
    /// <summary>
    ///     Interaction logic for KinematicsConfiguratorWpf.xaml
    /// </summary>
    public partial class KinematicsConfiguratorWpf : UserControl
    {
        /// <summary>
        /// The scroll viewer above this view's host.
        /// </summary>
        private ScrollViewer _scrollViewer;
        /// <summary>
        /// Registered with a null default and a change callback, so each new value rebuilds the
        /// hosted child; setting an equal value again raises no callback.
        /// </summary>
        public static readonly DependencyProperty KinematicsConfiguratorProperty = DependencyProperty.Register(
            "KinematicsConfigurator", typeof(_3S.CoDeSys.AxisGroupEditor.IKinematicsConfigurator),
            typeof(KinematicsConfiguratorWpf), new PropertyMetadata(null, KinematicsConfiguratorChanged));

        /// <summary>
        ///     Constructor
        /// </summary>
        public KinematicsConfiguratorWpf()
        {
            ThemeLoaderService.LoadZalleviaThemeDlls(this, InitializeComponent);
        }

        public _3S.CoDeSys.AxisGroupEditor.IKinematicsConfigurator KinematicsConfigurator
        {
            get { return (_3S.CoDeSys.AxisGroupEditor.IKinematicsConfigurator) GetValue(KinematicsConfiguratorProperty); }
            set { SetValue(KinematicsConfiguratorProperty, value); }
        }

        private static void KinematicsConfiguratorChanged(DependencyObject dependencyObject,
                                                          DependencyPropertyChangedEventArgs
                                                              dependencyPropertyChangedEventArgs)
        {
            var view = dependencyObject as KinematicsConfiguratorWpf;
            // Returns early while the named host is still null, so a value set at that point is
            // not shown.
            var windowsFormsHost = view?.KinematicsConfiguratorWindowsFormsHost;
            if (windowsFormsHost == null)
                return;

            if (dependencyPropertyChangedEventArgs.NewValue == null)
            {
                windowsFormsHost.Child = null;
                return;
            }

            // The configurator's control goes into a new Panel rather than straight into the host;
            // that panel fills the host and is the object whose MouseWheel is hooked below.
            windowsFormsHost.Child = new Panel()
                                     {
                                         Dock = DockStyle.Fill,
                                         Controls =
                                         {
                                             ((_3S.CoDeSys.AxisGroupEditor.IKinematicsConfigurator)
                                              dependencyPropertyChangedEventArgs.NewValue).Control
                                         }
                                     };
             windowsFormsHost.Child.MouseWheel += view.ChildOnMouseWheel;
            // Looked up again on each change; if no ScrollViewer is found, the wheel handler does
            // nothing because of its null-conditional call.
            view._scrollViewer = XamlHelper.FindParentOfType<ScrollViewer>(windowsFormsHost);
        }

         private void ChildOnMouseWheel(object sender, MouseEventArgs e)
         {
             // Delta is positive when the wheel turns away from the user, so subtracting it
             // scrolls up; for example offset 300 and Delta 120 give 180.
             _scrollViewer?.ScrollToVerticalOffset(_scrollViewer.VerticalOffset - e.Delta);
         }
    }
}
