/*
 * Overlay that, when it becomes visible, remembers the element that holds keyboard focus and takes
 * focus itself. When it is hidden or collapsed again, it hands focus back to that element and
 * forgets it.
 */
using System.Windows;
using System.Windows.Controls;
using Keyboard = System.Windows.Input.Keyboard;

namespace item.FenriVo.Wpf.Controls;

public class LoadingScreen : UserControl
{
    private IInputElement _focusedElement;

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);

        if (e.Property == UIElement.VisibilityProperty)
        {
            if ((Visibility)e.NewValue == Visibility.Visible)
            {
                _focusedElement = Keyboard.FocusedElement;
                Focus();
            }
            else if (_focusedElement != null)
            {
                _focusedElement.Focus();
                _focusedElement = null;
            }
        }
    }
}
