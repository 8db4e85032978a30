// Stand-in for the Silverlight runtime: shapes and path geometry (held, not drawn).
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace System.Windows.Shapes
{
    /// <summary>
    /// Plain properties here; in Silverlight these are dependency properties.
    /// </summary>
    public class Shape : FrameworkElement
    {
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; } = 1;
    }

    public class Rectangle : Shape { }

    public class Line : Shape
    {
        public double X1 { get; set; }
        public double Y1 { get; set; }
        public double X2 { get; set; }
        public double Y2 { get; set; }
    }

    public class Path : Shape
    {
        public Geometry Data { get; set; }
    }
}

namespace System.Windows.Media
{
    /// <summary>
    /// Empty here, while Silverlight's Geometry has Bounds and a Transform.
    /// </summary>
    public class Geometry : DependencyObject { }

    public class PathGeometry : Geometry
    {
        public Collection<PathFigure> Figures { get; set; } = new Collection<PathFigure>();
    }

    public class PathFigure : DependencyObject
    {
        public Point StartPoint { get; set; }
        public Collection<PathSegment> Segments { get; set; } = new Collection<PathSegment>();
        public bool IsClosed { get; set; }
        public bool IsFilled { get; set; } = true;
    }

    public class PathSegment : DependencyObject { }

    public class LineSegment : PathSegment
    {
        public Point Point { get; set; }
    }
}
