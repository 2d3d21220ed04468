/*
 * An Expander that opens expanded and cannot be collapsed unless IsCollapsible is true. The static
 * constructor changes IsExpanded's default to true for this type and attaches a coercion that
 * rewrites any false value. HasSpacing is a plain boolean property that defaults to true.
 */
using System.Windows;
using System.Windows.Controls;

namespace item.FenriVo.Wpf.Controls
{
    public class GroupBox : Expander
    {
        public static readonly DependencyProperty IsCollapsibleProperty;
        public static readonly DependencyProperty HasSpacingProperty;

        public GroupBox()
        {
        }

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
            IsCollapsibleProperty =
                DependencyProperty.Register(
                    "IsCollapsible",
                    typeof(bool),
                    typeof(GroupBox),
                    new FrameworkPropertyMetadata(true));
            HasSpacingProperty =
                DependencyProperty.Register(
                    "HasSpacing",
                    typeof(bool),
                    typeof(GroupBox),
                    new FrameworkPropertyMetadata(true));

            // The coercion runs every time IsExpanded is set or re-evaluated, so it applies to
            // bindings, styles and user clicks alike.
            IsExpandedProperty.OverrideMetadata(
                typeof(GroupBox),
                new FrameworkPropertyMetadata(
                    true,
                    null, // PropertyChangedCallback
                    new CoerceValueCallback(CoerceIsExpanded)));
        }

        /// <summary>
        /// Keeps any true value; a false value survives only when IsCollapsible is true. With
        /// IsCollapsible false, setting IsExpanded to false yields true.
        /// </summary>
        private static object CoerceIsExpanded(DependencyObject target, object baseValue)
        {
            var groupBox = (GroupBox)target;
            var expanded = (bool)baseValue;

            return expanded || !groupBox.IsCollapsible;
        }
    }
}
