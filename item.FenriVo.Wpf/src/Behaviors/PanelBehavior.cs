/*
 * Attached behavior that lets a child of a WrapPanel widen itself. Whenever the panel's size
 * changes, the child's MinWidth is recomputed from the panel width, or from ContainerWidth when
 * that is set, minus the space taken by the other children.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace item.FenriVo.Wpf.Behaviors
{
    public static class PanelBehavior
    {
        public static readonly DependencyProperty ContainerWidthProperty =
            DependencyProperty.RegisterAttached("ContainerWidth", typeof(double?), typeof(PanelBehavior),
                new FrameworkPropertyMetadata(null));

        public static void SetContainerWidth(FrameworkElement element, double? value) =>
            element.SetValue(ContainerWidthProperty, value);
        public static double? GetContainerWidth(FrameworkElement element) =>
            (double?)element.GetValue(ContainerWidthProperty);

        public static readonly DependencyProperty AutoStretchProperty =
            DependencyProperty.RegisterAttached("AutoStretch", typeof(bool), typeof(PanelBehavior),
                new FrameworkPropertyMetadata(false, OnAutoStretchChanged));
        public static void SetAutoStretch(FrameworkElement element, bool value) =>
            element.SetValue(AutoStretchProperty, value);
        public static bool GetAutoStretch(FrameworkElement element) =>
            (bool)element.GetValue(AutoStretchProperty);

        private static readonly DependencyProperty SizeChangedHandlerProperty =
            DependencyProperty.RegisterAttached("SizeChangedHandler", typeof(SizeChangedEventHandler), typeof(PanelBehavior),
                new FrameworkPropertyMetadata(null));

        private static void OnAutoStretchChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement targetElement = (FrameworkElement)sender;

            // Only a direct WrapPanel parent present at the moment the value changes is handled;
            // otherwise nothing is hooked.
            if (!(targetElement.Parent is WrapPanel panel))
            {
                return;
            }

            if (targetElement.GetValue(SizeChangedHandlerProperty) is SizeChangedEventHandler oldHandler)
            {
                panel.SizeChanged -= oldHandler;
                targetElement.ClearValue(SizeChangedHandlerProperty);
            }

            if (!(bool)e.NewValue)
            {
                return;
            }

            SizeChangedEventHandler handler = (x, y) =>
            {
                // Example: panel width 500, this child with margins of 5 and 5, and one other
                // child 100 wide with margins of 5 and 5 give 500 - 10 - 10 - 100 = 380, so
                // MinWidth becomes 379.
                double desiredWidth = GetContainerWidth(targetElement) ?? panel.ActualWidth;

                foreach (FrameworkElement item in panel.Children.OfType<FrameworkElement>())
                {
                    desiredWidth -= item.Margin.Left;
                    desiredWidth -= item.Margin.Right;

                    // Each other child also takes its actual width.
                    if (item != targetElement)
                    {
                        desiredWidth -= item.ActualWidth;
                    }
                }

                targetElement.MinWidth = Math.Max(0, desiredWidth - 1); // - 1 in order to prevent ends of columns to not be displayed when window size changes
            };
            panel.SizeChanged += handler;
            targetElement.SetValue(SizeChangedHandlerProperty, handler);
        }
    }
}
