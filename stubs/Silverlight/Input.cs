// Stand-in for the Silverlight runtime: mouse input.
namespace System.Windows.Input
{
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseWheelEventHandler(object sender, MouseWheelEventArgs e);
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public class MouseEventArgs : RoutedEventArgs
    {
        readonly Point _position;
        internal MouseEventArgs(Point position) { _position = position; }
        public bool Handled { get; set; }

        /// <summary>The host gives the point in the coordinates of the element it named.</summary>
        public Point GetPosition(UIElement relativeTo) { return _position; }
    }

    public sealed class Cursor { }

    public static class Cursors
    {
        public static Cursor Hand { get; } = new Cursor();
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        internal MouseButtonEventArgs(Point position) : base(position) { }
    }

    public class MouseWheelEventArgs : MouseEventArgs
    {
        /// <summary>
        /// A wheel event always reports the point (0,0), whereas Silverlight gives the pointer's
        /// position.
        /// </summary>
        internal MouseWheelEventArgs(int delta) : base(new Point()) { Delta = delta; }
        public int Delta { get; private set; }
    }

    public class KeyEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }
}

namespace System.Windows
{
    public struct Size
    {
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Point
    {
        public Point(double x, double y) : this() { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }
}
