/*
 * A sidebar tab that shows its content in a popup rather than a tab panel. The template's toggle
 * button drives the popup: checking it opens the popup and raises PopupOpened so the owning
 * sidebar can close any other popup, and unchecking closes it. OpenPopup and ClosePopup keep the
 * button and the popup in step, and both depend on OnApplyTemplate having found the two template
 * parts.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace item.FenriVo.Wpf.Controls;

[TemplatePart(Name = "PART_ToggleButton", Type = typeof(ToggleButton))]
[TemplatePart(Name = "PART_Popup", Type = typeof(Popup))]
public class CollapsingSidebarItem : TabItem
{
    private ToggleButton? _toggleButton;
    private Popup? _popup;

    public static readonly DependencyProperty TitleProperty
        = DependencyProperty.Register(nameof(Title), typeof(string), typeof(CollapsingSidebarItem));

    public static readonly DependencyProperty ImageSourceProperty
        = DependencyProperty.Register(nameof(ImageSource), typeof(ImageSource), typeof(CollapsingSidebarItem));

    /// <summary>
    /// Bubbling, so CollapsingSidebar receives it through the handler it adds in its constructor.
    /// </summary>
    public static readonly RoutedEvent PopupOpenedEvent
        = EventManager.RegisterRoutedEvent("PopupOpened", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(CollapsingSidebarItem));

    public ImageSource ImageSource
    {
        get => (ImageSource)GetValue(ImageSourceProperty);
        set => SetValue(ImageSourceProperty, value);
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public static readonly DependencyProperty HideArrowProperty
        = DependencyProperty.Register(nameof(HideArrow), typeof(bool), typeof(CollapsingSidebarItem));

    public bool HideArrow
    {
        get => (bool)GetValue(HideArrowProperty);
        set => SetValue(HideArrowProperty, value);
    }


    public CollapsingSidebarItem()
    {
        // Checked and Unchecked bubble from any toggle button in the content. Only this item's own
        // button acts, but every such event is marked handled here.
        AddHandler(ToggleButton.UncheckedEvent, new RoutedEventHandler(OnToggleButtonUnchecked));
        AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(OnToggleButtonChecked));
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        CollapsingSidebar parent = this.GetParent<CollapsingSidebar>();

        // Suppress click if we are on the border for resizing, otherwise the item will popup
        if (parent.Cursor != Cursors.SizeWE)
        {
            base.OnMouseLeftButtonDown(e);
        }
    }

    private void OnToggleButtonUnchecked(object sender, RoutedEventArgs e)
    {
        if (e.OriginalSource == _toggleButton)
        {
            ClosePopup();
        }

        e.Handled = true;
    }

    private void OnToggleButtonChecked(object sender, RoutedEventArgs e)
    {
        if (e.OriginalSource == _toggleButton)
        {
            OpenPopup();
        }

        e.Handled = true;
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        _toggleButton = Template.FindName("PART_ToggleButton", this) as ToggleButton;
        _popup        = Template.FindName("PART_Popup", this)        as Popup;
    }

    /// <summary>
    /// Setting IsChecked to false raises Unchecked, which calls this method again; the nested call
    /// finds both values already false.
    /// </summary>
    internal void ClosePopup()
    {
        _toggleButton!.IsChecked = false;
        _popup!.IsOpen           = false;
    }

    /// <summary>
    /// Called from code while the button is unchecked, setting IsChecked raises Checked, which
    /// re-enters this method first, so PopupOpened is raised twice. The sidebar ignores the repeat
    /// because the item is already active.
    /// </summary>
    internal void OpenPopup()
    {
        _toggleButton!.IsChecked = true;
        _popup!.IsOpen           = true;

        RoutedEventArgs routedEventArgs = new RoutedEventArgs(PopupOpenedEvent);
        RaiseEvent(routedEventArgs);
    }
}
