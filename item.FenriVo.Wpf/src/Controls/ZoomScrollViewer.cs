/*
 * Adds zooming and panning to a scroll viewer. Ctrl plus wheel runs the zoom commands, Shift plus
 * wheel scrolls sideways, dragging with the left button pans, and dragging data near an edge
 * scrolls. The wheel handler stores the mouse position and the current offsets and sets a flag.
 * The next scroll change that reports an extent change uses them to keep the content point under
 * the mouse in place.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace item.FenriVo.Wpf.Controls
{
    public class ZoomScrollViewer : ScrollViewer
    {
        private Point _dragOrigin;
        private Point _zoomOrigin;
        private Point _zoomOffset;
        /// <summary>
        /// Set by a Ctrl wheel step and cleared by the very next scroll change, whether or not the
        /// extent changed.
        /// </summary>
        private bool _isWheelZoom;

        protected override void OnScrollChanged(ScrollChangedEventArgs e)
        {
            base.OnScrollChanged(e);

            if (_isWheelZoom)
            {
                if (e.ExtentWidthChange != 0 || e.ExtentHeightChange != 0)
                {
                    double ow = e.ExtentWidth - e.ExtentWidthChange;
                    // Scale is the new extent divided by the old one; an old extent of zero leaves
                    // that axis at factor 1.
                    double scaleX = ow > 0 ? e.ExtentWidth / ow : 1;

                    double oh = e.ExtentHeight - e.ExtentHeightChange;
                    double scaleY = oh > 0 ? e.ExtentHeight / oh : 1;

                    // Scaling around the negated mouse point maps an offset to (offset + mouse) *
                    // scale - mouse. Example: offset 100, mouse at 50 and scale 2 give 250, so the
                    // content that was under the mouse stays under it.
                    ScaleTransform st = new ScaleTransform(scaleX, scaleY) { CenterX = -_zoomOrigin.X, CenterY = -_zoomOrigin.Y };
                    Point point = st.Transform(_zoomOffset);

                    ScrollToHorizontalOffset(point.X);
                    ScrollToVerticalOffset(point.Y);
                }
            }
            _isWheelZoom = false;
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                e.Handled = true;
                if (e.Delta > 0)
                    NavigationCommands.IncreaseZoom.Execute(null, this);
                else if (e.Delta < 0)
                    NavigationCommands.DecreaseZoom.Execute(null, this);
                _zoomOrigin = e.GetPosition(this);
                _zoomOffset = new Point(HorizontalOffset, VerticalOffset);
                _isWheelZoom = true;
            }
            else if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                e.Handled = true;
                // Subtracting the delta makes a wheel turn away from the user scroll left.
                ScrollToHorizontalOffset(HorizontalOffset - e.Delta);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (IsMouseCaptured)
            {
                Point point = e.GetPosition(this);
                // The offset moves opposite to the mouse, so the content follows the pointer; the
                // origin is reset on each move so that deltas do not add up.
                Vector delta = _dragOrigin - point;
                _dragOrigin = point;
                ScrollToHorizontalOffset(ScrollInfo.HorizontalOffset + delta.X);
                ScrollToVerticalOffset(ScrollInfo.VerticalOffset + delta.Y);
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.ChangedButton == MouseButton.Left)
            {
                _dragOrigin = e.GetPosition(this);
                // Capture keeps move events arriving while the pointer is outside the control;
                // OnMouseMove pans only while the mouse is captured.
                CaptureMouse();
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.ChangedButton == MouseButton.Left)
            {
                ReleaseMouseCapture();
            }
        }

        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            Point pos = e.GetPosition(this);
            double activationBorder = 60;
            double scrollSpeed = 20;

            // Within 60 pixels of an edge, each drag-over event scrolls 20 pixels toward that
            // edge; the event is not marked handled.
            if (pos.X < activationBorder)
                ScrollToHorizontalOffset(HorizontalOffset - scrollSpeed);
            else if (pos.X > ActualWidth - activationBorder)
                ScrollToHorizontalOffset(HorizontalOffset + scrollSpeed);

            if (pos.Y < activationBorder)
                ScrollToVerticalOffset(VerticalOffset - scrollSpeed);
            else if (pos.Y > ActualHeight - activationBorder)
                ScrollToVerticalOffset(VerticalOffset + scrollSpeed);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            // Disable the dragover & preview dragover event of the underlying listbox of the control in order
            // to avoid unwanted marking of list entries when dragging a control out of the viewport
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }
    }
}
