/*
 * A WPF user control that draws a travel range with two limit switches, labels them "DIN 6" and
 * "DIN 7" and colours each one by its activation flag. State lives in dependency properties, and
 * the change callbacks for position, direction, reversal and the two activation flags all funnel
 * into UpdateControl. UpdateControl decides which on-screen side, Pos or Neg, shows which switch.
 * Position in the range 0..1 is mapped to a horizontal offset. Clicks on the arrow elements only
 * set IsLeftForward, and its callback then redraws the switches.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace item.FenriVo.Wpf.Controls;

public partial class ILMUControlLimitSwitch : UserControl
{
    /// <summary>
    /// Half the travel span in offset units, so Position 0..1 maps to -287..+287.
    /// </summary>
    private const double Fahrweg = 287;

    /// <summary>
    /// Offset derived from Position and written only in OnPositionChanged. The default Position of
    /// 0.5 raises no callback, so it starts at 0, which matches the centre.
    /// </summary>
    private double CurrentX;

    /// <summary>
    /// Defaults to 0.5, the centre of the travel range.
    /// </summary>
    public static readonly DependencyProperty PositionProperty =
        DependencyProperty.Register("Position", typeof(double), typeof(ILMUControlLimitSwitch),
            new FrameworkPropertyMetadata(0.5, FrameworkPropertyMetadataOptions.None, OnPositionChanged));

    /// <summary>
    /// The three Blink_ properties have no change callback, so setting them does not run
    /// UpdateControl.
    /// </summary>
    public static readonly DependencyProperty Blink_ArrowPosProperty =
        DependencyProperty.Register("Blink_ArrowPos", typeof(bool), typeof(ILMUControlLimitSwitch),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

    public static readonly DependencyProperty Blink_ArrowNegProperty =
        DependencyProperty.Register("Blink_ArrowNeg", typeof(bool), typeof(ILMUControlLimitSwitch),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

    public static readonly DependencyProperty Blink_ArrowSchlittenProperty =
        DependencyProperty.Register("Blink_ArrowSchlitten", typeof(bool), typeof(ILMUControlLimitSwitch),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

    /// <summary>
    /// Combined with IsLeftForward by XOR in UpdateControl, so flipping either one swaps which side
    /// shows DIN 6.
    /// </summary>
    public static readonly DependencyProperty HasReversedLimitSwitchesProperty =
        DependencyProperty.Register("HasReversedLimitSwitches", typeof(bool), typeof(ILMUControlLimitSwitch),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None,
                OnHasReversedLimitSwitchesChanged));

    /// <summary>
    ///     Identifies the <see cref="IsLeftForward" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty IsLeftForwardProperty =
        DependencyProperty.Register("IsLeftForward", typeof(bool), typeof(ILMUControlLimitSwitch),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnIsLeftForwardChanged));

    /// <summary>
    ///     Identifies the <see cref="ForwardText" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty ForwardTextProperty =
        DependencyProperty.Register("ForwardText", typeof(string), typeof(ILMUControlLimitSwitch),
            new PropertyMetadata("vorwärts"));

    /// <summary>
    /// Has no change callback; changing it does not run UpdateControl.
    /// </summary>
    public static readonly DependencyProperty ShowDirectionSelectionProperty =
        DependencyProperty.Register("ShowDirectionSelection", typeof(bool), typeof(ILMUControlLimitSwitch),
            new PropertyMetadata(true));

    /// <summary>
    /// Din6Activated and Din7Activated only change the fill colour of whichever side currently
    /// carries that switch's label.
    /// </summary>
    public static readonly DependencyProperty Din6ActivatedProperty =
        DependencyProperty.Register("Din6Activated", typeof(bool), typeof(ILMUControlLimitSwitch),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnDin6ActivatedChanged));

    public static readonly DependencyProperty Din7ActivatedProperty =
        DependencyProperty.Register("Din7Activated", typeof(bool), typeof(ILMUControlLimitSwitch),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnDin7ActivatedChanged));

    public static readonly DependencyProperty Show_LimitswitchLabelsProperty =
        DependencyProperty.Register("Show_LimitswitchLabels", typeof(bool), typeof(ILMUControlLimitSwitch),
            new PropertyMetadata(true));

    /// <summary>
    ///     Initializes a new instance of the <see cref="ILMUControlLimitSwitch" /> class.
    /// </summary>
    public ILMUControlLimitSwitch()
    {
        // Must run before UpdateControl, which writes to the named elements PosSwitchLabel,
        // NegSwitchLabel, PosSwitchColor and NegSwitchColor.
        InitializeComponent();

        // Defaults give true ^ !true = true, so the first paint puts DIN 6 on the Pos side and DIN
        // 7 on the Neg side, both inactive.
        UpdateControl();
    }

    private static void OnIsLeftForwardChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // The callback does nothing if the object is not this control type.
        var control = d as ILMUControlLimitSwitch;
        control?.UpdateControl();
    }

    private static void OnDin6ActivatedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = d as ILMUControlLimitSwitch;
        control?.UpdateControl();
    }

    private static void OnDin7ActivatedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = d as ILMUControlLimitSwitch;
        control?.UpdateControl();
    }

    private static void OnPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = d as ILMUControlLimitSwitch;
        if (control != null)
        {
            // Clamps before mapping, because bindings and direct SetValue calls bypass the range
            // check in the CLR setter. Example: 1.2 becomes 1, giving (1 - 0.5) * 287 * 2 = 287,
            // and 0.25 gives -143.5.
            control.CurrentX = (Math.Min(1, Math.Max(0, (double)e.NewValue)) - 0.5) * Fahrweg * 2;
            control.UpdateControl();
        }
    }

    private static void OnHasReversedLimitSwitchesChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        var control = d as ILMUControlLimitSwitch;
        control?.UpdateControl();
    }

    /// <summary>
    ///     Gets or sets the is left forward.
    /// </summary>
    /// <value>The is left forward.</value>
    public bool IsLeftForward
    {
        get => (bool)GetValue(IsLeftForwardProperty);
        set => SetValue(IsLeftForwardProperty, value);
    }

    /// <summary>
    ///     Gets or sets the forward text.
    /// </summary>
    /// <value>The forward text.</value>
    public string ForwardText
    {
        get => (string)GetValue(ForwardTextProperty);
        set => SetValue(ForwardTextProperty, value);
    }

    public bool ShowDirectionSelection
    {
        get => (bool)GetValue(ShowDirectionSelectionProperty);
        set => SetValue(ShowDirectionSelectionProperty, value);
    }

    public bool Show_LimitswitchLabels
    {
        get => (bool)GetValue(Show_LimitswitchLabelsProperty);
        set => SetValue(Show_LimitswitchLabelsProperty, value);
    }

    public double Position
    {
        get => (double)GetValue(PositionProperty);
        set
        {
            // Values outside 0..1 are dropped silently, and so is NaN, since its comparisons are
            // false; equal values are skipped as well.
            if (value != Position && value is >= 0 and <= 1)
            {
                SetValue(PositionProperty, value);
            }
        }
    }

    public bool Blink_ArrowPos
    {
        get => (bool)GetValue(Blink_ArrowPosProperty);
        set
        {
            // Writes of the current value are skipped; the same pattern is used in the setters
            // below.
            if (value != Blink_ArrowPos)
            {
                SetValue(Blink_ArrowPosProperty, value);
            }
        }
    }

    public bool Blink_ArrowNeg
    {
        get => (bool)GetValue(Blink_ArrowNegProperty);
        set
        {
            if (value != Blink_ArrowNeg)
            {
                SetValue(Blink_ArrowNegProperty, value);
            }
        }
    }

    public bool Blink_ArrowSchlitten
    {
        get => (bool)GetValue(Blink_ArrowSchlittenProperty);
        set
        {
            if (value != Blink_ArrowSchlitten)
            {
                SetValue(Blink_ArrowSchlittenProperty, value);
            }
        }
    }

    public bool HasReversedLimitSwitches
    {
        get => (bool)GetValue(HasReversedLimitSwitchesProperty);
        set
        {
            if (value != HasReversedLimitSwitches)
            {
                SetValue(HasReversedLimitSwitchesProperty, value);
            }
        }
    }

    public bool Din6Activated
    {
        get => (bool)GetValue(Din6ActivatedProperty);
        set
        {
            if (value != Din6Activated)
            {
                SetValue(Din6ActivatedProperty, value);
            }
        }
    }

    public bool Din7Activated
    {
        get => (bool)GetValue(Din7ActivatedProperty);
        set
        {
            if (value != Din7Activated)
            {
                SetValue(Din7ActivatedProperty, value);
            }
        }
    }

    /// <summary>
    /// Sets the text of both labels and the fill of both switches on every call, so the result
    /// depends only on the current property values, not on which property changed.
    /// </summary>
    public void UpdateControl()
    {
        // True when exactly one of HasReversedLimitSwitches and !IsLeftForward holds. Example:
        // reversed with left forward gives true ^ false = true, so DIN 6 is shown on the Pos side.
        // Not reversed with left forward gives false, so DIN 6 moves to the Neg side. Flipping
        // both cancels out.
        if (HasReversedLimitSwitches ^ !IsLeftForward)
        {
            PosSwitchLabel.Text = "DIN 6";
            NegSwitchLabel.Text = "DIN 7";
            if (Din6Activated)
            {
                // FindResource searches the control and its ancestors for the key and throws if
                // neither brush key can be found.
                PosSwitchColor.Fill = (SolidColorBrush)FindResource("LimitSwitchActiveColor");
            }
            else
            {
                PosSwitchColor.Fill = (SolidColorBrush)FindResource("LimitSwitchInactiveColor");
            }

            if (Din7Activated)
            {
                NegSwitchColor.Fill = (SolidColorBrush)FindResource("LimitSwitchActiveColor");
            }
            else
            {
                NegSwitchColor.Fill = (SolidColorBrush)FindResource("LimitSwitchInactiveColor");
            }
        }
        else
        {
            // Mirror branch: the labels swap sides and the colours follow them, so each switch's
            // fill always sits next to its own label.
            NegSwitchLabel.Text = "DIN 6";
            PosSwitchLabel.Text = "DIN 7";
            if (Din7Activated)
            {
                PosSwitchColor.Fill = (SolidColorBrush)FindResource("LimitSwitchActiveColor");
            }
            else
            {
                PosSwitchColor.Fill = (SolidColorBrush)FindResource("LimitSwitchInactiveColor");
            }

            if (Din6Activated)
            {
                NegSwitchColor.Fill = (SolidColorBrush)FindResource("LimitSwitchActiveColor");
            }
            else
            {
                NegSwitchColor.Fill = (SolidColorBrush)FindResource("LimitSwitchInactiveColor");
            }
        }
    }

    /// <summary>
    /// Choosing the right arrow makes right the forward side. IsLeftForward binds two-way by
    /// default, so the change can flow back to a bound source, and its callback redraws the
    /// switches.
    /// </summary>
    private void PfeilRechts_Inaktiv_Click(object sender, RoutedEventArgs e)
    {
        IsLeftForward = false;
    }

    private void PfeilLinks_Inaktiv_Click(object sender, RoutedEventArgs e)
    {
        IsLeftForward = true;
    }

    /// <summary>
    /// The text handlers repeat what the arrow click handlers do for the same side.
    /// </summary>
    private void PfeilRechtsText_Inaktiv_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        IsLeftForward = false;
    }

    private void PfeilLinksText_Inaktiv_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        IsLeftForward = true;
    }
}
