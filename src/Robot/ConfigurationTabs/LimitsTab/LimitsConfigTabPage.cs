/*
 * Hosts the WPF limits view inside a Windows Forms tab page and builds it lazily. The constructor
 * only subscribes to the editor's EditorIsInitialized event. When that event fires, a
 * LimitsTabItemViewModel is created, bound to a new LimitsConfigView and placed in a docked
 * ElementHost, so until then Reload returns without doing anything. Both OnHandleDestroyed and
 * Dispose unsubscribe from the editor, and OnHandleDestroyed also lets the view model prepare for
 * disposal.
 */
using _3S.CoDeSys.AxisGroupEditor;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Zallevia.Robotics.Robot.RobotObject;

namespace Zallevia.Robotics.Robot.ConfigurationTabs.LimitsTab
{
    public class LimitsConfigTabPage : TabPage, IDisposable
    {
        private LimitsTabItemViewModel LimitsTabItemViewModel { get; set; }
        private readonly RobotEditor _robotEditor;
        /// <summary>
        /// Re-entry guard for Reload: it stays set while the view model is being refilled, so a
        /// call made during that time returns at once.
        /// </summary>
        private bool _reloading;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "User controls tend to be coupled to services")]
        public LimitsConfigTabPage(string name, RobotEditor editor) : base(name)
        {
            _robotEditor = editor;
            // The editor must not be null, since it is dereferenced here to subscribe.
            editor.EditorIsInitialized += OnEditorIsInitialized;
        }

        private void OnEditorIsInitialized(object sender, EventArgs e)
        {
            var view = new LimitsConfigView();
            LimitsTabItemViewModel = new LimitsTabItemViewModel(_robotEditor);
            view.DataContext = LimitsTabItemViewModel;

            var host = new ElementHost { Child = view, Dock = DockStyle.Fill };
            Controls.Add(host);
        }

        public void Reload()
        {
            if (_reloading || LimitsTabItemViewModel == null)
                return;


            _reloading = true;
            LimitsTabItemViewModel.ReducedAxisSpeedViewItems.Clear();
            LimitsTabItemViewModel.ReloadReducedAxisSpeedSettingsMainKinematic();
            LimitsTabItemViewModel.ReloadReducedAxisSpeedSettingsToolKinematic();
            // False when there is no editor or when it reports no main kinematics.
            LimitsTabItemViewModel.HasMainKinematic = _robotEditor?.GetMainKinematics(false) != null;
            _reloading = false;
        }

        /// <summary>
        /// Reduced axis speed edits are written into the robot object by the
        /// ReducedAxisSpeedViewItem.Value setter as soon as they are made, so nothing is left to
        /// flush here.
        /// </summary>
        public void Save(bool commit)
        {
            // Nothing to do here
        }


        protected override void OnHandleDestroyed(EventArgs e)
        {
            if (_robotEditor != null)
            {
                _robotEditor.EditorIsInitialized -= OnEditorIsInitialized;
            }
            LimitsTabItemViewModel?.PrepareDispose();
            base.OnHandleDestroyed(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (_robotEditor != null)
            {
                _robotEditor.EditorIsInitialized -= OnEditorIsInitialized;
            }
            base.Dispose(disposing);
        }
    }
}
