/*
 * Cycles a list of items through a looping cross-fade. Each generated item container gets its own
 * clone of Animation targeting its Opacity. All clones go into one shared Storyboard, with begin
 * times staggered so each item starts fading in while the previous one is still fading out, by
 * AnimationOverlap. The storyboard fills up as WPF prepares containers and starts only once the
 * last item's container is prepared, so every item must be generated first. The first item also
 * gets a short second clone at the end of the timeline, so the loop joins without a gap.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace item.FenriVo.Wpf.Controls;

public class FadingTextBlock : ItemsControl
{
    public DoubleAnimationBase Animation
    {
        get => (DoubleAnimationBase)GetValue(AnimationProperty);
        set => SetValue(AnimationProperty, value);
    }

    public TimeSpan AnimationOverlap
    {
        get => (TimeSpan)GetValue(AnimationOverlapProperty);
        set => SetValue(AnimationOverlapProperty, value);
    }

    public TimeSpan AnimationOffset
    {
        get => (TimeSpan)GetValue(AnimationOffsetProperty);
        set => SetValue(AnimationOffsetProperty, value);
    }

    // Using a DependencyProperty as the backing store for Animation.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty AnimationProperty = DependencyProperty.Register(nameof(Animation), typeof(DoubleAnimationBase), typeof(FadingTextBlock));

    // Using a DependencyProperty as the backing store for AnimationOverlap.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty AnimationOverlapProperty = DependencyProperty.Register(nameof(AnimationOverlap), typeof(TimeSpan), typeof(FadingTextBlock));
        
    // Using a DependencyProperty as the backing store for AnimationOffset.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty AnimationOffsetProperty = DependencyProperty.Register(nameof(AnimationOffset), typeof(TimeSpan), typeof(FadingTextBlock));
        
    /// <summary>
    /// Shared by every item container. It gains one child per item plus one extra for the first
    /// item, and forms a single timeline that repeats forever once begun.
    /// </summary>
    private readonly Storyboard _storyboard = new Storyboard();
        
    protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
    {
        base.PrepareContainerForItemOverride(element, item);
            
        // The container's position decides its slot on the timeline, so equal items each keep
        // their own index.
        var index = ItemContainerGenerator.IndexFromContainer(element);

        var animatable = element as UIElement;

        var storyboardAnimation = CreateAnimation(animatable, index);
        _storyboard.Children.Add(storyboardAnimation);
            
        if(index == 0)
        {
            // Adding the animation for the first item at the end of the storyboard as well as there is no transition between repeats in a Storyboard.
            var remainingAnimation = CreateAnimation(animatable, Items.Count);
            // Cutting this extra clone to the overlap length makes it cover only the start of the
            // first item's fade. With duration 3 s, overlap 1 s and three items, it runs from 5 s
            // to 6 s, which is exactly the part the first item skips by beginning at -1 s in each
            // pass.
            remainingAnimation.Duration = AnimationOverlap;
            _storyboard.Children.Add(remainingAnimation);
            if(Items.Count > 1)
                return;
        }
            
        if(index == Items.Count - 1)
        {
            // The sum of all animation should equal (number of items + 1) * (main animation duration - overlap time). Because one overlapping time is used for the first item which needs an additional animation.
            _storyboard.RepeatBehavior = RepeatBehavior.Forever;
            // Delays the start of the whole loop by AnimationOffset.
            _storyboard.BeginTime = AnimationOffset;
            // Passing true makes the storyboard controllable, so it can later be paused or stopped
            // through this control.
            _storyboard.Begin(this, true);
        }
    }

    protected override void ClearContainerForItemOverride(DependencyObject element, object item)
    {
        base.ClearContainerForItemOverride(element, item);
        for (int i = _storyboard.Children.Count - 1; i >= 0; i--)
        {
            if (Storyboard.GetTarget(_storyboard.Children[i]) == element)
            {
                _storyboard.Children.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Clones Animation so every item has its own timeline of the same shape, and places it on the
    /// shared timeline by index. Animation needs an explicit TimeSpan duration, because
    /// Duration.TimeSpan is read for every index above zero.
    /// </summary>
    private AnimationTimeline CreateAnimation(UIElement target, int index)
    {
        var animation = Animation.Clone();

        if(index == 0)
        {
            // The first item does not have any overlap during its own animation. It just needs to wait until the last item has finished.
            animation.BeginTime = AnimationOverlap.Negate();
        }
        else
        {
            // The other items need to start at the end of their animation - some overlapping time.
            var duration = animation.Duration.TimeSpan.TotalSeconds;
            var delay = AnimationOverlap.TotalSeconds;
            // Each slot is duration minus overlap long, shifted back by one overlap. With duration
            // 3 s and overlap 1 s, index 1 begins at 1 s and index 2 at 3 s, so each starts 1 s
            // before the previous one ends; index 0 runs from -1 s to 2 s.
            animation.BeginTime = TimeSpan.FromSeconds((duration - delay) * index - delay);
        }

        Storyboard.SetTarget(animation, target);
        Storyboard.SetTargetProperty(animation, new PropertyPath(OpacityProperty));
        // Sets the local Opacity the element shows before the storyboard drives it: 1 for index 0
        // and 0 otherwise.
        target.SetValue(OpacityProperty, index == 0 ? 1d : 0d);

        return animation;
    }
}
