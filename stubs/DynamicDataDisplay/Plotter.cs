// Stand-in for Microsoft's DynamicDataDisplay (d3, not served by NuGet here): the chart types TELIDReport's graph
// windows (010) use, with the members they call. The plotter draws each visible line graph's points as a polyline
// scaled to the viewport (the domain when one is set, else all data), and each marker graph's points as its markers.
// The mouse wheel zooms the time axis around the cursor and dragging pans, setting the visible range (the range the
// report buttons take). The plotter takes keyboard focus, and the time axis is one of its children (it draws nothing),
// as in the real library. No axes drawing or legends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;

[assembly: XmlnsDefinition("http://research.microsoft.com/DynamicDataDisplay/1.0", "Microsoft.Research.DynamicDataDisplay")]
[assembly: XmlnsDefinition("http://research.microsoft.com/DynamicDataDisplay/1.0", "Microsoft.Research.DynamicDataDisplay.Charts")]
[assembly: XmlnsDefinition("http://research.microsoft.com/DynamicDataDisplay/1.0", "Microsoft.Research.DynamicDataDisplay.DataSources")]
[assembly: XmlnsDefinition("http://research.microsoft.com/DynamicDataDisplay/1.0", "Microsoft.Research.DynamicDataDisplay.PointMarkers")]

namespace Microsoft.Research.DynamicDataDisplay
{
    /// <summary>
    /// A rectangle in data coordinates.
    /// </summary>
    public struct DataRect
    {
        public Point XMinYMin;
        public Point XMaxYMax;

        public DataRect(Point _min, Point _max)
        {
            XMinYMin = _min;
            XMaxYMax = _max;
        }

        public bool IsEmpty => XMaxYMax.X <= XMinYMin.X || XMaxYMax.Y <= XMinYMin.Y;

        public static implicit operator DataRect(Rect _rect)
        {
            return _rect.IsEmpty ? new DataRect() : new DataRect(_rect.TopLeft, _rect.BottomRight);
        }
    }

    /// <summary>
    /// Maps between data coordinates and the plotter's screen.
    /// </summary>
    public class CoordinateTransform
    {
        public readonly DataRect Visible;
        public readonly Size Screen;

        public CoordinateTransform(DataRect _visible, Size _screen)
        {
            Visible = _visible;
            Screen = _screen;
        }

        public Point DataToScreen(Point _p)
        {
            double width = Visible.XMaxYMax.X - Visible.XMinYMin.X, height = Visible.XMaxYMax.Y - Visible.XMinYMin.Y;
            return new Point((_p.X - Visible.XMinYMin.X) / (width == 0 ? 1 : width) * Screen.Width,
                             Screen.Height - (_p.Y - Visible.XMinYMin.Y) / (height == 0 ? 1 : height) * Screen.Height);
        }

        public Point ScreenToData(Point _p)
        {
            return new Point(Visible.XMinYMin.X + _p.X / Math.Max(Screen.Width, 1) * (Visible.XMaxYMax.X - Visible.XMinYMin.X),
                             Visible.XMinYMin.Y + (Screen.Height - _p.Y) / Math.Max(Screen.Height, 1) * (Visible.XMaxYMax.Y - Visible.XMinYMin.Y));
        }
    }

    public static class PointExtensions
    {
        public static Point ScreenToViewport(this Point _screenPoint, CoordinateTransform _transform)
        {
            return _transform.ScreenToData(_screenPoint);
        }
    }

    public class Viewport2D
    {
        private readonly Plotter2D m_plotter;
        private DataRect m_domain;

        internal Viewport2D(Plotter2D _plotter)
        {
            m_plotter = _plotter;
        }

        /// <summary>
        /// The part of the data that is shown: the domain when one is set, else all data.
        /// </summary>
        public DataRect Visible => m_domain.IsEmpty ? m_plotter.DataBounds() : m_domain;

        public DataRect Domain
        {
            get { return m_domain; }
            set { m_domain = value; IsFittedToView = false; m_plotter.InvalidateGraphs(); }
        }

        public bool IsFittedToView { get; internal set; } = true;
    }

    public abstract class Plotter : Panel
    {
        protected override Size MeasureOverride(Size _available)
        {
            foreach (UIElement child in InternalChildren) { child.Measure(_available); }
            return new Size(double.IsInfinity(_available.Width) ? 0 : _available.Width, double.IsInfinity(_available.Height) ? 0 : _available.Height);
        }

        protected override Size ArrangeOverride(Size _final)
        {
            foreach (UIElement child in InternalChildren) { child.Arrange(new Rect(_final)); }
            return _final;
        }
    }

    public class Plotter2D : Plotter
    {
        private Point m_dragPoint;

        public Plotter2D()
        {
            Viewport = new Viewport2D(this);
            Background = Brushes.White;
            ClipToBounds = true;
            Focusable = true;
        }

        public Viewport2D Viewport { get; }

        public CoordinateTransform Transform => new CoordinateTransform(Viewport.Visible, RenderSize);

        public void FitToView()
        {
            Viewport.Domain = new DataRect();
            Viewport.IsFittedToView = true;
        }

        /// <summary>
        /// Lays the plotter out at its size, so that a rendering of it shows the graphs.
        /// </summary>
        public void PerformLoad()
        {
            Measure(new Size(Width > 0 ? Width : ActualWidth, Height > 0 ? Height : ActualHeight));
            Arrange(new Rect(DesiredSize));
            InvalidateGraphs();
            UpdateLayout();
        }

        internal void InvalidateGraphs()
        {
            foreach (UIElement child in InternalChildren) { child.InvalidateVisual(); }
        }

        /// <summary>
        /// The wheel zooms the time axis around the cursor.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs _e)
        {
            CoordinateTransform transform = Transform;
            DataRect visible = transform.Visible;
            double x = transform.ScreenToData(_e.GetPosition(this)).X;
            double factor = _e.Delta > 0 ? 0.8 : 1.25;
            Viewport.Domain = new DataRect(new Point(x - (x - visible.XMinYMin.X) * factor, visible.XMinYMin.Y),
                                           new Point(x + (visible.XMaxYMax.X - x) * factor, visible.XMaxYMax.Y));
            _e.Handled = true;
        }

        /// <summary>
        /// Dragging pans the visible range.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs _e)
        {
            m_dragPoint = _e.GetPosition(this);
            CaptureMouse();
        }

        protected override void OnMouseMove(MouseEventArgs _e)
        {
            if (!IsMouseCaptured) { return; }
            Point point = _e.GetPosition(this);
            CoordinateTransform transform = Transform;
            Vector shift = transform.ScreenToData(m_dragPoint) - transform.ScreenToData(point);
            Viewport.Domain = new DataRect(transform.Visible.XMinYMin + shift, transform.Visible.XMaxYMax + shift);
            m_dragPoint = point;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs _e)
        {
            ReleaseMouseCapture();
        }

        internal DataRect DataBounds()
        {
            List<Point> points = InternalChildren.OfType<PointsGraph>().SelectMany(g => g.DataPoints()).ToList();
            if (points.Count == 0) { return new DataRect(new Point(0, 0), new Point(1, 1)); }
            return new DataRect(new Point(points.Min(p => p.X), points.Min(p => p.Y)), new Point(points.Max(p => p.X), points.Max(p => p.Y)));
        }
    }

    public class ChartPlotter : Plotter2D
    {
        private HorizontalDateTimeAxis m_horizontalAxis;

        /// <summary>
        /// The time axis, held among the plotter's children from the start.
        /// </summary>
        public HorizontalDateTimeAxis HorizontalAxis
        {
            get { return m_horizontalAxis; }
            set
            {
                if (m_horizontalAxis != null) { Children.Remove(m_horizontalAxis); }
                m_horizontalAxis = value;
                if (value != null) { Children.Add(value); }
            }
        }
    }

    /// <summary>
    /// A graph of the points of a data source, drawn by the plotter that holds it.
    /// </summary>
    public abstract class PointsGraph : FrameworkElement
    {
        public IPointDataSource DataSource { get; set; }

        internal IEnumerable<Point> DataPoints()
        {
            return Visibility == Visibility.Visible && DataSource != null ? DataSource.GetPoints() : Enumerable.Empty<Point>();
        }

        protected CoordinateTransform PlotterTransform => (VisualParent as Plotter2D)?.Transform;
    }

    public class LineGraph : PointsGraph
    {
        public Pen LinePen { get; set; }

        protected override void OnRender(DrawingContext _dc)
        {
            CoordinateTransform transform = PlotterTransform;
            List<Point> points = DataPoints().ToList();
            if (transform == null || points.Count < 2) { return; }
            for (int i = 1; i < points.Count; i++)
            {
                _dc.DrawLine(LinePen, transform.DataToScreen(points[i - 1]), transform.DataToScreen(points[i]));
            }
        }
    }

    public class MarkerPointsGraph : PointsGraph
    {
        public PointMarker Marker { get; set; }

        protected override void OnRender(DrawingContext _dc)
        {
            CoordinateTransform transform = PlotterTransform;
            if (transform == null || Marker == null) { return; }
            foreach (Point point in DataPoints()) { Marker.Render(_dc, transform.DataToScreen(point)); }
        }
    }

    public class LineAndMarker<T>
    {
        public LineGraph LineGraph;
        public T MarkerGraph;
    }

    public abstract class Description
    {
    }

    public class PenDescription : Description
    {
        public PenDescription(string _text)
        {
        }
    }

    public static class Plotter2DExtensions
    {
        public static LineGraph AddLineGraph(this Plotter2D _plotter, IPointDataSource _source, Color _color)
        {
            LineGraph graph = new LineGraph { DataSource = _source, LinePen = new Pen(new SolidColorBrush(_color), 1) };
            _plotter.Children.Add(graph);
            return graph;
        }

        public static LineAndMarker<MarkerPointsGraph> AddLineGraph(this Plotter2D _plotter, IPointDataSource _source, Pen _linePen, PointMarker _marker, Description _description)
        {
            LineGraph line = new LineGraph { DataSource = _source, LinePen = _linePen };
            MarkerPointsGraph markers = new MarkerPointsGraph { DataSource = _source, Marker = _marker };
            _plotter.Children.Add(line);
            _plotter.Children.Add(markers);
            return new LineAndMarker<MarkerPointsGraph> { LineGraph = line, MarkerGraph = markers };
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Charts
{
    /// <summary>
    /// Time axis: a date-time as the ticks since 2020-01-01 (exact both ways within 28 years of it).
    /// </summary>
    public class HorizontalDateTimeAxis : FrameworkElement
    {
        private static readonly long Epoch = new DateTime(2020, 1, 1).Ticks;

        public double ConvertToDouble(DateTime _time)
        {
            return _time.Ticks - Epoch;
        }

        public DateTime ConvertFromDouble(double _value)
        {
            return new DateTime((long)_value + Epoch);
        }
    }

    /// <summary>
    /// A second plotter inside a chart, drawing into the same area.
    /// </summary>
    public class InjectedPlotter : Plotter2D
    {
    }
}

namespace Microsoft.Research.DynamicDataDisplay.DataSources
{
    public interface IPointDataSource
    {
        IEnumerable<Point> GetPoints();
    }

    public class EnumerableDataSource<T> : IPointDataSource
    {
        private readonly IEnumerable<T> m_data;
        private Func<T, double> m_x = _ => 0;
        private Func<T, double> m_y = _ => 0;

        public EnumerableDataSource(IEnumerable<T> _data)
        {
            m_data = _data;
        }

        public void SetXMapping(Func<T, double> _mapping)
        {
            m_x = _mapping;
        }

        public void SetYMapping(Func<T, double> _mapping)
        {
            m_y = _mapping;
        }

        public IEnumerable<Point> GetPoints()
        {
            return m_data.Select(d => new Point(m_x(d), m_y(d)));
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.PointMarkers
{
    public abstract class PointMarker
    {
        public abstract void Render(DrawingContext _dc, Point _screenPoint);
    }

    public class TrianglePointMarker : PointMarker
    {
        public double Size { get; set; } = 5;
        public Brush Fill { get; set; }

        public override void Render(DrawingContext _dc, Point _p)
        {
            StreamGeometry triangle = new StreamGeometry();
            using (StreamGeometryContext ctx = triangle.Open())
            {
                ctx.BeginFigure(new Point(_p.X, _p.Y - Size / 2), true, true);
                ctx.LineTo(new Point(_p.X + Size / 2, _p.Y + Size / 2), true, false);
                ctx.LineTo(new Point(_p.X - Size / 2, _p.Y + Size / 2), true, false);
            }
            _dc.DrawGeometry(Fill, null, triangle);
        }
    }

    /// <summary>
    /// A marker drawn as a WPF element on the plotter.
    /// </summary>
    public abstract class ElementPointMarker : DependencyObject
    {
        public abstract UIElement CreateMarker();
        public abstract void SetMarkerProperties(UIElement _marker);
        public abstract void SetPosition(UIElement _marker, Point _screenPoint);
    }

    public abstract class ShapeElementPointMarker : ElementPointMarker
    {
        public double Size { get; set; } = 5;
        public Brush Brush { get; set; } = Brushes.Black;
        public Brush Fill { get; set; } = Brushes.Black;
        public string ToolTipText { get; set; }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Common.Auxiliary
{
    /// <summary>
    /// The namespace of the auxiliary helpers: none is used here.
    /// </summary>
    public static class MathHelper
    {
    }
}

namespace Microsoft.Research.DynamicDataDisplay.DataSources.MathExpressions
{
    /// <summary>
    /// The namespace of the math-expression sources: none is used here.
    /// </summary>
    public abstract class MathExpressionSource
    {
    }
}
