/*
 * A content control that lets the user drag a rubber-band rectangle over its content with the left
 * mouse button. A press captures the mouse and adds a SelectionAdorner to the adorner layer. Each
 * move while captured rebuilds the rectangle from the press point to the pointer, hit-tests the
 * content with it, and sets the attached InSelection flag on the elements that
 * GetVisual(ElementType) returns for the hits, after clearing the previous set. Releasing removes
 * the adorner, clears the flags and, if ElementType and Command are set, passes the DataContexts
 * of the hit FrameworkElements to the command. Losing capture removes the adorner and clears the
 * flags without running the command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace item.FenriVo.Wpf.Controls
{
    public class DragSelectContainer : ContentControl
    {
        #region Constructors

        public DragSelectContainer()
        {
            // One adorner and one element set per container, reused across selections.
            _adorner = new SelectionAdorner(this);
            _elements = new HashSet<DependencyObject>();
        }

        #endregion

        #region Public properties

        public static readonly DependencyProperty ElementTypeProperty =
            DependencyProperty.Register("ElementType", typeof(Type), typeof(DragSelectContainer));

        public Type ElementType
        {
            get { return (Type)GetValue(ElementTypeProperty); }
            set { SetValue(ElementTypeProperty, value); }
        }

        public static readonly DependencyProperty RectangleStyleProperty =
            DependencyProperty.Register("RectangleStyle", typeof(Style), typeof(DragSelectContainer));

        public Style RectangleStyle
        {
            get { return (Style)GetValue(RectangleStyleProperty); }
            set { SetValue(RectangleStyleProperty, value); }
        }

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(DragSelectContainer));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        #endregion

        #region SelectionAdorner

        /// <summary>
        /// Draws a single Rectangle sized to SelectionRect. It is positioned by a transform rather
        /// than by an arrange offset.
        /// </summary>
        public class SelectionAdorner : Adorner
        {
            public Rect SelectionRect { get; set; }

            public Style RectangleStyle
            {
                get { return _rectangle.Style; }
                set { _rectangle.Style = value; }
            }

            private Rectangle _rectangle = new Rectangle();

            public SelectionAdorner(DragSelectContainer container) : base(container)
            {
                AddVisualChild(_rectangle);
            }

            /// <summary>
            /// Appends a translation by the rectangle's top-left corner, so the shape is drawn at
            /// (Left, Top) relative to the adorned container.
            /// </summary>
            public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
            {
                var group = new GeneralTransformGroup();

                group.Children.Add(transform);
                group.Children.Add(new TranslateTransform(SelectionRect.Left, SelectionRect.Top));

                return group;
            }

            protected override Size MeasureOverride(Size constraint)
            {
                _rectangle.Width = SelectionRect.Width;
                _rectangle.Height = SelectionRect.Height;
                // Sizes the rectangle from SelectionRect. ArrangeOverride then places it at the
                // origin, since the offset comes from GetDesiredTransform.
                _rectangle.Measure(SelectionRect.Size);
                return _rectangle.DesiredSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                _rectangle.Arrange(new Rect(finalSize));
                return finalSize;
            }

            /// <summary>
            /// There is exactly one visual child, so the index is not checked.
            /// </summary>
            protected override Visual GetVisualChild(int index)
            {
                return _rectangle;
            }

            protected override int VisualChildrenCount
            {
                get { return 1; }
            }
        }

        #endregion

        #region Private fields

        private SelectionAdorner _adorner;
        private AdornerLayer _adornerLayer;
        private Point _selectOrigin;
        private ISet<DependencyObject> _elements;

        #endregion

        #region Private methods

        private void BeginSelection(Point mousePosition)
        {
            _selectOrigin = mousePosition;

            _adorner.RectangleStyle = RectangleStyle;
            // An empty rectangle keeps the previous selection's rectangle from flashing before the
            // first move.
            _adorner.SelectionRect = new Rect();

            _adornerLayer = AdornerLayer.GetAdornerLayer(this);

            // Removing before adding keeps the adorner from being in the layer twice if an earlier
            // selection left it there.
            _adornerLayer.Remove(_adorner);
            _adornerLayer.Add(_adorner);
        }

        private void EndSelection(Point mousePosition)
        {
            // The flags are cleared before the final hit test. The final test uses the rectangle
            // from the last move, and hits that are not FrameworkElements contribute no
            // DataContext.
            _adornerLayer.Remove(_adorner);
            _adornerLayer = null;

            ClearElementState();

            if (ElementType != null && Command != null)
            {
                var selectedElements = FindSelectedElements(_adorner.SelectionRect);
                var selectedObjects = selectedElements.OfType<FrameworkElement>().Select(x => x.DataContext).ToList();

                if (Command.CanExecute(selectedObjects, this))
                    Command.Execute(selectedObjects, this);
            }
        }

        private void UpdateSelection(Point mousePosition)
        {
            // Clearing first means elements that left the rectangle lose InSelection. A null layer
            // means no selection is active, so nothing is redrawn.
            ClearElementState();

            if (_adornerLayer != null)
            {
                // Rect(Point, Point) normalises the corners. A press at (50,30) and the pointer at
                // (20,80) give Left 20, Top 30, Width 30, Height 50, so dragging up or left works.
                _adorner.SelectionRect = new Rect(_selectOrigin, mousePosition);
                // Makes the layer re-measure and re-render the adorners of this element, which
                // picks up the new SelectionRect.
                _adornerLayer.Update(this);

                UpdateElementState();
            }
        }

        private ISet<DependencyObject> FindSelectedElements(Rect selectionRect)
        {
            var elements = new HashSet<DependencyObject>();
            var elementGeometry = new RectangleGeometry(selectionRect);
            var hitTestParameters = new GeometryHitTestParameters(elementGeometry);

            // Continue visits every hit. The set keeps one entry even when several visuals inside
            // the same element are hit.
            HitTestResultCallback callback = result =>
            {
                var target = result.VisualHit.GetVisual(ElementType);
                if (target != null) elements.Add(target);

                return HitTestResultBehavior.Continue;
            };

            VisualTreeHelper.HitTest(this, null, callback, hitTestParameters);

            return elements;
        }

        private void ClearElementState()
        {
            // ClearValue lets each element fall back to its default or styled value rather than
            // being forced to false.
            foreach (var target in _elements)
                target.ClearValue(InSelectionProperty);

            _elements.Clear();
        }

        private void UpdateElementState()
        {
            if (ElementType != null)
            {
                // The new set replaces the old one, so the next ClearElementState undoes exactly
                // these flags.
                _elements = FindSelectedElements(_adorner.SelectionRect);

                foreach (var target in _elements)
                    target.SetValue(InSelectionProperty, true);
            }
        }

        #endregion

        #region Mouse methods

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

            if (IsMouseCaptured)
                UpdateSelection(e.GetPosition(this));
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // Selection starts only if capture succeeds, so moves outside the control keep
            // updating the rectangle.
            if (CaptureMouse())
                BeginSelection(e.GetPosition(this));
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            if (IsMouseCaptured)
            {
                // EndSelection runs before the release. Releasing raises LostMouseCapture, and
                // since the layer is already null, that handler skips its cleanup.
                EndSelection(e.GetPosition(this));
                ReleaseMouseCapture();
            }
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);

            // Losing capture any other way cancels the selection: the adorner is removed and the
            // flags are cleared, but the command is not run.
            if (_adornerLayer != null)
            {
                _adornerLayer.Remove(_adorner);
                _adornerLayer = null;
                ClearElementState();
            }
        }

        #endregion

        #region Attached properties

        /// <summary>
        /// Attached flag that styles and triggers can watch. It is true on elements inside the
        /// rectangle while a selection is in progress.
        /// </summary>
        public static readonly DependencyProperty InSelectionProperty =
            DependencyProperty.RegisterAttached("InSelection", typeof(bool), typeof(DragSelectContainer));

        public static void SetInSelection(DependencyObject element, bool value)
        {
            element.SetValue(InSelectionProperty, value);
        }

        public static bool GetInSelection(DependencyObject element)
        {
            return (bool)element.GetValue(InSelectionProperty);
        }

        #endregion
    }
}
