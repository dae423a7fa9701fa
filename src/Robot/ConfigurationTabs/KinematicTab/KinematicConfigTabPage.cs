using System;
using System.Windows.Forms.Integration;
using Zallevia.Robotics.Robot.RobotObject;

namespace Zallevia.Robotics.Robot.ConfigurationTabs.KinematicTab
{
    /// <summary>
    /// The page which should be placed inside of a robot configuration tabs
    /// </summary>
    public class KinematicConfigTabPage : System.Windows.Forms.TabPage, IDisposable
    {
        /// <summary>
        /// Eventhandler which should be invoked if the kinematics has changed
        /// </summary>
        public event EventHandler MainKinematicChanged;

        /// <summary>
        /// View model
        /// </summary>
        private KinematicTabItemViewModel KinematicTabItemViewModel { get; set; }

        private readonly RobotEditor _robotEditor;

        private bool _reloading;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Name of the tab</param>
        /// <param name="editor">The robot editor</param>
        public KinematicConfigTabPage(string name, RobotEditor editor) : base(name)
        {
            _robotEditor = editor;
            // The view and view model are only built once the editor reports initialization, so
            // the view model stays null until then.
            editor.EditorIsInitialized += OnEditorIsInitialized;
        }

        /// <summary>
        /// On editor is initialized is called if the initialization was finished (UserControl is created, etc.)
        /// </summary>
        private void OnEditorIsInitialized(object sender, EventArgs e)
        {
            var kinematicConfigView = new KinematicConfigView();
            this.KinematicTabItemViewModel = new KinematicTabItemViewModel(_robotEditor);
            kinematicConfigView.DataContext = KinematicTabItemViewModel;

            var host = new ElementHost { Child = kinematicConfigView, Dock = System.Windows.Forms.DockStyle.Fill };
            this.Controls.Add(host);
        }

        /// <summary>
        /// Reload
        /// </summary>
        public void Reload()
        {
            // Reentrant calls and calls made before initialization do nothing.
            if (_reloading || KinematicTabItemViewModel == null)
                return;

            _reloading = true;

            KinematicTabItemViewModel.Reload();
            // Removing before adding keeps exactly one subscription however often Reload runs.
            KinematicTabItemViewModel.MainKinematicsChanged -= MainKinematicsChanged;
            KinematicTabItemViewModel.MainKinematicsChanged += MainKinematicsChanged;

            _reloading = false;
        }

        /// <summary>
        /// Save
        /// </summary>
        /// <param name="commit">Should the coordinate system be commited</param>
        public void Save(bool commit)
        {
            // Does nothing before the editor has finished initializing, since the view model is
            // still null then.
            KinematicTabItemViewModel?.MainKinematicsConfigurator?.Save(commit);
        }

        /// <summary>
        /// MainKinematicsChanged is called if the CoDeSys GUI indicated a kinematic change
        /// </summary>
        private void MainKinematicsChanged(object sender, EventArgs eventArgs)
        {
            // The view model's sender is passed on as it is, not this page.
            MainKinematicChanged?.Invoke(sender, eventArgs);
        }

        /// <summary>
        /// Event should be disposed in this method
        /// </summary>
        /// <param name="e">Event args</param>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            // Unsubscribing here ensures a destroyed page never builds a view for a later
            // initialization.
            _robotEditor.EditorIsInitialized -= OnEditorIsInitialized;
            if (KinematicTabItemViewModel != null)
            {
                KinematicTabItemViewModel.MainKinematicsChanged -= MainKinematicsChanged;
                KinematicTabItemViewModel.PrepareDispose();
            }

            base.OnHandleDestroyed(e);
        }

        /// <summary>
        /// Should be invoked to dispose
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (KinematicTabItemViewModel != null)
            {
                KinematicTabItemViewModel.MainKinematicsChanged -= MainKinematicsChanged;                
            }
            if (_robotEditor != null)
            {
                _robotEditor.EditorIsInitialized -= OnEditorIsInitialized;
            }

            base.Dispose(disposing);
        }
    }
}
