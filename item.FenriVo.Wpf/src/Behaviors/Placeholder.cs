/*
 * Attached property that stores placeholder text on any element; it has no default and no change
 * callback, so whatever reads it decides how the text is shown.
 */
using System.Windows;

namespace item.FenriVo.Wpf.Behaviors
{
    public static class Placeholder
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.RegisterAttached("Text", typeof(string), typeof(Placeholder));

        public static void SetText(UIElement element, string value) =>
            element.SetValue(TextProperty, value);
        public static string GetText(UIElement element) =>
            (string)element.GetValue(TextProperty);
    }
}
