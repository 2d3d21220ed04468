/*
 * Menu item carrying an extra Title string dependency property, with no default value, that
 * bindings and its template can read.
 */
namespace item.FenriVo.Wpf.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    public class TitleSeparator : MenuItem
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            name: "Title",
            propertyType: typeof(string),
            ownerType: typeof(TitleSeparator));

        public string Title
        {
            get { return (string)this.GetValue(TitleProperty); }
            set { this.SetValue(TitleProperty, value); }
        }
    }
}
