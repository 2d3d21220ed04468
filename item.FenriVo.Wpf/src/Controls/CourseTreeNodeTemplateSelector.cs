/*
 * Picks the data template for a course tree node: items whose runtime type is exactly
 * MultiEditTreeNode get MultipleNodesTemplate, and every other item gets SingleNodeTemplate.
 */
using item.FenriVo.Wpf.ViewModels.FunctionalAreas.Positioning;

using System.Windows;
using System.Windows.Controls;

namespace item.FenriVo.Wpf.Controls
{
    /// <summary>
    /// Template selector for nodes in the course tree.
    /// </summary>
    public class CourseTreeNodeTemplateSelector : DataTemplateSelector
    {
        #region Get/Set

        public DataTemplate SingleNodeTemplate { get; set; }
        public DataTemplate MultipleNodesTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The type is compared exactly, so a subclass of MultiEditTreeNode falls through to
            // SingleNodeTemplate. A null item also falls through, because null?.GetType() is null.
            if (item?.GetType() == typeof(MultiEditTreeNode))
            {
                return MultipleNodesTemplate;
            }

            return SingleNodeTemplate;
        }
        #endregion
    }
}
