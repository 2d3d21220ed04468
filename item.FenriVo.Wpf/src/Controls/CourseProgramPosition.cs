/*
 * A cell for one course-program position that turns clicks, modifier keys and focus changes into
 * caller-supplied commands, each run with DataContext when CanExecute allows. A press on an
 * unselected cell runs its click command at once and suppresses the command on the matching
 * release. On a selected cell the command waits for the release. A single plain click on a focused
 * cell starts inline renaming in the template's text box after 500 ms unless a double click or
 * focus loss stops it first. A static navigation flag shared by all cells tells focus caused by
 * keys or right clicks apart from focus caused by plain clicks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Key = System.Windows.Input.Key;

namespace item.FenriVo.Wpf.Controls;

/// <summary>
///     For some reason the Focus event does not fire when clicking on the currently focused
///     element. Therefore we are handle the focus change by ourself.
/// </summary>
[TemplatePart(Name = "Text", Type = typeof(NumericTextBox))]
public class CourseProgramPosition : Button
{
    /// <summary>
    /// The text box's enabled state is the rename mode: enabled while renaming, disabled otherwise.
    /// </summary>
    private NumericTextBox? _textBox;
    /// <summary>
    /// Created in OnApplyTemplate; fires 500 ms after a qualifying click to begin renaming.
    /// </summary>
    private DispatcherTimer _clickTimer = null!;
    /// <summary>
    /// Set by a single-click press on a focused cell and consumed by the release that starts
    /// _clickTimer.
    /// </summary>
    private bool _wasMouseLeftDown;
    /// <summary>
    /// Set when the press has already run a click command, so the release does not run it again.
    /// </summary>
    private bool _preventMouseUp;

    public static readonly DependencyProperty IndexProperty
        = DependencyProperty.Register(nameof(Index), typeof(double?), typeof(CourseProgramPosition));

    public double? Index
    {
        get => (double?)GetValue(IndexProperty);
        set => SetValue(IndexProperty, value);
    }

    public static readonly DependencyProperty IsActiveProperty
        = DependencyProperty.Register(nameof(IsActive), typeof(bool), typeof(CourseProgramPosition));

    public bool IsActive
    {
        get => (bool)GetValue(IsActiveProperty);
        set => SetValue(IsActiveProperty, value);
    }

    public static readonly DependencyProperty IsEditingProperty
        = DependencyProperty.Register(nameof(IsEditing), typeof(bool), typeof(CourseProgramPosition));

    public bool IsEditing
    {
        get => (bool)GetValue(IsEditingProperty);
        set => SetValue(IsEditingProperty, value);
    }

    public static readonly DependencyProperty IsDuplicateProperty
        = DependencyProperty.Register(nameof(IsDuplicate), typeof(bool), typeof(CourseProgramPosition));

    public bool IsDuplicate
    {
        get => (bool)GetValue(IsDuplicateProperty);
        set => SetValue(IsDuplicateProperty, value);
    }

    public static readonly DependencyProperty IsSelectedProperty
        = DependencyProperty.Register(nameof(IsSelected), typeof(bool), typeof(CourseProgramPosition));

    public bool IsSelected
    {
        get => (bool)GetValue(IsSelectedProperty);
        set => SetValue(IsSelectedProperty, value);
    }

    public static readonly DependencyProperty LeftClickCommandProperty
        = DependencyProperty.Register(nameof(LeftClickCommand), typeof(RoutedCommand), typeof(CourseProgramPosition));

    public RoutedCommand LeftClickCommand
    {
        get => (RoutedCommand)GetValue(LeftClickCommandProperty);
        set => SetValue(LeftClickCommandProperty, value);
    }

    public static readonly DependencyProperty ControlLeftClickCommandProperty
        = DependencyProperty.Register(nameof(ControlLeftClickCommand), typeof(RoutedCommand), typeof(CourseProgramPosition));

    public RoutedCommand ControlLeftClickCommand
    {
        get => (RoutedCommand)GetValue(ControlLeftClickCommandProperty);
        set => SetValue(ControlLeftClickCommandProperty, value);
    }

    public static readonly DependencyProperty RightClickCommandProperty
        = DependencyProperty.Register(nameof(RightClickCommand), typeof(RoutedCommand), typeof(CourseProgramPosition));

    public RoutedCommand RightClickCommand
    {
        get => (RoutedCommand)GetValue(RightClickCommandProperty);
        set => SetValue(RightClickCommandProperty, value);
    }

    public static readonly DependencyProperty GotFocusCommandProperty = DependencyProperty.Register(nameof(GotFocusCommand), typeof(RoutedCommand), typeof(CourseProgramPosition));

    public RoutedCommand GotFocusCommand
    {
        get => (RoutedCommand)GetValue(GotFocusCommandProperty);
        set => SetValue(GotFocusCommandProperty, value);
    }

    public static readonly DependencyProperty GotShiftFocusCommandProperty =
        DependencyProperty.Register(nameof(GotShiftFocusCommand), typeof(RoutedCommand), typeof(CourseProgramPosition));

    public RoutedCommand GotShiftFocusCommand
    {
        get => (RoutedCommand)GetValue(GotShiftFocusCommandProperty);
        set => SetValue(GotShiftFocusCommandProperty, value);
    }

    public static readonly DependencyProperty GotShiftControlFocusCommandProperty =
        DependencyProperty.Register(nameof(GotShiftControlFocusCommand), typeof(RoutedCommand), typeof(CourseProgramPosition));

    public RoutedCommand GotShiftControlFocusCommand
    {
        get => (RoutedCommand)GetValue(GotShiftControlFocusCommandProperty);
        set => SetValue(GotShiftControlFocusCommandProperty, value);
    }

    public static RoutedCommand RenameCommand { get; private set; }

    public static RoutedCommand ConfirmCommand { get; private set; }

    public static RoutedCommand CancelCommand { get; private set; }

    /// <summary>
    /// RenameCommand is raised by F3 within the cell; Confirm and Cancel are given no gestures
    /// here.
    /// </summary>
    static CourseProgramPosition()
    {
        RenameCommand = new RoutedCommand("RenameCommand", typeof(CourseProgramPosition));
        RenameCommand.InputGestures.Add(new KeyGesture(Key.F3));

        ConfirmCommand = new RoutedCommand("ConfirmCommand", typeof(CourseProgramPosition));
        CancelCommand  = new RoutedCommand("CancelCommand", typeof(CourseProgramPosition));
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        _textBox = Template.FindName("Text", this) as NumericTextBox;

        // Leaving the text box by any means ends renaming as confirmed.
        _textBox!.LostKeyboardFocus += (sender, e) =>
        {
            ConfirmRenaming();
            e.Handled = true;
        };

        _clickTimer          =  new DispatcherTimer();
        _clickTimer.Interval =  TimeSpan.FromMilliseconds(500);
        _clickTimer.Tick     += OnTimerTick;

        CommandBindings.Add(new CommandBinding(RenameCommand, (sender, e) => BeginRenaming()));
        CommandBindings.Add(new CommandBinding(ConfirmCommand, (sender, e) => ConfirmRenaming()));
        CommandBindings.Add(new CommandBinding(CancelCommand, (sender, e) => CancelRenaming()));
    }

    /// <summary>
    /// Confirm and Cancel both only disable the text box; neither restores nor writes the text in
    /// this class.
    /// </summary>
    private void BeginRenaming()
    {
        _textBox.IsEnabled = true;
        _textBox.Focus();
    }

    private void ConfirmRenaming()
    {
        _textBox.IsEnabled = false;
    }

    private void CancelRenaming()
    {
        _textBox.IsEnabled = false;
    }

    protected override void OnContextMenuOpening(ContextMenuEventArgs e)
    {
        // For some reason we allways get this event for empty cells... So lets
        // check if we want to show the context menue. If not cancel it.
        e.Handled = !IsFocused && !IsSelected;
    }

    // Here we check if the user starts using the keyboard for navigation. The focus could be lost when opening
    // the insert window, for example.
    protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
    {
        if (!IsSelected)
        {
            if (RightClickCommand?.CanExecute(DataContext, this) ?? false)
            {
                RightClickCommand.Execute(DataContext, this);
            }
        }

        // Set only for unselected cells, so the focus this press brings runs the focus commands;
        // for a selected cell it is cleared, and OnGotFocus returns early.
        _isNavigating = !IsSelected;
    }

    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        base.OnPreviewMouseLeftButtonDown(e);

        // Handle click on unselected element
        if (!IsSelected)
        {
            // Alt alone or Control alone selects ControlLeftClickCommand; combinations such as
            // Control+Shift match neither branch.
            if (Keyboard.Modifiers == ModifierKeys.Alt
                || Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (ControlLeftClickCommand?.CanExecute(DataContext, this) ?? false)
                {
                    ControlLeftClickCommand.Execute(DataContext, this);
                    // The command has already run on press, so the release must not run it again.
                    _preventMouseUp = true;
                    return;
                }
            }

            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                if (LeftClickCommand?.CanExecute(DataContext, this) ?? false)
                {
                    LeftClickCommand.Execute(DataContext, this);
                    _preventMouseUp = true;
                    return;
                }
            }
        }

        // Handle click on selected element
        if (Keyboard.Modifiers != ModifierKeys.None)
        {
            return;
        }

        if (_wasMouseLeftDown && _clickTimer.IsEnabled)
        {
            _wasMouseLeftDown = false;
            _clickTimer.Stop();
            return;
        }

        // Only the first click of a focused cell arms renaming. The second press of a double click
        // has ClickCount 2, so its release stops the timer instead.
        if (e.ClickCount == 1 && IsFocused)
        {
            _wasMouseLeftDown = true;
        }
    }

    protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        base.OnPreviewMouseLeftButtonUp(e);

        // Execute command only on mouse up to avoid dragging if something has been clicked
        if (!_preventMouseUp)
        {
            // Only Control is checked here, while the press also accepts Alt.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (ControlLeftClickCommand?.CanExecute(DataContext, this) ?? false)
                {
                    ControlLeftClickCommand.Execute(DataContext, this);
                }
            }

            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                if (LeftClickCommand?.CanExecute(DataContext, this) ?? false)
                {
                    LeftClickCommand.Execute(DataContext, this);
                }
            }
        }

        // Reset on every release so the suppression covers exactly one press and release pair.
        _preventMouseUp = false;

        if (Keyboard.Modifiers != ModifierKeys.None)
        {
            return;
        }

        // Example: clicking a focused, selected cell sets the flag on press, and the release
        // starts the timer; 500 ms later OnTimerTick begins renaming. Any other plain release
        // stops a pending timer.
        if (_wasMouseLeftDown && IsFocused)
        {
            _wasMouseLeftDown = false;
            _clickTimer.Start();
        }
        else
        {
            _clickTimer.Stop();
        }
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        base.OnPreviewKeyDown(e);

        // Recognize Tab and the arrow keys
        if (e.Key == Key.Tab || e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Right || e.Key == Key.Left)
        {
            // Set before the focus moves, so the cell that receives focus runs its focus commands.
            _isNavigating = true;
        }
    }

    /// <summary>
    /// Static, so it is shared by every cell: one cell's key or right-click handler sets it, and
    /// whichever cell gets focus next reads and clears it.
    /// </summary>
    private static bool _isNavigating;

    protected override void OnGotFocus(RoutedEventArgs e)
    {
        base.OnGotFocus(e);

        // A selected cell focused by a plain click runs no focus command.
        if (!_isNavigating && IsSelected)
        {
            return;
        }

        // HasFlag requires both Shift and Control, and extra modifiers such as Alt still match.
        // Shift alone runs GotShiftFocusCommand, and unmodified focus runs GotFocusCommand only
        // while navigating.
        if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift | ModifierKeys.Control))
        {
            if (GotShiftControlFocusCommand?.CanExecute(DataContext, this) ?? false)
            {
                GotShiftControlFocusCommand.Execute(DataContext, this);
            }
        }
        else
        {
            if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                if (GotShiftFocusCommand?.CanExecute(DataContext, this) ?? false)
                {
                    GotShiftFocusCommand.Execute(DataContext, this);
                }
            }
            else
            {
                if (Keyboard.Modifiers == ModifierKeys.None && _isNavigating)
                {
                    if (GotFocusCommand?.CanExecute(DataContext, this) ?? false)
                    {
                        GotFocusCommand.Execute(DataContext, this);
                    }
                }
            }
        }

        // Cleared after every focus, so a later mouse-driven focus is not taken for navigation.
        _isNavigating = false;
    }

    protected override void OnLostFocus(RoutedEventArgs e)
    {
        base.OnLostFocus(e);

        // Losing focus cancels a pending rename.
        _clickTimer.Stop();
    }

    private void OnTimerTick(object sender, EventArgs e)
    {
        // Stopped first, so the timer fires only once per armed click.
        _clickTimer.Stop();
        BeginRenaming();
    }
}
