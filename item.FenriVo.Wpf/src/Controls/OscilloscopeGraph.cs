/*
 * Turns a list of nullable samples into a PathGeometry exposed through the read-only Geometry
 * property. Replacing ValueSource, a collection change on a source that raises one, or a change of
 * MinimumValue, MaximumValue, ValueCount, ValueScale or ValueOffset invalidates the visual, and OnRender then rebuilds the
 * whole geometry from scratch. Each sample index maps to an evenly spaced X position and each
 * value to a Y within a band of ten units centred on the control. A null sample breaks the line,
 * so the next valid point starts with an unstroked move.
 */
namespace item.FenriVo.Wpf.Controls
{
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Windows;
    using System.Windows.Media;
    using System.Linq;

    public class OscilloscopeGraph : System.Windows.Controls.Control
    {
        public static readonly DependencyProperty ValueSourceProperty = DependencyProperty.Register(
            nameof(ValueSource),
            typeof(IList<double?>),
            typeof(OscilloscopeGraph)
            );

        public static readonly DependencyProperty MinimumValueProperty = DependencyProperty.Register(
            nameof(MinimumValue),
            typeof(double),
            typeof(OscilloscopeGraph)
            );

        public static readonly DependencyProperty MaximumValueProperty = DependencyProperty.Register(
            nameof(MaximumValue),
            typeof(double),
            typeof(OscilloscopeGraph)
            );

        /// <summary>
        /// Number of sample slots across the width; horizontal spacing is ActualWidth / ValueCount,
        /// independent of how many samples ValueSource holds.
        /// </summary>
        public static readonly DependencyProperty ValueCountProperty = DependencyProperty.Register(
            nameof(ValueCount),
            typeof(int),
            typeof(OscilloscopeGraph)
            );

        /// <summary>
        /// Value units per vertical unit; a sample is divided by this before ValueOffset is added.
        /// </summary>
        public static readonly DependencyProperty ValueScaleProperty = DependencyProperty.Register(
            nameof(ValueScale),
            typeof(double),
            typeof(OscilloscopeGraph)
            );

        /// <summary>
        /// Shift in vertical units added after scaling; positive values move the trace up.
        /// </summary>
        public static readonly DependencyProperty ValueOffsetProperty = DependencyProperty.Register(
            nameof(ValueOffset),
            typeof(double),
            typeof(OscilloscopeGraph)
            );

        public static readonly DependencyProperty BrushProperty = DependencyProperty.Register(
            nameof(Brush),
            typeof(Brush),
            typeof(OscilloscopeGraph)
            );

        /// <summary>
        /// Writable only through this key, so only this control replaces the geometry while others
        /// can read and bind to it.
        /// </summary>
        private static readonly DependencyPropertyKey GeometryPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(Geometry),
            typeof(PathGeometry),
            typeof(OscilloscopeGraph),
            new FrameworkPropertyMetadata(new PathGeometry())
            );

        public static readonly DependencyProperty GeometryProperty = GeometryPropertyKey.DependencyProperty;



        public double MinimumValue
        {
            get { return (double)GetValue(MinimumValueProperty); }
            set { SetValue(MinimumValueProperty, value); }
        }

        public double MaximumValue
        {
            get { return (double)GetValue(MaximumValueProperty); }
            set { SetValue(MaximumValueProperty, value); }
        }

        public IList<double?> ValueSource
        {
            get { return (IList<double?>)GetValue(ValueSourceProperty); }
            set { SetValue(ValueSourceProperty, value); }
        }

        public int ValueCount
        {
            get { return (int)GetValue(ValueCountProperty); }
            set { SetValue(ValueCountProperty, value); }
        }


        public double ValueScale
        {
            get { return (double)GetValue(ValueScaleProperty); }
            set { SetValue(ValueScaleProperty, value); }
        }

        public double ValueOffset
        {
            get { return (double)GetValue(ValueOffsetProperty); }
            set { SetValue(ValueOffsetProperty, value); }
        }

        public Brush Brush
        {
            get { return (Brush)GetValue(BrushProperty); }
            set { SetValue(BrushProperty, value); }
        }

        public PathGeometry Geometry
        {
            get { return (PathGeometry)GetValue(GeometryProperty); }
            private set { SetValue(GeometryPropertyKey, value); }
        }

        /// <summary>
        /// Example: ActualHeight 200 makes one unit 20; with ValueScale 2 and ValueOffset 0, a
        /// value of 4 becomes 2 units, so Y = 20·5 − 20·2 = 60, two units above the centre line at
        /// 100. With ActualWidth 300 and ValueCount 100, index 10 gets X = 30.
        /// </summary>
        PathSegment CalculatePathSegment(
            int index,
            double value,
            bool restart
            )
        {
            double scaledActualHeight = 10;
            var point = new Point
            {
                X = ActualWidth / ValueCount * index,
                Y = ActualHeight / scaledActualHeight * 5 -ActualHeight / scaledActualHeight * (value / ValueScale + ValueOffset)
            };
            // isStroked is false on a restart, so the pen moves to the point without drawing from
            // the previous one.
            return new LineSegment(point,!restart);
        }

        /// <summary>
        /// Walks every index so gaps keep their horizontal place; a null sample only sets the
        /// restart flag for the next valid sample.
        /// </summary>
        void RecalculateWholeGraph()
        {
            var segments = new PathSegmentCollection();
            bool doRestart = false;
            foreach (int index in Enumerable.Range(0, ValueSource?.Count ?? 0))
            {
                if (ValueSource[index].HasValue)
                {
                    // Index 0 always restarts, which keeps a line from being drawn from the
                    // figure's start point at (0,0) to the first sample.
                    PathSegment segment = CalculatePathSegment(index, ValueSource[index].Value, index != 0 ? doRestart : true);
                    doRestart = false;
                    segments.Add(segment);
                }
                else
                {
                    doRestart = true;
                }
            }

            // The figure is open, so the last point is not joined back to the start point.
            var pathFigure = new PathFigure(new Point(0, 0), segments, false);
            var pathGeometry = new PathGeometry();
            pathGeometry.Figures.Add(pathFigure);
            Geometry = pathGeometry;
        }

        void OnValueSourceCollectionChanged(
            object sender,
            NotifyCollectionChangedEventArgs e
            )
        {
            InvalidateVisual();
        }

        /// <summary>
        /// Subscriptions follow the ValueSource instance, so only the current source's collection
        /// changes trigger a redraw; a plain IList without INotifyCollectionChanged redraws only
        /// when replaced.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == ValueSourceProperty)
            {
                if (e.OldValue is INotifyCollectionChanged oldCollection)
                {
                    oldCollection.CollectionChanged -= OnValueSourceCollectionChanged;
                }

                if (e.NewValue is INotifyCollectionChanged newCollection)
                {
                    newCollection.CollectionChanged += OnValueSourceCollectionChanged;
                }

                InvalidateVisual();
            }

            if (
                (e.Property == MinimumValueProperty) ||
                (e.Property == MaximumValueProperty) ||
                (e.Property == ValueCountProperty) ||
                (e.Property == ValueScaleProperty) ||
                (e.Property == ValueOffsetProperty)
                )
            {
                InvalidateVisual();
            }


            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// The geometry is rebuilt on every render pass, which is how InvalidateVisual from the
        /// handlers updates the trace.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            RecalculateWholeGraph();
            base.OnRender(drawingContext);
        }
    }
}
