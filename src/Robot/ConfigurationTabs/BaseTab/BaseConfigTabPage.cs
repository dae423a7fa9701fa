/*
 * Builds the base settings tab as a WinForms page that hosts a WPF view, but only after the editor
 * signals it is initialized. The constructor subscribes to EditorIsInitialized, and the handler
 * creates a BaseConfigView bound to a new BaseTabItemViewModel inside a docked ElementHost. Handle
 * destruction and disposal both detach that handler, and handle destruction also lets the view
 * model prepare for disposal.
 */
using System;
using System.Windows;
using System.Windows.Forms.Integration;
using Zallevia.Robotics.Resources;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Objects;
using Zallevia.Robotics.Helper;
using System.Windows.Forms;
using Zallevia.Robotics.Robot.RobotObject;

namespace Zallevia.Robotics.Robot.ConfigurationTabs.BaseTab
{
    public class BaseConfigTabPage : System.Windows.Forms.TabPage
    {
        private readonly RobotEditor _robotEditor;

        private BaseTabItemViewModel BaseTabItemViewModel { get; set; }

        public BaseConfigTabPage(string name, RobotEditor editor) : base(name)
        {
            _robotEditor = editor;
            // Until this event fires, the page has no child controls.
            editor.EditorIsInitialized += OnEditorIsInitialized;
        }

        private void OnEditorIsInitialized(object sender, EventArgs e)
        {
            var baseConfigView = new BaseConfigView();
            BaseTabItemViewModel = new BaseTabItemViewModel(_robotEditor);
            baseConfigView.DataContext = BaseTabItemViewModel;
            // Fill docking makes the hosted WPF view take up the whole tab area.
            ElementHost elementHost = new ElementHost() { Child = baseConfigView, Dock = System.Windows.Forms.DockStyle.Fill };
            Controls.Add(elementHost);
        }

        public void Reload()
        {
        }

        public void Save(bool commit)
        {
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            if (_robotEditor != null)
            {
                _robotEditor.EditorIsInitialized -= OnEditorIsInitialized;
            }
            // Null-conditional because the view model exists only if the initialized handler has
            // run.
            BaseTabItemViewModel?.PrepareDispose();
            base.OnHandleDestroyed(e);
        }

        /// <summary>
        /// Overrides TabPage.Dispose, so a call through a base type reference unsubscribes too.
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
