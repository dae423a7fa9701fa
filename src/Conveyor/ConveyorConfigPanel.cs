/*
 * WinForms panel that hosts the WPF conveyor configuration view. The constructor only subscribes
 * to the editor's EditorIsInitialized event, and the handler then builds the view and its view
 * model and adds them in an ElementHost that fills the panel. When the handle is destroyed, the
 * subscription is removed and the view model detaches its handlers.
 */
using System;
using System.Windows.Forms.Integration;
using _3S.CoDeSys.AxisGroupEditor;
using Zallevia.Robotics.Helper;

namespace Zallevia.Robotics.Conveyor
{
    public class ConveyorConfigPanel : System.Windows.Forms.Panel
    {
        private readonly IControlCreation _controlCreation;
        private readonly ConveyorEditor _conveyorEditor;

        private ConveyorViewModel ConveyorViewModel { get; set; }

        public ConveyorConfigPanel(string name, ConveyorEditor editor)
        {
            _conveyorEditor = editor;
            editor.EditorIsInitialized += OnEditorIsInitialized;
            _controlCreation = KinematicsHelper.CONTROL_CREATION;
        }

        private void OnEditorIsInitialized(object sender, EventArgs e)
        {
            var cfgView = new ConveyorConfigView();
            ConveyorViewModel = new ConveyorViewModel(_conveyorEditor);
            cfgView.DataContext = ConveyorViewModel;

            var host = new ElementHost
            {
                Child = cfgView,
                Dock = System.Windows.Forms.DockStyle.Fill
            };
            Controls.Add(host);
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            _conveyorEditor.EditorIsInitialized -= OnEditorIsInitialized;

            // Null-conditional because the handle can be destroyed before the editor was ever
            // initialized, in which case no view model exists.
            ConveyorViewModel?.PrepareDispose(_conveyorEditor.ProjectHandle);
            base.OnHandleDestroyed(e);
        }
    }
}
