/*
 * A text box that stays read-only and unfocusable until F2 makes it editable, and locks again on
 * confirm, cancel or loss of keyboard focus. It keeps the text from before editing so that cancel
 * can restore it. When editing ends by command, it returns focus to the linked Position cell.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace item.FenriVo.Wpf.Controls;

public class CourseProgramPositionLabel : TextBox
{
    public static readonly DependencyProperty PositionProperty =
        DependencyProperty.Register(nameof(Position), typeof(CourseProgramPosition), typeof(CourseProgramPositionLabel));

    public CourseProgramPosition Position
    {
        get => (CourseProgramPosition)GetValue(PositionProperty);
        set => SetValue(PositionProperty, value);
    }

    /// <summary>
    /// Separate instances from CourseProgramPosition's own commands; here renaming is bound to F2.
    /// </summary>
    public static RoutedCommand RenameCommand { get; private set; }

    public static RoutedCommand ConfirmCommand { get; private set; }

    public static RoutedCommand CancelCommand { get; private set; }

    static CourseProgramPositionLabel()
    {
        RenameCommand = new RoutedCommand("RenameCommand", typeof(CourseProgramPosition));
        RenameCommand.InputGestures.Add(new KeyGesture(Key.F2));

        ConfirmCommand = new RoutedCommand("ConfirmCommand", typeof(CourseProgramPosition));
        CancelCommand  = new RoutedCommand("CancelCommand", typeof(CourseProgramPosition));
    }

    /// <summary>
    /// Read-only and unfocusable is the resting state; only BeginRenaming lifts both.
    /// </summary>
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // Default property
        IsReadOnly = true;
        Focusable  = false;

        CommandBindings.Add(new CommandBinding(RenameCommand, (sender, e) => BeginRenaming()));
        CommandBindings.Add(new CommandBinding(ConfirmCommand, (sender, e) => ConfirmRenaming()));
        CommandBindings.Add(new CommandBinding(CancelCommand,  (sender, e) => CancelRenaming()));
    }

    /// <summary>
    /// Focus loss commits the edit with keepFocus true, so focus is not handed back to Position
    /// from here.
    /// </summary>
    protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        e.Handled = true;

        ConfirmRenaming(keepFocus: true);
    }

    private string? _previousText;

    private void BeginRenaming()
    {
        // Stored so CancelRenaming can restore it; null until the first rename.
        _previousText = Text;

        IsReadOnly = false;
        Focusable  = true;
        Focus();
        SelectAll();
    }

    // This method will be called when the property or cell containing the text is disabled.
    // If we call it from the LostKeyboardFocus event Command.Rename will result in CanExecute == false.
    // If LostKeyboardFocus would give back the focus, cells with missing text will be 'invalid'.
    // To avoid this problem we do not give back the focus in this case.
    private void ConfirmRenaming(bool keepFocus = false)
    {
        IsReadOnly = true;
        Focusable  = false;

        if (!keepFocus)
        {
            Position?.Focus();
        }
    }

    private void CancelRenaming()
    {
        // Restoring the stored text discards the edit. Example: "A" edited to "B" and cancelled
        // shows "A" again.
        Text = _previousText;

        IsReadOnly = true;
        Focusable  = false;
        Position?.Focus();
    }
}
