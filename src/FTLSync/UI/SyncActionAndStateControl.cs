/*
 * Exposes SelectedAction and ComparisonState as dependency properties, defaulting to None and
 * Unchecked. It requires its template to contain an element named MainGrid. Mouse clicks forwarded
 * by the dialog cycle SelectedAction forward or backward through every SyncAction value, wrapping
 * at both ends.
 */
using Zallevia.Robotics.FTLSync.Model;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Zallevia.Robotics.FTLSync.UI
{
    public class SyncActionAndStateControl : ContentControl
    {
        public static readonly DependencyProperty SelectedActionProperty
            = DependencyProperty.Register("SelectedAction", typeof(SyncAction), typeof(SyncActionAndStateControl), new PropertyMetadata(SyncAction.None));

        public static readonly DependencyProperty ComparisonStateProperty
            = DependencyProperty.Register("ComparisonState", typeof(ComparisonState), typeof(SyncActionAndStateControl), new PropertyMetadata(ComparisonState.Unchecked));

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Fails as soon as the template is applied rather than later, if no MainGrid element
            // exists.
            if (this.GetTemplateChild("MainGrid") == null)
            {
                throw new Exception("Template does not contain an element with name MainGrid");
            }
        }

        public SyncAction SelectedAction
        {
            get { return (SyncAction)GetValue(SelectedActionProperty); }
            set { SetValue(SelectedActionProperty, value); }

        }

        public ComparisonState ComparisonState
        {
            get
            {
                return (ComparisonState)GetValue(ComparisonStateProperty);
            }
            set { SetValue(ComparisonStateProperty, value); }

        }
        protected internal void HandleMouseLeftButtonUpEvent()
        {
            // An Equal item has nothing to sync, so clicks leave its action unchanged.
            if (this.ComparisonState == ComparisonState.Equal)
            {
                return;
            }
            // The enum's integer value is used as an index into GetValues, so this works when the
            // values run 0, 1, 2 and so on. With three values, stepping forward from 2 gives 3,
            // which equals Length and wraps to 0.
            var enumValues = Enum.GetValues(SelectedAction.GetType());
            var intValue = (int)SelectedAction;
            intValue++;
            if (intValue == enumValues.Length)
            {
                intValue = 0;
            }
            SelectedAction = (SyncAction)enumValues.GetValue(intValue);
        }

        protected internal void HandleMouseRightButtonUpEvent()
        {
            if (this.ComparisonState == ComparisonState.Equal)
            {
                return;
            }
            var enumValues = Enum.GetValues(SelectedAction.GetType());
            var intValue = (int)SelectedAction;
            // Stepping back from 0 gives -1, which wraps to the last index, Length - 1.
            intValue--;
            if (intValue == -1)
            {
                intValue = enumValues.Length - 1;
            }
            SelectedAction = (SyncAction)enumValues.GetValue(intValue);
        }
    }
}
