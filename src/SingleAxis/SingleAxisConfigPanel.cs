/*
 * A Windows Forms panel that hosts the WPF single-axis configuration view. Building is deferred
 * until the editor raises EditorIsInitialized. At that point a view model bound to the editor
 * becomes the view's DataContext, and an ElementHost fills the panel. When the handle is
 * destroyed, the panel unsubscribes and disposes the view model.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace Zallevia.Robotics.SingleAxis
{
    public class SingleAxisConfigPanel : Panel
    {
        private readonly SingleAxisEditor _singleAxisEditor;

        private SingleAxisViewModel SingleAxisViewModel { get; set; }
        private bool _reloading;

        public SingleAxisConfigPanel(string name, SingleAxisEditor editor)
        {
            // The constructor only subscribes. No view exists until the editor reports that it is
            // initialized.
            _singleAxisEditor = editor;
            editor.EditorIsInitialized += OnEditorIsInitialized;
        }

        private void OnEditorIsInitialized(object sender, EventArgs e)
        {
            SingleAxisConfigView singleAxisConfigView = new SingleAxisConfigView();
            SingleAxisViewModel = new SingleAxisViewModel(_singleAxisEditor);
            singleAxisConfigView.DataContext = SingleAxisViewModel;

            // The ElementHost, docked to fill, bridges the WPF view into this Windows Forms panel.
            ElementHost host = new ElementHost { Child = singleAxisConfigView, Dock = DockStyle.Fill };
            this.Controls.Add(host);
        }

        /// <summary>
        /// Unsubscribing keeps the editor from holding on to this panel, and the language model
        /// manager from calling the view model, once its handle is destroyed.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            _singleAxisEditor.EditorIsInitialized -= OnEditorIsInitialized;
            // The view model is null if the editor never initialized. Dispose is called before
            // PrepareDispose.
            SingleAxisViewModel?.Dispose();
            SingleAxisViewModel?.PrepareDispose();
            base.OnHandleDestroyed(e);
        }
    }
}
