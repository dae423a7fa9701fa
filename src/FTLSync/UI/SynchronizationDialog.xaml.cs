/*
 * Code-behind for the synchronization dialog. Mouse button releases on grid cells go to the one
 * SyncActionAndStateControl inside the cell: the left button steps its action forward and the
 * right button steps it back. The two shift-all buttons call the matching commands when the
 * DataContext is an FTLSyncDialogViewModel.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Zallevia.Robotics.FTLSync.Model;
using Zallevia.ThemeLoader;

namespace Zallevia.Robotics.FTLSync.UI
{
    public partial class SynchronizationDialog : UserControl
    {
        public SynchronizationDialog()
        {
            // InitializeComponent is passed as a delegate so the theme loader can run it as part
            // of loading the theme assemblies.
            ThemeLoaderService.LoadZalleviaThemeDlls(this, InitializeComponent);
        }

        private void UIElement_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            GetSyncActionAndStateControl(sender)?.HandleMouseLeftButtonUpEvent();
        }

        private void UIElement_OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            GetSyncActionAndStateControl(sender)?.HandleMouseRightButtonUpEvent();
        }

        private SyncActionAndStateControl GetSyncActionAndStateControl(object sender)
        {
            // The sender is cast directly to Grid, so these handlers must only be attached to Grid
            // elements, or the cast throws.
            var children = ((Grid)sender).Children;
            // Null is returned unless the grid has exactly one child and that child is the
            // control; the callers' ?. then skips the click.
            if (children.Count != 1)
            {
                return null;
            }
            return children[0] as SyncActionAndStateControl;
        }

        /// <summary>
        /// Does nothing when the DataContext is not the view model or the command is null.
        /// </summary>
        private void ShiftAllSelectedActionsLeft_OnClick(object sender, RoutedEventArgs e)
        {
            (this.DataContext as FTLSyncDialogViewModel)?.ShiftAllSelectedActionsLeftCommand?.Execute(null);
        }

        private void ShiftAllSelectedActionsRight_OnClick(object sender, RoutedEventArgs e)
        {
            (this.DataContext as FTLSyncDialogViewModel)?.ShiftAllSelectedActionsRightCommand?.Execute(null);
        }
    }
}
