/*
 * Animates the opacity of each item container in turn, so the items fade in one after another and
 * the cycle repeats. Every prepared container gets its own clone of Animation, delayed according
 * to its index. All clones go into one storyboard that the containers share. When the container
 * with the last index is prepared, that storyboard starts after AnimationOffset and repeats
 * forever.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace item.FenriVo.Wpf.Controls
{
    public class FadingTextBlock : ItemsControl
    {
        public static readonly DependencyProperty AnimationProperty = DependencyProperty.Register(nameof(Animation), typeof(DoubleAnimationBase), typeof(FadingTextBlock));

        public static readonly DependencyProperty AnimationOverlapProperty = DependencyProperty.Register(nameof(AnimationOverlap), typeof(TimeSpan), typeof(FadingTextBlock));

        public static readonly DependencyProperty AnimationOffsetProperty = DependencyProperty.Register(nameof(AnimationOffset), typeof(TimeSpan), typeof(FadingTextBlock));

        /// <summary>
        /// Holds the clones for every container of this control; the clones of a container are
        /// removed when that container is cleared.
        /// </summary>
        private Storyboard _storyboard = new Storyboard();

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

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            int index = ItemContainerGenerator.IndexFromContainer(element);
            var target = element as UIElement;

            var animation = CreateAnimation(target, index);
            _storyboard.Children.Add(animation);

            // The first container also gets a short extra animation placed one step after the last
            // item (index Items.Count) that lasts only AnimationOverlap, so it overlaps the end of
            // the cycle. With three items it is timed as a fourth item would be.
            if (index == 0)
            {
                var secondLetter = CreateAnimation(target, Items.Count);
                secondLetter.Duration = AnimationOverlap;
                _storyboard.Children.Add(secondLetter);
            }
            if (index == Items.Count - 1)
            {
                // This runs only for the last index; with a single item, index 0 is also the last
                // index, so the storyboard is started here as well.
                _storyboard.RepeatBehavior = RepeatBehavior.Forever;
                _storyboard.BeginTime = AnimationOffset;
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

        private AnimationTimeline CreateAnimation(UIElement target, int index)
        {
            var animation = (DoubleAnimationBase)Animation.Clone();
            if (index == 0)
            {
                animation.BeginTime = AnimationOverlap.Negate();
            }
            else
            {
                // Each step advances by the duration minus the overlap and starts one overlap
                // earlier. With a 1 s duration and a 0.2 s overlap, index 1 begins at 0.6 s, index
                // 2 at 1.4 s and index 0 at -0.2 s. Animation must be set and must have a TimeSpan
                // duration, or Clone and Duration.TimeSpan throw.
                var totalSeconds = animation.Duration.TimeSpan.TotalSeconds;
                var seconds = AnimationOverlap.TotalSeconds;
                animation.BeginTime = TimeSpan.FromSeconds((totalSeconds - seconds) * index - seconds);
            }

            Storyboard.SetTarget(animation, target);
            Storyboard.SetTargetProperty(animation, new PropertyPath(UIElement.OpacityProperty));
            // Only index 0 starts visible. The extra call for the first container passes
            // Items.Count, so that container's base opacity ends at 0.
            target.SetValue(UIElement.OpacityProperty, index == 0 ? 1.0 : 0.0);
            return animation;
        }
    }
}
