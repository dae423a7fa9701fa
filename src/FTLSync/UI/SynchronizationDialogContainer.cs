/*
 * Builds the view model from the project handle, object GUID and compare mode and makes it the
 * data context of the WPF dialog, which an ElementHost stretches over the whole form. The view
 * model's close request closes the form, and disposing the form disposes the view model, so the
 * two share one lifetime.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Zallevia.Robotics.FTLSync.Model;

namespace Zallevia.Robotics.FTLSync.UI
{
    /// <summary>
    /// Modal window hosting the WPF synchronization dialog over its view model; the comparison
    /// starts when the window is shown.
    /// </summary>
    public class SynchronizationDialogContainer : Form
    {
        private readonly FTLSyncDialogViewModel _viewModel;

        public SynchronizationDialogContainer(int projectHandle, Guid codesysObjectGuid, CompareMode compareMode)
        {
            _viewModel = FTLSyncDialogViewModel.Create(projectHandle, codesysObjectGuid, compareMode);
            _viewModel.CloseRequested += (sender, e) => Close();
            Text = Resources.Resources.SyncDialogHeaderText;
            Width = 900;
            Height = 600;
            StartPosition = FormStartPosition.CenterParent;
            Controls.Add(CreateDialogHost());
            // Subscribing to Shown, rather than calling from the constructor, holds the comparison
            // back until the form is first displayed.
            Shown += async (sender, e) => await _viewModel.CompareAsync();
        }

        private ElementHost CreateDialogHost()
        {
            return new ElementHost { Dock = DockStyle.Fill, Child = new SynchronizationDialog { DataContext = _viewModel } };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _viewModel.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
