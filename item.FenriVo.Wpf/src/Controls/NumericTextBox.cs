/*
 * Numeric entry control whose template must supply a TextBox named PART_TextHost. The nullable
 * double Value is the source of truth, and the text box shows it rounded to Accuracy decimals.
 * Keystrokes and pastes are filtered before they reach the text, and TextChanged trims extra
 * decimals. The typed text is parsed back into Value only on Return, on focus loss, or when
 * stepping with Up or Down, and SetValue clamps it to Minimum and Maximum unless
 * AllowInvalidValues is set. Changes to Value, to the limits or to Accuracy rerun formatting or
 * validation through property callbacks.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace item.FenriVo.Wpf.Controls
{
    [TemplatePart(Type = typeof(TextBox))]
    public class NumericTextBox : Control
    {
        #region Properties

        /// <summary>
        /// Assigned in OnApplyTemplate and null until then. Several handlers use it directly, so
        /// they need the template applied first.
        /// </summary>
        public TextBox TextBox { get; private set; }

        #region Dependency Properties

        /// <summary>
        /// Null means no value and is shown as empty text. The binding is two-way by default, so a
        /// bound source receives the clamped and parsed values. Every change reformats the text and
        /// recomputes IsValid.
        /// </summary>
        public static readonly DependencyProperty ValueProperty
            = DependencyProperty.Register("Value",
                                          typeof(double?),
                                          typeof(NumericTextBox),
                                          new FrameworkPropertyMetadata(null,
                                                                        FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                        valueChangedCallBack));

        public static readonly DependencyProperty IsReadOnlyProperty
           = DependencyProperty.Register("IsReadOnly",
                                         typeof(bool),
                                         typeof(NumericTextBox));

        /// <summary>
        /// Written only by Validate; see there for the tolerance used.
        /// </summary>
        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }

        public static readonly DependencyProperty IsValidProperty
            = DependencyProperty.Register("IsValid",
                                          typeof(bool),
                                          typeof(NumericTextBox));

        public static readonly DependencyProperty UnitProperty
            = DependencyProperty.Register("Unit",
                                          typeof(string),
                                          typeof(NumericTextBox));

        /// <summary>
        /// Minimum and Maximum default to the whole double range, so without set limits nothing is
        /// clamped. A change re-reads Value from its binding and revalidates, but does not clamp
        /// the current Value.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty
            = DependencyProperty.Register("Minimum",
                                          typeof(double),
                                          typeof(NumericTextBox),
                                          new UIPropertyMetadata(double.MinValue, limitsChangedCallback));

        public static readonly DependencyProperty MaximumProperty
            = DependencyProperty.Register("Maximum",
                                          typeof(double),
                                          typeof(NumericTextBox),
                                          new UIPropertyMetadata(double.MaxValue, limitsChangedCallback));

        /// <summary>
        /// Number of decimals that are shown and that may be typed; 0 forbids the decimal
        /// separator. A change reformats the text but does not revalidate.
        /// </summary>
        public static readonly DependencyProperty AccuracyProperty
            = DependencyProperty.Register("Accuracy",
                                          typeof(int),
                                          typeof(NumericTextBox),
                                          new UIPropertyMetadata(0, accuracyChangedCallback));

        /// <summary>
        /// Null means the step is derived from Accuracy, as described for the Increment property.
        /// </summary>
        public static readonly DependencyProperty IncrementProperty
            = DependencyProperty.Register("Increment",
                                           typeof(double?),
                                           typeof(NumericTextBox));

        /// <summary>
        /// When true, SetValue stores out-of-range numbers unchanged and only IsValid reports them.
        /// </summary>
        public static readonly DependencyProperty AllowInvalidValuesProperty
            = DependencyProperty.Register("AllowInvalidValues",
                                          typeof(bool),
                                          typeof(NumericTextBox),
                                          new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Defaults to true, so Return moves focus to the next element after committing.
        /// </summary>
        public static readonly DependencyProperty AutoTraversalProperty
            = DependencyProperty.Register("AutoTraversal",
                                          typeof(bool),
                                          typeof(NumericTextBox),
                                          new FrameworkPropertyMetadata(true));

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }
        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public string Unit
        {
            get { return (string)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
        }
        #endregion

        public int Accuracy
        {
            get { return (int)GetValue(AccuracyProperty); }
            set { SetValue(AccuracyProperty, value); }
        }

        protected string FormatString
        {
            get
            {
                // With Accuracy 2, 10^2 prints as 100 and each 1 becomes "#,0.", giving #,0.00:
                // grouped digits and two fixed decimals. Accuracy 0 gives #0, with no grouping.
                if (Accuracy > 0)
                {
                    var power = Math.Pow(10, Accuracy).ToString();
                    return power.Replace("1", "#,0.");
                }
                return "#0";
            }
        }

        public double Increment
        {
            get
            {
                // Without an explicit Increment, the step is one unit of the last shown decimal:
                // Accuracy 2 gives 0.01, and Accuracy 0 gives 1.
                var val = (double?)GetValue(IncrementProperty);
                if (!val.HasValue)
                {
                    return Math.Pow(10, -Accuracy);
                }
                else
                {
                    return val.GetValueOrDefault();
                }
            }
            set { SetValue(IncrementProperty, value); }
        }

        #endregion

        #region DependencyProperty CallBacks

        private static void valueChangedCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs on every real change of Value, including changes made by SetValue and by the
            // binding source.
            var numericTextBox = (NumericTextBox)sender;
            numericTextBox.AdjustOutput();
            numericTextBox.Validate();
            numericTextBox.OnValueChanged(numericTextBox.Value.GetValueOrDefault());
        }

        private static void limitsChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var numericTextBox = (NumericTextBox)sender;
            // UpdateTarget pulls Value again from its binding source; an unbound Value is left as
            // it is.
            numericTextBox.RefreshValue();
            numericTextBox.Validate();
        }

        private static void accuracyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var numericTextBox = (NumericTextBox)sender;
            numericTextBox.AdjustTextFormat();
        }

        #endregion

        public event EventHandler ValueChanged;

        #region RoutedCommands

        public static RoutedCommand UpCommand = new RoutedCommand("NumericTextBox.UpCommand", typeof(NumericTextBox));
        public static RoutedCommand DownCommand = new RoutedCommand("NumericTextBox.DownCommand", typeof(NumericTextBox));

        #endregion

        #region Ctor
        /// <summary>
        /// The paste handler sits on the control itself, so pastes into the templated TextBox reach
        /// it as the event bubbles up. Validate runs once so that IsValid starts true for the
        /// default null Value.
        /// </summary>
        public NumericTextBox()
        {
            // Intercept pasting
            DataObject.AddPastingHandler(this, OnTextBoxPaste);
            Validate();
        } 
        #endregion

        #region Method

        /// <summary>
        /// Private one-argument overload, separate from DependencyObject.SetValue, that does
        /// nothing when read-only. Otherwise it clamps: with Minimum 0 and Maximum 10, 12 stores 10
        /// and -3 stores 0, while null fails both comparisons and is stored as null. The text is
        /// always reformatted afterwards, because the Value callback does not run when the stored
        /// number is unchanged.
        /// </summary>
        private void SetValue(double? newValue)
        {
            if (!IsReadOnly)
            {
                if (AllowInvalidValues)
                {
                    Value = newValue;
                }
                else
                {
                    if (newValue < Minimum)
                    {
                        Value = Minimum;
                    }
                    else if (newValue > Maximum)
                    {
                        Value = Maximum;
                    }
                    else
                    {
                        Value = newValue;
                    }
                }
                AdjustTextFormat();
            }
        }

        /// <summary>
        /// Returns the typed number only if the text differs from what the current Value would
        /// display; otherwise it returns Value. This keeps a stored 1.2345 shown as 1.23 from being
        /// overwritten by the rounded text when nothing was edited. Empty or unparseable text also
        /// returns Value, so clearing the box keeps the old number.
        /// </summary>
        private double? ParseValue()
        {
            if (TextBox.Text != (Value.HasValue ? Math.Round(Value.Value, Accuracy, MidpointRounding.AwayFromZero).ToString(FormatString) : string.Empty))
            {
                if (double.TryParse(TextBox.Text,
                                        out double value))
                {
                    return value;
                }
            }
            return Value;
        }

        private void RefreshValue()
        {
            BindingExpression expr = BindingOperations.GetBindingExpression(this, ValueProperty);
            if (expr != null && expr.ParentBinding != null)
                expr.UpdateTarget();
        }

        private void AdjustOutput()
        {
            AdjustTextFormat();
        }

        private void AdjustTextFormat()
        {
            // The caret index is saved and restored around the assignment, because replacing Text
            // would otherwise reset it. The assignment also runs OnTextBoxChanged.
            if (TextBox != null)
            {
                var selectionStart = TextBox.SelectionStart;
                TextBox.Text = Value.HasValue ? Math.Round(Value.Value, Accuracy, MidpointRounding.AwayFromZero).ToString(FormatString) : string.Empty;
                TextBox.SelectionStart = selectionStart;
            }
        }

        /// <summary>
        /// Commits the edited text. A changed number goes through SetValue and is clamped; an
        /// unchanged one just has its display restored. With Accuracy 2 and Value 5, typed text 5
        /// parses to the same 5 and is rewritten as 5.00.
        /// </summary>
        private void ParseTextBox()
        {
            if (IsReadOnly)
                return;

            var parsedValue = ParseValue();
            if (parsedValue != Value)
            {
                SetValue(parsedValue);
            }
            else
            {
                AdjustTextFormat();
            }
        }

        /// <summary>
        /// Steps from the text being typed, so an uncommitted entry is committed and stepped in one
        /// go: text 3.4 with Increment 0.1 stores 3.5, clamped as usual. A null Value with
        /// unparseable text stays null.
        /// </summary>
        private void IncreaseValue()
        {
            if (IsReadOnly)
                return;

            double? val = ParseValue();
            var increment = Increment;
            this.SetValue(val == null ? null : val + increment);
        }

        /// <summary>
        /// Mirror of IncreaseValue, with the step subtracted.
        /// </summary>
        private void DecreaseValue()
        {
            if (IsReadOnly)
                return;

            double? val = ParseValue();
            var increment = Increment;
            this.SetValue(val == null ? null : val - increment);
        }

        private void Validate()
        {
            // The tolerance is half of one tenth of the display step. With Accuracy 2 it is
            // 0.0005, so for Minimum 1 any Value above 0.9995 counts as valid. A null Value fails
            // both comparisons and is valid only through the final null check.
            double halfDisplayIncrement = Math.Pow(10, -1 - Accuracy) / 2;
            this.IsValid = (Value > Minimum - halfDisplayIncrement) && (Value < Maximum + halfDisplayIncrement) || Value == null;
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            var newChar = e.Text;
            // Builds the text the box would hold after this input, with the typed character
            // replacing the current selection.
            var r = TextBox.Text.Remove(TextBox.SelectionStart, TextBox.SelectionLength);
            var t = r.Insert(TextBox.SelectionStart, newChar);

            var canStartWithNewCharacter = true;

            // Typing the separator directly before an existing one would make a doubled separator.
            // The check collapses that pair, and OnTextBoxChanged later collapses the real text in
            // the same way.
            if (r.Contains(decimalSeparator))
            {
                if (TextBox.SelectionStart == r.IndexOf(decimalSeparator))
                {
                    t = t.Replace(separatorGlitch, decimalSeparator);
                }
            }

            double x;
            if (double.TryParse(t, out x))
            {
                // Accepts a parseable result only if the box was empty, the change alters the
                // number beyond leading zeros, or the character is the separator. With text 5,
                // typing 0 before it gives 05, which trims to the same 5 and is rejected.
                canStartWithNewCharacter &= ((r == string.Empty) || t.TrimStart('0') != r.TrimStart('0') || newChar == decimalSeparator);
                // A separator is allowed only when Accuracy is above 0, so an integer field
                // rejects 1.5 outright.
                canStartWithNewCharacter &= !t.Contains(decimalSeparator) || Accuracy > 0;
            }
            else
            {
                // Text that does not parse is accepted only when it is exactly a lone minus sign,
                // so that a negative number can be started.
                canStartWithNewCharacter &= t == "-";
            }

            if (canStartWithNewCharacter)
            {
                isTextChanged = true;
            }

            // Marking the event handled stops the TextBox from inserting the character.
            e.Handled = !canStartWithNewCharacter;

            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Normalises the text after every change, including changes made in code: it collapses a
        /// doubled separator and cuts the text to Accuracy digits after the separator. With
        /// Accuracy 2, 1.2345 becomes 1.23, truncated and not rounded. Without a separator the
        /// cut-off lies at the end, so nothing is removed. A reentrant pass caused by the
        /// assignments finds the text already normalised.
        /// </summary>
        private void OnTextBoxChanged(object sender, TextChangedEventArgs e)
        {
            var caret = TextBox.SelectionStart;

            TextBox.Text = TextBox.Text.Replace(separatorGlitch, decimalSeparator);

            int decimalIndex = TextBox.Text.Contains(decimalSeparator)
                          ? TextBox.Text.IndexOf(decimalSeparator)
                          : TextBox.Text.Length;

            var cutOffIndex = Math.Min(decimalIndex + 1 + Accuracy, TextBox.Text.Length);
            TextBox.Text = TextBox.Text.Substring(0, cutOffIndex);
            TextBox.SelectionStart = caret;

        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // Don't focus away
            if (e.NewFocus == TextBox)
            {
                e.Handled = true;
            }
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // Forwards any focus the control receives, for example by Tab, to the inner TextBox.
            TextBox.Focus();
        }

        #region TextBox Event Handlers
        private void OnTextBoxGotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Focus that returns from a context menu or menu item keeps the current selection.
            // Otherwise, keyboard entry selects the whole text so typing replaces it, and a mouse
            // press clears the selection instead.
            if ((e.OldFocus as ContextMenu == null) && (e.OldFocus as MenuItem == null))
            {
                if (_wasClicked)
                {
                    TextBox.Select(0, 0);
                }
                else
                {
                    TextBox.SelectAll();
                }
            }
            // Cleared on every focus, so that the next focus is judged afresh.
            _wasClicked = false;
        }

        private void OnTextBoxLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Opening the context menu takes keyboard focus, so that case skips committing; any
            // other focus loss commits through ParseTextBox.
            if (e.NewFocus as ContextMenu != null)
            {
                e.Handled = true;
            }
            else
                ParseTextBox();
        }
        #endregion

        private void OnTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Space is blocked here.
                case Key.Space:
                    e.Handled = true;
                    break;
                // Escape discards the edit by redrawing the text from the stored Value and
                // selecting it.
                case Key.Escape:
                    AdjustOutput();
                    TextBox.SelectAll();
                    isTextChanged = false;
                    break;
                // Return commits the text. With AutoTraversal on, the focus move then triggers a
                // second ParseTextBox, which finds nothing new to store.
                case Key.Return:
                    ParseTextBox();
                    if (AutoTraversal)
                    {
                        TextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                        e.Handled = true;
                    }
                    break;
                // Arrow keys step by Increment and are marked handled so the caret does not move.
                case Key.Up:
                    IncreaseValue();
                    e.Handled = true;
                    break;
                case Key.Down:
                    DecreaseValue();
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Set by a mouse press on the TextBox while it lacks keyboard focus and read by OnTextBoxGotFocus.
        /// </summary>
        private bool _wasClicked = false;
        private void OnTextBoxPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            _wasClicked = !TextBox.IsKeyboardFocused;
        }

        /// <summary>
        /// Double-click selects the whole number and is marked handled, so the TextBox's own word
        /// selection does not replace it.
        /// </summary>
        private void OnTextBoxPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TextBox.SelectAll();
            e.Handled = true;
        }

        private bool isTextChanged = false;
        /// <summary>
        /// Builds the text the paste would produce over the selection, and cancels the paste unless
        /// that text parses as a double; non-text data is always cancelled. Digits beyond Accuracy
        /// are not checked here, so pasting 1.23456 with Accuracy 2 is accepted and then cut to
        /// 1.23 by OnTextBoxChanged.
        /// </summary>
        private void OnTextBoxPaste(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string pastedString = (string)e.DataObject.GetData(typeof(string));
                var r = TextBox.Text.Remove(TextBox.SelectionStart, TextBox.SelectionLength);
                var t = r.Insert(TextBox.SelectionStart, pastedString);

                if (double.TryParse(t, out double x))
                {
                    isTextChanged = true;
                    return;
                }
            }
            e.CancelCommand();
        }

        public override void OnApplyTemplate()
        {
            // If the template has no TextBox named PART_TextHost, no handlers are attached and
            // TextBox stays null. AdjustOutput then fills the text from any Value set before the
            // template existed.
            if ((TextBox = Template.FindName("PART_TextHost", this) as TextBox) != null)
            {
                TextBox.PreviewMouseDoubleClick += new MouseButtonEventHandler(OnTextBoxPreviewMouseDoubleClick);
                TextBox.PreviewMouseDown += new MouseButtonEventHandler(OnTextBoxPreviewMouseDown);
                TextBox.PreviewKeyDown += new KeyEventHandler(OnTextBoxPreviewKeyDown);
                TextBox.TextChanged += new TextChangedEventHandler(OnTextBoxChanged);
                TextBox.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(OnTextBoxGotFocus);
                TextBox.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(OnTextBoxLostFocus);
                AdjustOutput();
            }

            base.OnApplyTemplate();
        }

        private void OnValueChanged(double newValue)
        {
            if (!IsReadOnly)
            {
                if (ValueChanged != null)
                {
                    ValueChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Read once, from the culture current when the type is first used. double.TryParse and
        /// ToString here also use the current culture, so they agree with it while that culture
        /// stays the same.
        /// </summary>
        private static readonly string decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        /// <summary>
        /// The separator written twice; OnPreviewTextInput and OnTextBoxChanged both collapse it to
        /// one.
        /// </summary>
        private static readonly string separatorGlitch = decimalSeparator + decimalSeparator;

        public bool AllowInvalidValues
        {
            get { return (bool)GetValue(AllowInvalidValuesProperty); }
            set { SetValue(AllowInvalidValuesProperty, value); }
        }

        public bool AutoTraversal
        {
            get { return (bool)GetValue(AutoTraversalProperty); }
            set { SetValue(AutoTraversalProperty, value); }
        }
        #endregion
    }
}
