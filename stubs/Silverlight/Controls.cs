// Stand-in for the Silverlight runtime: panels and controls (no layout or drawing).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }

    /// <summary>Children of a panel; adding sets the parent.</summary>
    public class UIElementCollection : Collection<UIElement>
    {
        readonly FrameworkElement _owner;
        internal UIElementCollection(FrameworkElement owner) { _owner = owner; }

        /// <summary>
        /// An element that already has a parent is simply moved here; Silverlight throws when it is
        /// still the child of another element.
        /// </summary>
        protected override void InsertItem(int index, UIElement item)
        {
            ((FrameworkElement)item).ParentElement = _owner;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            ((FrameworkElement)this[index]).ParentElement = null;
            base.RemoveItem(index);
        }
    }

    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; private set; }
        public Brush Background { get; set; }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { foreach (UIElement child in Children) yield return (FrameworkElement)child; }
        }
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public struct GridLength
    {
        internal GridLength(string text) : this() { Text = text; }
        internal string Text { get; private set; }
    }

    public class RowDefinition
    {
        public GridLength Height { get; set; }
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = new DependencyProperty(typeof(int), 0);
        public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
    }

    public class Control : FrameworkElement
    {
        bool _isEnabled = true;

        public event DependencyPropertyChangedEventHandler IsEnabledChanged;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            // Only this control's flag changes; in Silverlight a disabled parent also makes the
            // controls inside it disabled.
            set
            {
                if (_isEnabled == value) return;
                _isEnabled = value;
                if (IsEnabledChanged != null) IsEnabledChanged(this, new DependencyPropertyChangedEventArgs(!value, value));
            }
        }
    }

    public class ContentControl : Control
    {
        object _content;
        public object Content
        {
            get { return _content; }
            set
            {
                _content = value;
                FrameworkElement element = value as FrameworkElement;
                if (element != null) element.ParentElement = this;
            }
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { if (_content is FrameworkElement) yield return (FrameworkElement)_content; }
        }
    }

    public class UserControl : Control
    {
        object _content;
        public UIElement Content
        {
            get { return (UIElement)_content; }
            set { _content = value; ((FrameworkElement)value).ParentElement = this; }
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { if (_content != null) yield return (FrameworkElement)_content; }
        }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
        public Brush Foreground { get; set; } = new SolidColorBrush(Colors.Black);
    }

    public class Image : FrameworkElement
    {
        ImageSource _source;
        int _framesShown;

        public ImageSource Source
        {
            get { return _source; }
            set { _source = value; if (value != null) _framesShown++; }
        }

        /// <summary>Pictures shown so far (printed by the host's show).</summary>
        internal int FramesShown { get { return _framesShown; } }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        internal virtual void OnClick()
        {
            if (Click != null) Click(this, new RoutedEventArgs { OriginalSource = this });
        }
    }
}

namespace System.Windows.Controls
{
    public class Button : Primitives.ButtonBase { }
}

namespace System.Windows.Media
{
    public class Brush : DependencyObject { }
    public class ImageSource : DependencyObject { }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }
        public static bool operator ==(Color c1, Color c2) { return c1.Equals(c2); }
        public static bool operator !=(Color c1, Color c2) { return !c1.Equals(c2); }
        public override bool Equals(object o) { return o is Color && ((Color)o).A == A && ((Color)o).R == R && ((Color)o).G == G && ((Color)o).B == B; }
        public override int GetHashCode() { return (A << 24) | (R << 16) | (G << 8) | B; }
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }
}
