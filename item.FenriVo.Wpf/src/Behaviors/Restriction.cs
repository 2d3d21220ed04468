/*
 * Attached behaviors that show, hide or lock an element according to the expert and god mode flags
 * of the nearest FunctionalArea found as a DataContext up the visual tree. IsVisible drives
 * Visibility, and IsEditable drives the element's own IsReadOnly property. When editing is
 * blocked, a mouse press shows a message chosen by MessageKey. The flags are read only when one of
 * these attached values changes, and Undefined skips the mode lookup.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace item.FenriVo.Wpf.Behaviors
{
    public static class Restriction
    {
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.RegisterAttached("IsVisible", typeof(VisibilityMode), typeof(Restriction),
                new FrameworkPropertyMetadata(VisibilityMode.Undefined, IsVisibleChanged));

        public static void SetIsVisible(UIElement element, VisibilityMode value) =>
            element.SetValue(IsVisibleProperty, value);
        public static VisibilityMode GetIsVisible(UIElement element) =>
            (VisibilityMode)element.GetValue(IsVisibleProperty);

        private static void IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)sender;
            VisibilityMode visibilityMode = GetIsVisible(element);

            if(visibilityMode != VisibilityMode.Undefined)
            {
                FenriVo.Wpf.ViewModels.FunctionalArea area = FindDataContext<FenriVo.Wpf.ViewModels.FunctionalArea>(element);

                // Nothing is applied when no FunctionalArea with Options is found.
                if (area?.Options is not null)
                {
                    UpdateVisibility(element, area.Options.IsExpertModeActive, area.Options.IsGodModeActive);
                }
            }
        }

        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.RegisterAttached("IsEditable", typeof(VisibilityMode), typeof(Restriction),
                new FrameworkPropertyMetadata(VisibilityMode.Undefined, IsEditableChanged));

        public static void SetIsEditable(UIElement element, VisibilityMode value) =>
            element.SetValue(IsEditableProperty, value);
        public static VisibilityMode GetIsEditable(UIElement element) =>
            (VisibilityMode)element.GetValue(IsEditableProperty);

        private static void IsEditableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)sender;
            VisibilityMode visibilityMode = GetIsEditable(element);
            
            // The hint handler is always removed first, so a value change never leaves it attached
            // twice; UpdateIsReadOnly adds it back when editing stays blocked.
            element.PreviewMouseDown -= OnPreviewMouseDown;

            if (visibilityMode != VisibilityMode.Undefined)
            {
                FenriVo.Wpf.ViewModels.FunctionalArea area = FindDataContext<FenriVo.Wpf.ViewModels.FunctionalArea>(element);

                if (area?.Options is not null)
                {
                    UpdateIsReadOnly(element, area.Options.IsExpertModeActive, area.Options.IsGodModeActive);
                }
            }
        }

        public static readonly DependencyProperty MessageKeyProperty =
            DependencyProperty.RegisterAttached("MessageKey", typeof(string), typeof(Restriction));

        public static void SetMessageKey(UIElement element, string value) =>
            element.SetValue(MessageKeyProperty, value);
        public static string GetMessageKey(UIElement element) =>
            (string)element.GetValue(MessageKeyProperty);

        private static void UpdateVisibility(UIElement element, bool isExpertModeActive, bool isGodModeActive)
        {
            // God mode shows every restricted element. Otherwise Expert is shown only in expert
            // mode, Simple only outside it, and God never; any other value makes WPF re-evaluate
            // Visibility instead of setting it.
            if (isGodModeActive)
                element.SetValue(UIElement.VisibilityProperty, Visibility.Visible);
            else
                switch (GetIsVisible(element))
                {
                    case VisibilityMode.Expert:
                        element.SetValue(UIElement.VisibilityProperty, isExpertModeActive ? Visibility.Visible : Visibility.Collapsed);
                        break;
                    case VisibilityMode.Simple:
                        element.SetValue(UIElement.VisibilityProperty, isExpertModeActive ? Visibility.Collapsed : Visibility.Visible);
                        break;
                    case VisibilityMode.God:
                        element.SetValue(UIElement.VisibilityProperty, Visibility.Collapsed);
                        break;
                    default:
                        element.InvalidateProperty(UIElement.VisibilityProperty);
                        break;
                }
        }

        private static void UpdateIsReadOnly(UIElement element, bool isExpertModeActive, bool isGodModeActive)
        {
            System.Type dependencyObjectType = element.GetType();
            // IsReadOnly is looked up by name on the element's runtime type, so the element must
            // expose such a dependency property for the steps below.
            System.ComponentModel.DependencyPropertyDescriptor dpd = System.ComponentModel.DependencyPropertyDescriptor.FromName("IsReadOnly", dependencyObjectType, dependencyObjectType);
            DependencyProperty isReadOnlyProperty = dpd.DependencyProperty;

            // God mode sets IsReadOnly to false and attaches no hint handler.
            if (isGodModeActive)
                element.SetValue(isReadOnlyProperty, false);
            else
                switch (GetIsEditable(element))
                {
                    case VisibilityMode.Expert:
                        element.SetValue(isReadOnlyProperty, !isExpertModeActive);

                        // While the element stays read-only, pressing it shows the hint message.
                        if (!isExpertModeActive)
                            element.PreviewMouseDown += OnPreviewMouseDown;

                        break;
                    case VisibilityMode.Simple:
                        // Simple fields are editable only outside expert mode and never get the
                        // hint handler.
                        element.SetValue(isReadOnlyProperty, isExpertModeActive);
                        break;
                    case VisibilityMode.God:
                        element.SetValue(isReadOnlyProperty, true);

                        // God mode is never active in this branch, so the hint handler is always
                        // added here.
                        if (!isGodModeActive)
                            element.PreviewMouseDown += OnPreviewMouseDown;

                        break;
                    default:
                        // Any other value makes WPF re-evaluate IsReadOnly instead of setting it.
                        element.InvalidateProperty(isReadOnlyProperty);
                        break;
                }
        }

        private static void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            UIElement element = (UIElement)sender;

            string messageKey = GetMessageKey(element);
            // Falls back to the Info_ExpertModeHint key when no MessageKey is set on the element.
            Message.Show(messageKey ?? "Info_ExpertModeHint", "Title_Information", MessageButton.OK);
        }

        /// <summary>
        /// Starts at the item itself and climbs visual parents, returning the first DataContext of
        /// type T, or default once the root has been passed without a match.
        /// </summary>
        private static T FindDataContext<T>(DependencyObject item)
        {
            do
            {
                if (item is FrameworkElement element &&
                    element.DataContext is T context)
                {
                    return context;
                }

                item = VisualTreeHelper.GetParent(item);
            } while (item != null);

            return default;
        }
    }
}
