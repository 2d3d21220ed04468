/*
 * Turns a tab strip into a sidebar whose tabs open their content as popups and whose width can
 * collapse through a toggle command, a forced flag, or dragging its edge down to MinWidth.
 * IsCollapsed is never stored directly: three private flags record why the sidebar is collapsed,
 * and the coercion callback ORs them, so every path sets its flag and then calls CoerceValue.
 * Outside a drag, collapsing and expanding snap Width to MinWidth or the start width. Only one
 * item's popup stays open; the sidebar tracks it weakly and closes it on clicks elsewhere in the
 * parent window or when that window deactivates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace item.FenriVo.Wpf.Controls;

public class CollapsingSidebar : TabControl
{
    /// <summary>
    /// Target is the item whose popup is open, or null when none is.
    /// </summary>
    private WeakReference? _activeItem;
    /// <summary>
    /// Set on Loaded and cleared on Unloaded, so window handlers are attached only while the
    /// sidebar is loaded.
    /// </summary>
    private Window? _parentWindow;
    /// <summary>
    /// These three flags are the only inputs to CoerceIsCollapsed; IsCollapsed is true when any one
    /// of them is set.
    /// </summary>
    private bool _collapsedManually;
    private bool _collapsedByWidth;
    private bool _collapsedForced;
    /// <summary>
    /// Width restored when the sidebar expands outside a drag; fixed at 350 in the constructor.
    /// </summary>
    private readonly double _startWidth;

    public static readonly DependencyProperty DockingModeProperty
        = DependencyProperty.Register(nameof(DockingMode), typeof(DockingMode), typeof(CollapsingSidebar));
    public DockingMode DockingMode
    {
        get => (DockingMode)GetValue(DockingModeProperty);
        set => SetValue(DockingModeProperty, value);
    }

    public static readonly DependencyProperty SidebarTitleProperty
        = DependencyProperty.Register(nameof(SidebarTitle), typeof(string), typeof(CollapsingSidebar));

    public static readonly DependencyProperty IsCollapsedProperty
        = DependencyProperty.Register(nameof(IsCollapsed), typeof(bool), typeof(CollapsingSidebar),
            new FrameworkPropertyMetadata(false, OnIsCollapsedChanged, CoerceIsCollapsed));

    public static readonly DependencyProperty ForceCollapseProperty
        = DependencyProperty.Register(nameof(ForceCollapse), typeof(bool), typeof(CollapsingSidebar),
            new FrameworkPropertyMetadata(false, OnForceCollapseChanged));

    public bool IsCollapsed
    {
        get => (bool)GetValue(IsCollapsedProperty);
        set => SetValue(IsCollapsedProperty, value);
    }

    public bool ForceCollapse
    {
        get => (bool)GetValue(ForceCollapseProperty);
        set => SetValue(ForceCollapseProperty, value);
    }

    public string SidebarTitle
    {
        get => (string)GetValue(SidebarTitleProperty);
        set => SetValue(SidebarTitleProperty, value);
    }

    private static void OnIsCollapsedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) { }

    /// <summary>
    /// Ignores baseValue, so assigning IsCollapsed directly has no effect; only changing a flag and
    /// calling CoerceValue changes it.
    /// </summary>
    private static object CoerceIsCollapsed(DependencyObject sender, object baseValue)
    {
        CollapsingSidebar d = (CollapsingSidebar)sender;

        return d._collapsedManually || d._collapsedByWidth || d._collapsedForced;
    }

    /// <summary>
    /// Clearing ForceCollapse expands the sidebar only if neither the manual flag nor the width
    /// flag is set.
    /// </summary>
    private static void OnForceCollapseChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        CollapsingSidebar d = (CollapsingSidebar)sender;

        d._collapsedForced = (bool)e.NewValue;
        d.CoerceValue(IsCollapsedProperty);
    }

    public static RoutedCommand ToggleCommand { get; private set; }

    static CollapsingSidebar()
    {
        ToggleCommand = new RoutedCommand("ToggleCommand", typeof(CollapsingSidebar));
    }

    public CollapsingSidebar()
    {
        CommandBindings.Add(new CommandBinding(ToggleCommand,
            (sender, e) => Toggle()));

        _activeItem = new WeakReference(null);

        // PopupOpened bubbles up from the items, which lets the sidebar close the previously open
        // popup.
        AddHandler(CollapsingSidebarItem.PopupOpenedEvent,
            new RoutedEventHandler(OnPopupOpened));

        Unloaded += OnElementUnloaded;
        Loaded   += OnElementLoaded;
        
        _startWidth = 350;
    }

    private void OnElementUnloaded(object sender, RoutedEventArgs e)
    {
        if (_parentWindow != null)
        {
            _parentWindow.PreviewMouseDown -= OnParentMouseDown;
            _parentWindow.Deactivated      -= OnParentLostFocus;
        }

        _parentWindow = null;
    }

    private void OnElementLoaded(object sender, RoutedEventArgs e)
    {
        // If no Window is returned, no window handlers are attached, and popups then close only
        // through their own toggle buttons.
        _parentWindow = this.GetParent<Window>();

        if (_parentWindow != null)
        {
            _parentWindow.PreviewMouseDown += OnParentMouseDown;
            _parentWindow.Deactivated      += OnParentLostFocus;
        }
    }

    /// <summary>
    /// The result depends only on the current state: a sidebar collapsed for any reason expands,
    /// otherwise it collapses manually. Example: collapsed by ForceCollapse, a toggle clears every
    /// flag, so IsCollapsed becomes false while ForceCollapse stays true.
    /// </summary>
    private void Toggle()
    {
        _collapsedManually = !IsCollapsed;
        _collapsedByWidth  = false;
        _collapsedForced   = false;
        CoerceValue(IsCollapsedProperty);
    }

    /// <summary>
    /// Shrinking to MinWidth or below marks the sidebar as collapsed by width. Growing above
    /// MinWidth clears all flags only during a drag, so a collapsed sidebar resized by layout stays
    /// collapsed.
    /// </summary>
    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);

        if (sizeInfo.NewSize.Width <= MinWidth)
        {
            if (!IsCollapsed) // Are we collapsing
            {
                _collapsedByWidth = true;
            }
        }
        else
        {
            if (IsCollapsed && _isResizing) // Are we expanding
            {
                _collapsedManually = false;
                _collapsedByWidth  = false;
                _collapsedForced = false;
            }
        }

        CoerceValue(IsCollapsedProperty);
    }

    /// <summary>
    /// A click anywhere in the window outside the active item closes its popup. Clicking another
    /// tab also counts, so the old popup closes before the new one opens.
    /// </summary>
    private void OnParentMouseDown(object sender, RoutedEventArgs e)
    {
        if (_activeItem.Target != null)
        {
            DependencyObject eventSource = (DependencyObject)e.OriginalSource;

            CollapsingSidebarItem? item = eventSource.GetParent<CollapsingSidebarItem>();

            if (item == null || item != _activeItem.Target)
            {
                CloseActivePopup();
            }
        }
    }

    private void OnParentLostFocus(object? sender, EventArgs e)
    {
        CloseActivePopup();
    }

    #region -------- Resizing Code --------
    /// <summary>
    /// True from a left press while the SizeWE cursor is shown until the release.
    /// </summary>
    private bool _isResizing;

    /// <summary>
    /// During a drag the width follows the mouse, so the snap to MinWidth or _startWidth applies
    /// only to IsCollapsed changes made outside a drag.
    /// </summary>
    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        if (!_isResizing)
        {
            if (e.Property.Name == "IsCollapsed")
            {
                if ((bool)e.NewValue)
                {
                    SetValue(WidthProperty, MinWidth);
                }
                else
                {
                    SetValue(WidthProperty, _startWidth);
                }
            }
        }

        base.OnPropertyChanged(e);
    }

    /// <summary>
    /// The mouse is captured on every left press, so move events keep arriving while the pointer is
    /// dragged past the control's bounds.
    /// </summary>
    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        if (Cursor == Cursors.SizeWE)
        {
            _isResizing = true;
                
        }

        base.OnMouseLeftButtonDown(e);
        CaptureMouse();
    }

    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        if (_isResizing)
        {
            _isResizing = false;
        }

        base.OnMouseLeftButtonUp(e);
        ReleaseMouseCapture();
    }

    protected override void OnMouseEnter(MouseEventArgs e)
    {
        DetermineMouseState(e);
        base.OnMouseEnter(e);
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
        DetermineMouseState(e);
        base.OnMouseLeave(e);
    }

    /// <summary>
    /// The new width is ActualWidth minus pointer X for right docking, otherwise pointer X.
    /// Example: right-docked, ActualWidth 300, X 40 gives 260. Values within 8 of MinWidth snap to
    /// MinWidth, and values at or above MaxWidth clamp to it.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
        if (_isResizing)
        {
            Point position = Mouse.GetPosition(this);

            double width = ActualWidth;

            if(DockingMode == DockingMode.Right)
            {
                width = ActualWidth - position.X;
            }
            else
            {
                width = position.X;
            }

            if (width >= MaxWidth)
            {
                Width = MaxWidth;
            }
            else if (width > MinWidth + 8)
            {
                Width = width;
            }
            else
            {
                Width = MinWidth;
            }
        }
        else
        {
            DetermineMouseState(e);
        }

        base.OnMouseMove(e);
    }

    /// <summary>
    /// divider is the pointer's distance from the left edge when DockingMode is Right, otherwise
    /// from the right edge, the edge that OnMouseMove measures the width from; within 8 units the
    /// SizeWE cursor is shown. Other handlers test this cursor to decide whether a press starts a
    /// resize.
    /// </summary>
    private void DetermineMouseState(MouseEventArgs e)
    {
        var position = Mouse.GetPosition(this);

        double divider = 0;

        if (DockingMode == DockingMode.Right)
        {
            divider = position.X;
        }
        else
        {
            divider = ActualWidth - position.X;
        }

        if (divider <= 8)
        {
            Cursor = Cursors.SizeWE;
        }
        else
        {
            Cursor = null;
        }
    }
    #endregion

    #region PopUp

    /// <summary>
    /// Only one popup stays open: a different item's popup is closed before the sender becomes
    /// active.
    /// </summary>
    private void OnPopupOpened(object sender, RoutedEventArgs e)
    {
        CollapsingSidebarItem? item = e.OriginalSource as CollapsingSidebarItem;

        if (item != _activeItem.Target)
        {
            CloseActivePopup();
        }

        _activeItem.Target = item;
    }

    private void CloseActivePopup()
    {
        if (_activeItem.Target is CollapsingSidebarItem tabItem)
        {
            tabItem.ClosePopup();
        }

        // Clearing Target makes a repeated call do nothing.
        _activeItem.Target = null;
    }
    #endregion

    #region Overrides
    /// <summary>
    /// Items that are neither a CollapsingSidebarItem nor a Separator are wrapped in a new
    /// CollapsingSidebarItem.
    /// </summary>
    protected override DependencyObject GetContainerForItemOverride()
    {
        return new CollapsingSidebarItem();
    }

    protected override bool IsItemItsOwnContainerOverride(object item)
    {
        return item is CollapsingSidebarItem || item is Separator;
    }
    #endregion
}
