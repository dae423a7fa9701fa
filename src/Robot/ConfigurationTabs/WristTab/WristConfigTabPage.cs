/*
 * Windows Forms tab page that hosts the WPF tool view and forwards reload and save requests to a
 * WristTabItemViewModel. The view and the view model are created only when the editor raises
 * EditorIsInitialized, so before that point Reload and Save do nothing. Both OnHandleDestroyed and
 * Dispose remove the subscription to the editor.
 */
using _3S.CoDeSys.AxisGroupEditor;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Zallevia.Robotics.Robot.RobotObject;
using Zallevia.Robotics.Helper;

namespace Zallevia.Robotics.Robot.ConfigurationTabs.WristTab
{
    public class WristConfigTabPage : TabPage, IDisposable
    {
        private WristTabItemViewModel ToolTabItemViewModel { get; set; }
        private readonly IControlCreation _controlCreation;
        private readonly RobotEditor _robotEditor;
        /// <summary>
        /// Guards Reload against re-entry while the tool configurator is being rebuilt.
        /// </summary>
        private bool _reloading;

        public WristConfigTabPage(string name, RobotEditor editor) : base(name)
        {
            _robotEditor = editor;
            // The editor must not be null, since it is dereferenced here to subscribe.
            editor.EditorIsInitialized += OnEditorIsInitialized;
            _controlCreation = KinematicsHelper.CONTROL_CREATION;
        }

        private void OnEditorIsInitialized(object sender, EventArgs e)
        {
            var view = new ToolConfigView { DataContext = ToolTabItemViewModel };
            ToolTabItemViewModel = new WristTabItemViewModel(_robotEditor);
            view.DataContext = ToolTabItemViewModel;

            var host = new ElementHost { Child = view, Dock = DockStyle.Fill };
            Controls.Add(host);
        }

        public void Reload()
        {
            if (_reloading || ToolTabItemViewModel == null)
                return;
            _reloading = true;
            ToolTabItemViewModel.ReloadToolKinematicsConfigurator();
            _reloading = false;
        }

        public void Save(bool commit)
        {
            // Does nothing until the editor is initialized, or when no tool configurator was
            // created because the tool kinematics are not configurable.
            ToolTabItemViewModel?.ToolKinematicsConfigurator?.Save(commit);
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            if (_robotEditor != null)
            {
                _robotEditor.EditorIsInitialized -= OnEditorIsInitialized;
            }
            ToolTabItemViewModel?.PrepareDispose();
            base.OnHandleDestroyed(e);
        }

        /// <summary>
        /// Overrides the base Dispose, so this runs however the page is disposed.
        /// </summary>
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
