// Stand-in for the Silverlight SDK's ChildWindow and the plug-in's message box: the host prints what the user would see.
using SilverlightStandIn;

namespace System.Windows.Controls
{
    public class ChildWindow : ContentControl
    {
        bool? _dialogResult;

        public event EventHandler Closed;

        public object Title { get; set; }

        /// <summary>Setting a result closes the window, as in Silverlight.</summary>
        public bool? DialogResult
        {
            get { return _dialogResult; }
            set
            {
                _dialogResult = value;
                if (PluginHost.OpenWindows.Remove(this) && Closed != null) Closed(this, EventArgs.Empty);
            }
        }

        public void Show()
        {
            PluginHost.OpenWindows.Add(this);
            PluginHost.Print("window: " + Title);
            RaiseLoaded();
        }
    }
}

namespace System.Windows
{
    public enum MessageBoxResult { None, OK }

    public static class MessageBox
    {
        /// <summary>
        /// Prints instead of showing a modal box and returns OK at once; Silverlight waits for the
        /// user to close it.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText)
        {
            PluginHost.Print("messagebox: " + messageBoxText);
            return MessageBoxResult.OK;
        }
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height) : this()
        {
            X = x; Y = y; Width = width; Height = height;
        }
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Width { get; private set; }
        public double Height { get; private set; }

        public bool Contains(Point point)
        {
            return point.X >= X && point.X <= X + Width && point.Y >= Y && point.Y <= Y + Height;
        }
    }
}
