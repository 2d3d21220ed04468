/*
 * An Expander that starts expanded. When IsCollapsible is false it cannot be collapsed, because
 * IsExpanded is coerced back to true.
 */
using System.Windows.Controls;
using System.Windows;

namespace item.FenriVo.Wpf.Controls
{
    public class GroupBox : Expander
    {
        public static readonly DependencyProperty IsCollapsibleProperty;

        public static readonly DependencyProperty HasSpacingProperty;

        public bool IsCollapsible
        {
            get => (bool)GetValue(IsCollapsibleProperty);
            set => SetValue(IsCollapsibleProperty, value);
        }

        public bool HasSpacing
        {
            get => (bool)GetValue(HasSpacingProperty);
            set => SetValue(HasSpacingProperty, value);
        }

        static GroupBox()
        {
            IsCollapsibleProperty = DependencyProperty.Register(nameof(IsCollapsible), typeof(bool), typeof(GroupBox), new FrameworkPropertyMetadata(true));
            HasSpacingProperty = DependencyProperty.Register(nameof(HasSpacing), typeof(bool), typeof(GroupBox), new FrameworkPropertyMetadata(true));

            // Changes the default to expanded and adds coercion; the Expander's own IsExpanded
            // handling is kept.
            IsExpandedProperty.OverrideMetadata(typeof(GroupBox), new FrameworkPropertyMetadata(true, null, CoerceIsExpanded));
        }

        private static object CoerceIsExpanded(DependencyObject target, object baseValue)
        {
            GroupBox groupBox = (GroupBox)target;
            bool flag = (bool)baseValue;
            // The result is true unless the box is collapsible and the requested value is false.
            // For example, IsCollapsible false with baseValue false still gives true.
            return flag | !groupBox.IsCollapsible;
        }
    }
}
