/*
 * Button whose IsEnabled is forced off by a disabled visual parent only when OverridesEnabled is
 * false; with the default true, the button keeps its own IsEnabled value.
 */
namespace item.FenriVo.Wpf.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public class StopButton : Button
    {
        public static readonly DependencyProperty OverridesEnabledProperty;

        public bool OverridesEnabled
        {
            get { return (bool)GetValue(OverridesEnabledProperty); }
            set { SetValue(OverridesEnabledProperty, value); }
        }

        static StopButton()
        {
            OverridesEnabledProperty = DependencyProperty.Register(nameof(OverridesEnabled), typeof(bool), typeof(StopButton), new UIPropertyMetadata(defaultValue: true, propertyChangedCallback: OverridesEnabledChanged));
            IsEnabledProperty.OverrideMetadata(typeof(StopButton), new UIPropertyMetadata(true, null, CoerceIsEnabled));
        }

        /// <summary>
        /// IsEnabled is re-coerced so switching OverridesEnabled takes effect without any other
        /// change.
        /// </summary>
        private static void OverridesEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(IsEnabledProperty);
        }

        private static object CoerceIsEnabled(DependencyObject d, object basevalue)
        {
            // Only the direct visual parent is checked; with no parent, or an enabled one, the
            // base value stands.
            if ((VisualTreeHelper.GetParent(d) is FrameworkElement fe) && (fe.IsEnabled == false) && ((bool)d.GetValue(OverridesEnabledProperty) == false))
            {
                return false;
            }

            return basevalue;
        }
    }
}
