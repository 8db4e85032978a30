// Stand-in for the Silverlight runtime: the element tree (dependency objects, elements, routed events).
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Threading;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }

    public struct Thickness
    {
        public Thickness(double left, double top, double right, double bottom) : this()
        {
            Left = left; Top = top; Right = right; Bottom = bottom;
        }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public override string ToString() { return Left + "," + Top + "," + Right + "," + Bottom; }
    }

    /// <summary>
    /// Holds only a type and a default value. Silverlight creates these through
    /// DependencyProperty.Register, with metadata and change callbacks, and none of that exists
    /// here.
    /// </summary>
    public class DependencyProperty
    {
        internal DependencyProperty(Type propertyType, object defaultValue)
        {
            PropertyType = propertyType; DefaultValue = defaultValue;
        }
        internal Type PropertyType { get; private set; }
        internal object DefaultValue { get; private set; }
    }

    public class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();

        public Dispatcher Dispatcher { get { return Deployment.Current.Dispatcher; } }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            return _values.TryGetValue(dp, out value) ? value : dp.DefaultValue;
        }

        /// <summary>
        /// Stores any value with no type check and no change notification. Silverlight's SetValue
        /// checks the value's type and runs the property's change callback.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value) { _values[dp] = value; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1;
        public bool IsHitTestVisible { get; set; } = true;

        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event MouseButtonEventHandler MouseRightButtonDown;
        public event MouseButtonEventHandler MouseRightButtonUp;
        public event MouseEventHandler MouseMove;
        public event MouseEventHandler MouseEnter;
        public event MouseEventHandler MouseLeave;
        public event MouseWheelEventHandler MouseWheel;
        public event KeyEventHandler KeyDown;

        /// <summary>Raises an input event ("down", "up", "rdown", "rup", "move", "wheel", "key") here and on each parent until one marks it handled.</summary>
        internal void RaiseInput(string kind, RoutedEventArgs e)
        {
            e.OriginalSource = this;
            for (UIElement element = this; element != null && !IsHandled(e); element = element.Parent)
            {
                element.OnInput(kind, e);
            }
        }

        internal static bool IsHandled(RoutedEventArgs e)
        {
            return e is MouseEventArgs ? ((MouseEventArgs)e).Handled : ((KeyEventArgs)e).Handled;
        }

        void OnInput(string kind, RoutedEventArgs e)
        {
            MouseButtonEventHandler button = null;
            switch (kind)
            {
                case "down": button = MouseLeftButtonDown; break;
                case "up": button = MouseLeftButtonUp; break;
                case "rdown": button = MouseRightButtonDown; break;
                case "rup": button = MouseRightButtonUp; break;
                case "move": if (MouseMove != null) MouseMove(this, (MouseEventArgs)e); break;
                case "wheel": if (MouseWheel != null) MouseWheel(this, (MouseWheelEventArgs)e); break;
                case "key": if (KeyDown != null) KeyDown(this, (KeyEventArgs)e); break;
            }
            if (button != null) button(this, (MouseButtonEventArgs)e);
        }

        internal virtual UIElement Parent { get { return null; } }

        /// <summary>
        /// Always returns true and redirects nothing: later mouse events still go to the element
        /// they are raised on. Silverlight sends them to the capturing element until the capture is
        /// released.
        /// </summary>
        public bool CaptureMouse() { return true; }
        public void ReleaseMouseCapture() { }
    }

    public class FrameworkElement : UIElement
    {
        internal Dictionary<string, object> NameScope;
        internal FrameworkElement ParentElement;

        public string Name { get; set; }
        public object Tag { get; set; }
        public Cursor Cursor { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }

        public event RoutedEventHandler Loaded;

        internal override UIElement Parent { get { return ParentElement; } }

        public object FindName(string name)
        {
            for (FrameworkElement element = this; element != null; element = element.ParentElement)
            {
                object found;
                if (element.NameScope != null && element.NameScope.TryGetValue(name, out found)) return found;
            }
            return null;
        }

        internal virtual IEnumerable<FrameworkElement> LogicalChildren { get { yield break; } }

        internal FrameworkElement Root()
        {
            FrameworkElement root = this;
            while (root.ParentElement != null) root = root.ParentElement;
            return root;
        }

        internal IEnumerable<FrameworkElement> Descendants()
        {
            foreach (FrameworkElement child in LogicalChildren)
            {
                yield return child;
                foreach (FrameworkElement d in child.Descendants()) yield return d;
            }
        }

        /// <summary>Raises Loaded on this element and everything under it, as the plug-in does when the tree is shown.</summary>
        internal void RaiseLoaded()
        {
            if (Loaded != null) Loaded(this, new RoutedEventArgs { OriginalSource = this });
            foreach (FrameworkElement child in LogicalChildren) child.RaiseLoaded();
        }
    }
}
