/*
 * Extends Slider to draw a filled portion of a template border up to the current value. It also
 * raises flags that hide the min and max labels when the thumb would cover them. OnApplyTemplate
 * fetches the template parts. The refresh runs on Loaded and on every Minimum, Maximum or Value
 * change, but only once all four parts are known.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace item.FenriVo.Wpf.Controls;
/// <summary>
/// Represents a control that allows the user to select from a range of values by moving a Thumb control along a Track.
/// </summary>
public class CustomSlider : Slider
{
    private Thumb _thumb;
    private Border _border;
    private Track _track;
    private TextBlock _minText;
    private TextBlock _maxText;

    public static readonly DependencyProperty BorderMarginProperty =
        DependencyProperty.Register(nameof(BorderMargin), typeof(Thickness),
        typeof(CustomSlider));

    public static readonly DependencyProperty AccuracyProperty =
        DependencyProperty.Register(nameof(Accuracy), typeof(int),
        typeof(CustomSlider));

    public static readonly DependencyProperty AtMaxValueProperty =
        DependencyProperty.Register(nameof(AtMaxValue), typeof(bool),
        typeof(CustomSlider));

    public static readonly DependencyProperty AtMinValueProperty =
        DependencyProperty.Register(nameof(AtMinValue), typeof(bool),
        typeof(CustomSlider));

    public static readonly DependencyProperty HideMinTextProperty =
        DependencyProperty.Register(nameof(HideMinText), typeof(bool),
        typeof(CustomSlider));

    public static readonly DependencyProperty HideMaxTextProperty =
        DependencyProperty.Register(nameof(HideMaxText), typeof(bool),
        typeof(CustomSlider));

    public static readonly DependencyProperty BorderFilledWidthProperty =
        DependencyProperty.Register(nameof(BorderFilledWidth), typeof(double),
        typeof(CustomSlider));

    public static readonly DependencyProperty HideThumbProperty =
        DependencyProperty.Register(nameof(HideThumb), typeof(bool),
        typeof(CustomSlider));

    public static readonly DependencyProperty UnitProperty =
        DependencyProperty.Register(nameof(Unit), typeof(string),
        typeof(CustomSlider));

    public Thickness BorderMargin
    {
        get => (Thickness)GetValue(BorderMarginProperty);
        set => SetValue(BorderMarginProperty, value);
    }

    public double BorderFilledWidth
    {
        get => (double)GetValue(BorderFilledWidthProperty);
        private set => SetValue(BorderFilledWidthProperty, value);
    }

    /// <summary>
    /// Represents the amount of decimals to round to.
    /// </summary>
    public double Accuracy
    {
        // The value is stored as an int, so the setter truncates toward zero: setting 2.7 stores
        // 2.
        get => (int)GetValue(AccuracyProperty);
        set => SetValue(AccuracyProperty, (int)value);
    }

    public bool AtMaxValue
    {
        get => (bool)GetValue(AtMaxValueProperty);
        private set => SetValue(AtMaxValueProperty, value);
    }

    public bool AtMinValue
    {
        get => (bool)GetValue(AtMinValueProperty);
        set => SetValue(AtMinValueProperty, value);
    }

    public bool HideMinText
    {
        get => (bool)GetValue(HideMinTextProperty);
        set => SetValue(HideMinTextProperty, value);
    }

    public bool HideMaxText
    {
        get => (bool)GetValue(HideMaxTextProperty);
        set => SetValue(HideMaxTextProperty, value);
    }

    /// <summary>
    /// Represents whether the thumb of the Slider can move or not.
    /// </summary>
    public bool HideThumb
    {
        get => (bool)GetValue(HideThumbProperty);
        set => SetValue(HideThumbProperty, value);
    }

    /// <summary>
    /// Represents the unit of the <see cref="CustomSlider"/>, e.g Volts, Rotations etc.
    /// </summary>
    public string Unit
    {
        get => (string)GetValue(UnitProperty);
        set => SetValue(UnitProperty, value);
    }

    public CustomSlider()
    {
        Loaded += OnLoadingFinished;
    }

    /// <summary>
    /// Refreshes the ui of the slider. 
    /// </summary>
    private void RefreshVisualBoundaries()
    {
        double diff = Maximum - Minimum;
        // The value's share of the range is scaled to the border's pixel width. With a 200 px
        // border, Minimum 0, Maximum 10 and Value 5, this gives 100.
        double value = _border.ActualWidth / diff * (Value - Minimum);
        double thumb = _thumb.ActualWidth;

        // The max label hides once the thumb's right edge reaches its left edge. Continuing the
        // example with a 20 px thumb and a 30 px label: 100+10 = 110, which is below 170, so the
        // label stays visible.
        HideMaxText = (value + thumb / 2) >= (_border.ActualWidth - _maxText.ActualWidth);
        // The min label hides once the thumb's left edge (90 in the example) is at or inside the
        // label's width.
        HideMinText = (value - thumb / 2) <= _minText.ActualWidth;

        BorderFilledWidth = value;
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        // if all elements are not null and the propertyname matches then refresh
        if (_border != null && _thumb != null && _maxText != null && _minText != null)
            if (e.Property == MinimumProperty || e.Property == MaximumProperty || e.Property == ValueProperty)
                RefreshVisualBoundaries();

        base.OnPropertyChanged(e);
    }

    /// <summary>
    /// Refresh control if all visual elements are loaded. 
    /// </summary>
    private void OnLoadingFinished(object sender, EventArgs e)
    {
        // By Loaded, layout has given the border, thumb and labels real ActualWidth values.
        // Without this refresh, the visuals would wait for the first value change.
        if (_border != null && _thumb != null && _maxText != null && _minText != null)
            RefreshVisualBoundaries();
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // The template must contain elements of these types under these names. A wrong type makes
        // the cast throw, and a missing PART_Track fails when its Thumb is read.
        _minText = (TextBlock)GetTemplateChild("MinText");
        _maxText = (TextBlock)GetTemplateChild("MaxText");
        _border = (Border)GetTemplateChild("BaseBorder");
        _track = (Track)GetTemplateChild("PART_Track");

        _thumb = _track.Thumb;
    }
}
