// Stand-in for the browser plug-in and its page: starts an Application with InitParams, runs page commands
// on the UI thread and prints what the page would see. Not part of Silverlight's API.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace SilverlightStandIn
{
    public sealed class PluginHost
    {
        static readonly object OutputLock = new object();
        static TextWriter _output = Console.Out;

        /// <summary>ChildWindows that are open, newest last; their names are looked up first.</summary>
        internal static readonly List<FrameworkElement> OpenWindows = new List<FrameworkElement>();

        readonly Dispatcher _dispatcher;

        PluginHost()
        {
            _dispatcher = new Dispatcher(OnUnhandledException);
            Deployment.Current = new Deployment(_dispatcher);
        }

        public static void Print(string line)
        {
            lock (OutputLock)
            {
                _output.WriteLine(line);
                _output.Flush();
            }
        }

        /// <summary>Program entry used by the generated App.Main: key=value arguments are the InitParams, page commands come from standard input.</summary>
        public static void Main(string[] args, Func<Application> createApp)
        {
            PluginHost host = Start(createApp, Console.Out, args);
            string line;
            while ((line = Console.In.ReadLine()) != null && line.Trim() != "quit")
            {
                host.Run(line);
            }
            host.Exit();
        }

        public static PluginHost Start(Func<Application> createApp, TextWriter output, params string[] initParams)
        {
            _output = output;
            OpenWindows.Clear();
            HtmlPage.Scriptable.Clear();
            Dictionary<string, string> parameters = initParams.Select(p => p.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "");
            PluginHost host = new PluginHost();
            host.OnUiThread(() =>
            {
                Application app = createApp();
                app.Host = new SilverlightHost(parameters);
                app.RaiseStartup(new StartupEventArgs(parameters));
                FrameworkElement root = app.RootVisual as FrameworkElement;
                if (root != null) root.RaiseLoaded();
            });
            return host;
        }

        /// <summary>Raises Exit, as the plug-in does when the page goes away, and stops the UI thread.</summary>
        public void Exit()
        {
            OnUiThread(() => Application.Current.RaiseExit());
            _dispatcher.Shutdown();
        }

        /// <summary>Runs one page command and returns once it and what it queued on the UI thread are done.</summary>
        public void Run(string command)
        {
            string[] words = command.TrimStart().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            if (words[0] == "wait")
            {
                Thread.Sleep(int.Parse(words[1], CultureInfo.InvariantCulture));
                return;
            }
            OnUiThread(() =>
            {
                try
                {
                    Execute(words[0], words.Length > 1 ? words[1] : "", words.Length > 2 ? words[2] : "");
                }
                catch (HostException ex)
                {
                    Print("error: " + ex.Message);
                }
            });
        }

        void Execute(string verb, string name, string rest)
        {
            switch (verb)
            {
                case "click":
                    if (Element(name) is System.Windows.Controls.Control && !((System.Windows.Controls.Control)Element(name)).IsEnabled) break;
                    Mouse(name, "down", rest);
                    Mouse(name, "up", rest);
                    System.Windows.Controls.Primitives.ButtonBase button = Element(name) as System.Windows.Controls.Primitives.ButtonBase;
                    if (button != null) button.OnClick();
                    break;
                case "down":
                case "up":
                case "move":
                case "rdown":
                case "rup":
                    Mouse(name, verb, rest);
                    break;
                case "key":
                    // a key nobody handled reaches a text box as typed text
                    KeyEventArgs keyArgs = new KeyEventArgs();
                    Element(name).RaiseInput("key", keyArgs);
                    if (!keyArgs.Handled && Element(name) is System.Windows.Controls.TextBox) SetProperty(Element(name), "Text", ((System.Windows.Controls.TextBox)Element(name)).Text + rest);
                    break;
                case "wheel":
                    // a wheel turn nobody handled scrolls the page
                    MouseWheelEventArgs wheelArgs = new MouseWheelEventArgs(int.Parse(rest, CultureInfo.InvariantCulture));
                    Element(name).RaiseInput("wheel", wheelArgs);
                    if (!wheelArgs.Handled) Print("page: scroll(" + rest + ")");
                    break;
                case "select": SetProperty(Element(name), "SelectedIndex", rest); break;
                case "value": SetProperty(Element(name), "Value", rest); break;
                case "text": SetProperty(Element(name), "Text", rest); break;
                case "check": SetProperty(Element(name), "IsChecked", rest); break;
                case "show": Show(name); break;
                case "set":
                case "get":
                case "call":
                    Script(verb, name, rest);
                    break;
                default: throw new HostException("unknown command " + verb);
            }
        }

        FrameworkElement Element(string name)
        {
            IEnumerable<FrameworkElement> scopes = Enumerable.Reverse(OpenWindows).Concat(new[] { Application.Current.RootVisual as FrameworkElement });
            foreach (FrameworkElement scope in scopes)
            {
                FrameworkElement found = scope == null ? null : scope.FindName(name) as FrameworkElement;
                if (found != null) return found;
            }
            throw new HostException("no element named " + name);
        }

        void Mouse(string name, string kind, string point)
        {
            double[] xy = point.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            Point position = xy.Length == 2 ? new Point(xy[0], xy[1]) : new Point();
            UIElement target = Element(name);
            // Only Rectangles and line-segment Paths directly in the panel are hit-tested, so
            // other children such as an Ellipse or a curved Path never get the event, unlike
            // Silverlight, which hit-tests every visible element.
            if (xy.Length == 2 && target is Panel) target = ShapeAt((Panel)target, position) ?? target;
            target.RaiseInput(kind, kind == "move" ? new MouseEventArgs(position) : new MouseButtonEventArgs(position));
        }

        /// <summary>
        /// The shape of the panel under a point, last drawn first: a visible, hit-test-visible Rectangle
        /// (Canvas.Left/Top, Width/Height) or Path with a closed figure of line segments around it, or
        /// an open one whose stroke (half its thickness and a pixel) covers it.
        /// </summary>
        static UIElement ShapeAt(Panel panel, Point point)
        {
            foreach (UIElement child in Enumerable.Reverse(panel.Children))
            {
                if (child.Visibility != Visibility.Visible || !child.IsHitTestVisible) continue;
                double left = (double)child.GetValue(Canvas.LeftProperty), top = (double)child.GetValue(Canvas.TopProperty);
                Rectangle rectangle = child as Rectangle;
                if (rectangle != null && new Rect(left, top, rectangle.Width, rectangle.Height).Contains(point)) return child;
                System.Windows.Shapes.Path path = child as System.Windows.Shapes.Path;
                PathGeometry geometry = path == null ? null : path.Data as PathGeometry;
                if (geometry != null && geometry.Figures.Any(f => f.IsClosed ? Inside(f, point) : OnStroke(f, point, path.StrokeThickness / 2 + 1))) return child;
            }
            return null;
        }

        /// <summary>Even-odd rule: a ray from the point crosses the figure's edges an odd number of times.</summary>
        static bool Inside(PathFigure figure, Point point)
        {
            Point[] corners = Corners(figure);
            bool inside = false;
            for (int i = 0, j = corners.Length - 1; i < corners.Length; j = i++)
            {
                if ((corners[i].Y > point.Y) != (corners[j].Y > point.Y)
                    && point.X < corners[i].X + (corners[j].X - corners[i].X) * (point.Y - corners[i].Y) / (corners[j].Y - corners[i].Y))
                    inside = !inside;
            }
            return inside;
        }

        /// <summary>True when the point lies within distance of one of the open figure's segments.</summary>
        static bool OnStroke(PathFigure figure, Point point, double distance)
        {
            Point[] corners = Corners(figure);
            for (int i = 1; i < corners.Length; i++)
            {
                Point a = corners[i - 1], b = corners[i];
                double dx = b.X - a.X, dy = b.Y - a.Y, length = dx * dx + dy * dy;
                double t = length == 0 ? 0 : Math.Clamp(((point.X - a.X) * dx + (point.Y - a.Y) * dy) / length, 0, 1);
                double ex = a.X + t * dx - point.X, ey = a.Y + t * dy - point.Y;
                if (ex * ex + ey * ey <= distance * distance) return true;
            }
            return false;
        }

        static Point[] Corners(PathFigure figure)
        {
            return new[] { figure.StartPoint }.Concat(figure.Segments.OfType<LineSegment>().Select(s => s.Point)).ToArray();
        }

        static readonly string[] Shown = { "Text", "Content", "Header", "SelectedIndex", "Value", "IsChecked", "IsEnabled", "Visibility", "SamplesDrawn", "FramesShown", "Children" };

        void Show(string name)
        {
            FrameworkElement element = Element(name);
            IEnumerable<string> parts = Shown.Select(p => element.GetType().GetProperty(p, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(p => p != null).Select(p => p.Name + "=" + Format(p.GetValue(element)));
            Print(name + ": " + string.Join("; ", parts));
        }

        static void SetProperty(object target, string property, string value)
        {
            PropertyInfo prop = target.GetType().GetProperty(property);
            if (prop == null) throw new HostException(target.GetType().Name + " has no " + property);
            prop.SetValue(target, ToType(value, prop.PropertyType));
        }

        /// <summary>set/get/call on an object the application registered with HtmlPage.RegisterScriptableObject.</summary>
        void Script(string verb, string target, string rest)
        {
            string[] parts = target.Split(new[] { '.' }, 2);
            object obj;
            if (parts.Length != 2 || !HtmlPage.Scriptable.TryGetValue(parts[0], out obj)) throw new HostException("no scriptable object for " + target);
            bool allPublic = obj.GetType().IsDefined(typeof(ScriptableTypeAttribute), true);
            try
            {
                if (verb == "call")
                {
                    string[] args = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    MethodInfo method = obj.GetType().GetMethods().FirstOrDefault(m => m.Name == parts[1] && m.GetParameters().Length == args.Length);
                    if (method == null || !(allPublic || method.IsDefined(typeof(ScriptableMemberAttribute), true))) throw new HostException("no scriptable method " + target);
                    object result = method.Invoke(obj, method.GetParameters().Select((p, i) => ToType(args[i], p.ParameterType)).ToArray());
                    if (method.ReturnType != typeof(void)) Print(target + " = " + Format(result));
                    return;
                }
                PropertyInfo prop = obj.GetType().GetProperty(parts[1]);
                if (prop == null || !(allPublic || prop.IsDefined(typeof(ScriptableMemberAttribute), true))) throw new HostException("no scriptable property " + target);
                if (verb == "get") Print(target + " = " + Format(prop.GetValue(obj)));
                else prop.SetValue(obj, ToType(rest, prop.PropertyType));
            }
            catch (TargetInvocationException ex)
            {
                // A managed exception in a scriptable member reaches the page's script as an error.
                Print("script error: " + ex.InnerException.Message);
            }
        }

        static object ToType(string value, Type type)
        {
            if (type == typeof(string)) return value;
            if (type.IsEnum) return Enum.Parse(type, value, true);
            if (type == typeof(bool?)) type = typeof(bool);
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        static string Format(object value)
        {
            System.Collections.ICollection collection = value as System.Collections.ICollection;
            return value == null ? "null" : collection != null ? collection.Count.ToString(CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        void OnUiThread(Action action)
        {
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                _dispatcher.BeginInvoke(() =>
                {
                    try { action(); }
                    catch (Exception ex) { OnUnhandledException(ex); }
                    _dispatcher.BeginInvoke(done.Set);
                });
                done.Wait();
            }
        }

        /// <summary>An exception on the UI thread goes to Application.UnhandledException; unhandled there, the plug-in reports it.</summary>
        static void OnUnhandledException(Exception ex)
        {
            if (Application.Current == null || !Application.Current.RaiseUnhandledException(ex))
            {
                Print("unhandled: " + ex.GetType().Name + ": " + ex.Message);
            }
        }

        sealed class HostException : Exception
        {
            public HostException(string message) : base(message) { }
        }
    }
}
