/*
 * Chooses a grid cell DataTemplate from the runtime type of a compare item. The four templates are
 * plain properties set by whoever builds the selector. The type checks run in order and the first
 * match wins. Items of any other type fall through to the base DataTemplateSelector, which in WPF
 * returns null.
 */
using System.Windows;
using System.Windows.Controls;
using Zallevia.Robotics.FTLSync.Model;

namespace Zallevia.Robotics.FTLSync.UI
{
    public class CompareItemCellTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ProjectItemCellTemplate { get; set; }
        public DataTemplate ProjectVariablesItemCellTemplate { get; set; }
        public DataTemplate RobotVariablesItemCellTemplate { get; set; }

        public DataTemplate ProgramItemCellTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is FTLProjectCompareItem)
            {
                // If a matching template property was never set, null is returned here just as for
                // an unknown item.
                return ProjectItemCellTemplate;
            }
            if (item is FTLProjectVariablesCompareItem)
            {
                return ProjectVariablesItemCellTemplate;
            }
            if (item is RobotVariablesCompareItem)
            {
                return RobotVariablesItemCellTemplate;
            }
            if (item is FTLProgramCompareItem)
            {
                return ProgramItemCellTemplate;
            }
            else
            {
                return base.SelectTemplate(item, container);
            }
        }
    }
}
