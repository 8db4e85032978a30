// Stand-in for the Silverlight runtime: item, range, text and toggle controls. Setting SelectedIndex, Value,
// Text or IsChecked raises the control's change events when the value changes, as Silverlight does.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace System.Windows
{
    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        internal RoutedPropertyChangedEventArgs(T oldValue, T newValue) { OldValue = oldValue; NewValue = newValue; }
        public T OldValue { get; private set; }
        public T NewValue { get; private set; }
    }

    public delegate void DependencyPropertyChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e);

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        internal DependencyPropertyChangedEventArgs(object oldValue, object newValue) { OldValue = oldValue; NewValue = newValue; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }
}

namespace System.Windows.Controls
{
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    /// <summary>
    /// Carries nothing, whereas Silverlight's SelectionChangedEventArgs gives AddedItems and
    /// RemovedItems.
    /// </summary>
    public class SelectionChangedEventArgs : RoutedEventArgs { }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextChangedEventArgs : RoutedEventArgs { }

    public class ItemCollection : Collection<object>
    {
        readonly FrameworkElement _owner;
        internal ItemCollection(FrameworkElement owner) { _owner = owner; }

        protected override void InsertItem(int index, object item)
        {
            FrameworkElement element = item as FrameworkElement;
            if (element != null) element.ParentElement = _owner;
            base.InsertItem(index, item);
        }
    }

    public class ItemsControl : Control
    {
        public ItemsControl() { Items = new ItemCollection(this); }
        public ItemCollection Items { get; private set; }

        internal override IEnumerable<FrameworkElement> LogicalChildren { get { return Items.OfType<FrameworkElement>(); } }
    }

    public class ComboBox : Selector { }

    public class ComboBoxItem : ContentControl { }

    public class TabControl : Selector { }

    public class TabItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class Slider : RangeBase
    {
        public Slider() { Maximum = 10; }
    }

    public class TextBox : Control
    {
        string _text = "";

        public event TextChangedEventHandler TextChanged;

        public string Text
        {
            get { return _text; }
            set
            {
                if (_text == value) return;
                _text = value;
                if (TextChanged != null) TextChanged(this, new TextChangedEventArgs { OriginalSource = this });
            }
        }
    }

    public class CheckBox : ToggleButton { }

    public class RadioButton : ToggleButton
    {
        public string GroupName { get; set; }

        internal override void Toggle() { IsChecked = true; }

        internal override void OnChecked()
        {
            // The other radio buttons of the group (same GroupName, or same parent without one) are cleared.
            Panel parent = Parent as Panel;
            IEnumerable<UIElement> scope = GroupName == null ? (parent == null ? new UIElement[0] : parent.Children) : Root().Descendants();
            foreach (RadioButton other in scope.OfType<RadioButton>().Where(r => r != this && r.GroupName == GroupName).ToList())
            {
                other.IsChecked = false;
            }
            base.OnChecked();
        }
    }

    public class Canvas : Panel
    {
        /// <summary>
        /// Only the property fields are given here, while Silverlight's Canvas also has static
        /// GetLeft/SetLeft and GetTop/SetTop accessors.
        /// </summary>
        public static readonly DependencyProperty LeftProperty = new DependencyProperty(typeof(double), 0.0);
        public static readonly DependencyProperty TopProperty = new DependencyProperty(typeof(double), 0.0);
    }

    public class Border : FrameworkElement
    {
        UIElement _child;
        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }

        public UIElement Child
        {
            get { return _child; }
            // A null Child throws here, because the value is cast and dereferenced, while
            // Silverlight's Border accepts null to remove its child.
            set { _child = value; ((FrameworkElement)value).ParentElement = this; }
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { if (_child != null) yield return (FrameworkElement)_child; }
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class Selector : ItemsControl
    {
        int _selectedIndex = -1;

        public event SelectionChangedEventHandler SelectionChanged;

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (value < -1 || value >= Items.Count) throw new ArgumentOutOfRangeException("value");
                if (_selectedIndex == value) return;
                _selectedIndex = value;
                if (SelectionChanged != null) SelectionChanged(this, new SelectionChangedEventArgs { OriginalSource = this });
            }
        }
    }

    /// <summary>Value is kept within Minimum..Maximum; the value asked for is kept and applied again when the range changes.</summary>
    public class RangeBase : Control
    {
        double _value, _requested, _minimum, _maximum = 1;

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

        public double Minimum
        {
            get { return _minimum; }
            set { _minimum = value; _maximum = Math.Max(_maximum, value); Coerce(); }
        }

        public double Maximum
        {
            get { return _maximum; }
            set { _maximum = Math.Max(value, _minimum); Coerce(); }
        }

        public double Value
        {
            get { return _value; }
            set { _requested = value; Coerce(); }
        }

        void Coerce()
        {
            double old = _value;
            _value = Math.Max(_minimum, Math.Min(_maximum, _requested));
            if (old != _value && ValueChanged != null) ValueChanged(this, new RoutedPropertyChangedEventArgs<double>(old, _value) { OriginalSource = this });
        }
    }

    public class ToggleButton : ButtonBase
    {
        bool? _isChecked = false;

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;

        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked == value) return;
                _isChecked = value;
                // Setting null raises no event here, while Silverlight's ToggleButton raises
                // Indeterminate.
                if (value == true) OnChecked();
                else if (value == false && Unchecked != null) Unchecked(this, new RoutedEventArgs { OriginalSource = this });
            }
        }

        internal virtual void OnChecked()
        {
            if (Checked != null) Checked(this, new RoutedEventArgs { OriginalSource = this });
        }

        internal virtual void Toggle() { IsChecked = IsChecked != true; }

        internal override void OnClick()
        {
            Toggle();
            base.OnClick();
        }
    }
}
