using System.Windows;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Documents;

namespace item.FenriVo.Wpf.Controls;
/// <summary>
/// Adorner derivation for drag drop visual.
/// </summary>
internal class DragDropAdorner : Adorner
{
    private ContentPresenter _contentPresenter;
    private AdornerDecorator _adornerDecorator;
    private AdornerLayer _adornerLayer;
    private Point _offset;
    [DllImport("user32.dll")]
    [return: MarshalAsAttribute(UnmanagedType.Bool)]
    private static extern bool GetCursorPos(out lpPoint point);

    protected override int VisualChildrenCount => 1;

    /// <summary>
    /// Initializes a new instance of the DragDropAdorner class.
    /// </summary>
    /// <param name="parent">Container on which this Adorner is created.</param>
    /// <param name="content">Content to be shown on the drag-drop visual.</param>
    /// <param name="template">Drag-drop visual template.</param>
    public DragDropAdorner(DragDropContainer parent, object content, DataTemplate template) : base(parent)
    {
        _adornerDecorator = parent.GetVisual<AdornerDecorator>();
        _adornerLayer = _adornerDecorator.AdornerLayer;

        HorizontalAlignment = HorizontalAlignment.Left;
        VerticalAlignment = VerticalAlignment.Top;

        // DragOrigin must have a value; it is the pointer offset inside the element, so the visual
        // keeps the same grab point under the cursor.
        _offset = parent.DragOrigin.Value;

        // The preview is at least as big as the dragged container.
        _contentPresenter = new ContentPresenter()
        {
            MinHeight = parent.ActualHeight,
            MinWidth = parent.ActualWidth,
            ContentTemplate = template,
            Content = content
        };
        AddVisualChild(_contentPresenter);

        // The adorner adds itself to the layer on construction; RemoveContent must be called to
        // take it off.
        _adornerLayer.Add(this);
    }

    public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
    {
        // Position is recomputed each time the layer asks for a transform, so UpdatePosition makes
        // the visual follow the cursor.
        Point pos = GetAdornerPosition();

        GeneralTransformGroup group = new GeneralTransformGroup();
        TranslateTransform mouseOffset = new TranslateTransform(pos.X, pos.Y);
        group.Children.Add(mouseOffset);
        return group;
    }

    /// <summary>
    /// Finds the actual mouse position.
    /// </summary>
    /// <param name="fromElement">Element in which this Adorner is created.</param>
    /// <returns>Actual mouse position.</returns>
    private Point GetMousePosition(UIElement fromElement)
    {
        lpPoint lpPoint = default(lpPoint);
        // Reads the cursor through Win32 instead of WPF Mouse, which stays current during drag and
        // drop when WPF mouse events are not raised.
        GetCursorPos(out lpPoint);
        // Converts screen pixels into layer coordinates.
        return fromElement.PointFromScreen(lpPoint);
    }

    /// <summary>
    /// Finds the position of this Adorner.
    /// The position is offset by the delta of mouse down location and Adorned element location.
    /// </summary>
    private Point GetAdornerPosition()
    {
        var result = GetMousePosition(_adornerLayer);
        result.X -= _offset.X;
        result.Y -= _offset.Y;
        return result;
    }

    protected override Size MeasureOverride(Size constraint)
    {
        _contentPresenter.Measure(constraint);
        return _contentPresenter.DesiredSize;
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        _contentPresenter.Arrange(new Rect(finalSize));
        return finalSize;
    }

    protected override Visual GetVisualChild(int index)
    {
        return _contentPresenter;
    }

    public void UpdatePosition()
    {
        if (_adornerLayer != null)
        {
            _adornerLayer.Update(AdornedElement);
        }
    }

    public void RemoveContent()
    {
        _adornerLayer.Remove(this);
    }

    /// <summary>
    /// Layout must match the Win32 POINT: two 32-bit ints in this order.
    /// </summary>
    public struct lpPoint
    {
        public int X;
        public int Y;

        public static implicit operator Point(lpPoint point)
        {
            return new Point(point.X, point.Y);
        }
    }

}
