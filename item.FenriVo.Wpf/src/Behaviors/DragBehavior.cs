/*
 * Attached behavior that runs a routed command once the left button is held and the pointer has
 * moved beyond the system drag distance on the same element. The command receives the element's
 * DataContext as parameter and the element as target. The pressed element and its press position
 * live in static fields shared by every element that uses the behavior.
 */
using System.Windows;
using System.Windows.Input;

namespace item.FenriVo.Wpf.Behaviors
{
    public static class DragBehavior
    {
        public static readonly DependencyProperty IsDraggingEnabledProperty =
            DependencyProperty.RegisterAttached("IsDraggingEnabled", typeof(bool), typeof(DragBehavior),
                new FrameworkPropertyMetadata(false, OnIsDragEnabledChanged));

        public static void SetIsDraggingEnabled(FrameworkElement element, bool value) =>
            element.SetValue(IsDraggingEnabledProperty, value);
        public static bool GetIsDraggingEnabled(FrameworkElement element) =>
            (bool)element.GetValue(IsDraggingEnabledProperty);

        /// <summary>
        /// Runs on changes of either attached property; removing before adding keeps a single
        /// subscription of each handler however often the values change.
        /// </summary>
        private static void OnIsDragEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var element = (FrameworkElement)sender;
            element.PreviewMouseLeftButtonDown -= OnElementLeftMouseButtonDown;
            element.PreviewMouseMove -= OnElementMouseMove;
            if (!GetIsDraggingEnabled(element)) return;
            element.PreviewMouseLeftButtonDown += OnElementLeftMouseButtonDown;
            element.PreviewMouseMove += OnElementMouseMove;
        }

        public static readonly DependencyProperty DragCommandProperty =
            DependencyProperty.RegisterAttached("DragCommand", typeof(RoutedCommand), typeof(DragBehavior),
                new FrameworkPropertyMetadata(null, OnIsDragEnabledChanged));

        public static void SetDragCommand(FrameworkElement element, RoutedCommand value) =>
            element.SetValue(DragCommandProperty, value);
        public static RoutedCommand GetDragCommand(FrameworkElement element) =>
            (RoutedCommand)element.GetValue(DragCommandProperty);

        private static FrameworkElement startElement;
        private static Point startPoint;

        private static void OnElementLeftMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            startElement = sender as FrameworkElement;
            startPoint = e.GetPosition(null);
        }

        private static void OnElementMouseMove(object sender, MouseEventArgs e)
        {
            // Moves from any element other than the one last pressed are ignored, as are moves
            // made without the left button.
            if (e.LeftButton != MouseButtonState.Pressed || sender != startElement) return;

            Point endPoint = e.GetPosition(null);
            Vector distanceVector = startPoint - endPoint;

            // A move counts as a drag when either axis exceeds the system minimum. startPoint is
            // not reset, so each later move past the threshold runs the command again.
            if (System.Math.Abs(distanceVector.X) > SystemParameters.MinimumHorizontalDragDistance ||
                System.Math.Abs(distanceVector.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
                var element = (FrameworkElement)sender;
                var command = GetDragCommand(element);

                if (command != null && command.CanExecute(element.DataContext, element))
                    command.Execute(element.DataContext, element);

                // Only moves past the drag distance are marked handled.
                e.Handled = true;
            }
        }
    }
}
