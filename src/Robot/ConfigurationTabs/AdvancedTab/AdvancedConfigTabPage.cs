/*
 * Hosts the WPF AxisConfigView inside a WinForms tab page through an ElementHost and re-raises the
 * view model's tool kinematic changes as its own ToolKinematicChanged event. The view and its
 * AdvancedTabItemViewModel are built only when the editor raises EditorIsInitialized, so Reload
 * does nothing before that. Reload keeps a single forwarding subscription, and both
 * OnHandleDestroyed and Dispose detach the editor and view model handlers.
 */
namespace Zallevia.Robotics.Robot.ConfigurationTabs.AdvancedTab
{
    using Zallevia.Robotics.Robot.RobotObject;
    using System;
    using System.Windows.Forms.Integration;

    public class AdvancedConfigTabPage : System.Windows.Forms.TabPage, IDisposable
    {
        private readonly RobotEditor _robotEditor;
        /// <summary>
        /// Stays null until the editor signals initialization; Reload and both teardown methods
        /// check for that before touching it.
        /// </summary>
        private AdvancedTabItemViewModel AxisTabItemViewModel { get; set; }

        /// <inheritdoc cref="EventHandler.Invoke(object, EventArgs)"/>
        public event EventHandler ToolKinematicChanged;

        /// <summary>
        /// Guards Reload against being re-entered, for instance by a ToolKinematicChanged listener
        /// that calls Reload while the view model is still reloading.
        /// </summary>
        private bool _reloading;

        public AdvancedConfigTabPage(string name, RobotEditor editor)
            : base(name)
        {
            _robotEditor = editor;
            editor.EditorIsInitialized += OnEditorIsInitialized;
        }

        private void OnEditorIsInitialized(object sender, EventArgs e)
        {
            var axisConfigView = new AxisConfigView();
            AxisTabItemViewModel = new AdvancedTabItemViewModel(_robotEditor);
            axisConfigView.DataContext = AxisTabItemViewModel;

            var elementHost = new ElementHost() { Child = axisConfigView, Dock = System.Windows.Forms.DockStyle.Fill };
            Controls.Add(elementHost);
        }

        private void ToolKinematicsChanged(object sender, EventArgs eventArgs)
        {
            ToolKinematicChanged?.Invoke(sender, eventArgs);
        }

        public void Reload()
        {
            if (_reloading || AxisTabItemViewModel == null)
            {
                return;
            }
            _reloading = true;
            AxisTabItemViewModel.Reload();
            // ReSharper disable once DelegateSubtraction
            AxisTabItemViewModel.ToolKinematicChanged -= ToolKinematicsChanged;
            // Removing before adding keeps exactly one subscription however often Reload runs; on
            // the first call the handler is attached only after the view model's reload, so
            // changes raised during that reload are not forwarded.
            AxisTabItemViewModel.ToolKinematicChanged += ToolKinematicsChanged;
            _reloading = false;
        }

        public void Save(bool commit)
        {
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            // ReSharper disable once DelegateSubtraction
            _robotEditor.EditorIsInitialized -= OnEditorIsInitialized;
            if (AxisTabItemViewModel != null)
            {
                // ReSharper disable once DelegateSubtraction
                AxisTabItemViewModel.ToolKinematicChanged -= ToolKinematicsChanged;
                AxisTabItemViewModel.PrepareDispose();
            }
            base.OnHandleDestroyed(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (AxisTabItemViewModel != null)
            {
                // ReSharper disable once DelegateSubtraction
                AxisTabItemViewModel.ToolKinematicChanged -= ToolKinematicsChanged;
            }
            if (_robotEditor != null)
            {
                // ReSharper disable once DelegateSubtraction
                _robotEditor.EditorIsInitialized -= OnEditorIsInitialized;
            }
            // Removing a handler that is not attached does nothing, so repeating the removals
            // already done in OnHandleDestroyed is harmless.
            base.Dispose(disposing);
        }
    }
}
