// Stand-in for the Silverlight runtime's XAML parser: builds the tree of stand-in elements from an embedded .xaml.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows
{
    sealed class XamlLoader
    {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] DefaultNamespaces = { "System.Windows.Controls", "System.Windows.Shapes", "System.Windows.Controls.Primitives", "System.Windows", "System.Windows.Media" };

        readonly object _component;
        readonly Dictionary<string, object> _names = new Dictionary<string, object>();
        readonly List<Action> _events = new List<Action>();

        XamlLoader(object component) { _component = component; }

        internal static void Load(object component, Uri resourceLocator)
        {
            string path = resourceLocator.OriginalString;
            path = path.Substring(path.IndexOf(";component/", StringComparison.Ordinal) + ";component/".Length);
            XElement root;
            using (Stream stream = component.GetType().Assembly.GetManifestResourceStream(path))
            {
                if (stream == null) throw new IOException("XAML resource not found: " + resourceLocator);
                root = XDocument.Load(stream).Root;
            }
            XamlLoader loader = new XamlLoader(component);
            loader.Fill(component, root);
            FrameworkElement element = component as FrameworkElement;
            if (element != null) element.NameScope = loader._names;
            // Handlers are attached once the tree is complete, so no handler runs while the XAML loads.
            foreach (Action attach in loader._events) attach();
        }

        void Fill(object target, XElement el)
        {
            Type type = target.GetType();
            // content first, so that e.g. SelectedIndex="1" finds the items it selects
            foreach (XNode node in el.Nodes())
            {
                XText text = node as XText;
                if (text != null)
                {
                    if (text.Value.Trim().Length > 0) AddContent(target, text.Value.Trim());
                    continue;
                }
                XElement child = node as XElement;
                if (child == null) continue;
                if (child.Name.LocalName.Contains('.'))
                {
                    // property element, e.g. Grid.RowDefinitions; an empty one for a property the stand-in lacks is skipped
                    PropertyInfo prop = type.GetProperty(child.Name.LocalName.Split('.')[1]);
                    if (prop == null && !child.HasElements) continue;
                    if (prop == null) throw new MissingMemberException(type.Name, child.Name.LocalName);
                    IList list = prop.GetValue(target) as IList;
                    foreach (XElement item in child.Elements())
                    {
                        if (list != null) list.Add(Create(item));
                        else prop.SetValue(target, Create(item));
                    }
                    continue;
                }
                AddContent(target, Create(child));
            }
            foreach (XAttribute attr in el.Attributes())
            {
                if (attr.IsNamespaceDeclaration) continue;
                string name = attr.Name.LocalName;
                if (attr.Name.Namespace == X)
                {
                    if (name == "Name") SetName(target, attr.Value);
                    continue;
                }
                if (name.Contains('.'))
                {
                    // attached property, e.g. Grid.Row or Canvas.Left
                    string[] parts = name.Split('.');
                    DependencyProperty dp = (DependencyProperty)ResolveType(el.GetDefaultNamespace(), parts[0]).GetField(parts[1] + "Property").GetValue(null);
                    ((DependencyObject)target).SetValue(dp, Convert(attr.Value, dp.PropertyType));
                    continue;
                }
                EventInfo ev = type.GetEvent(name);
                if (ev != null)
                {
                    MethodInfo method = _component.GetType().GetMethod(attr.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (method == null) throw new MissingMethodException(_component.GetType().Name, attr.Value);
                    _events.Add(() => ev.AddEventHandler(target, Delegate.CreateDelegate(ev.EventHandlerType, _component, method)));
                    continue;
                }
                if (name == "Name") { SetName(target, attr.Value); continue; }
                PropertyInfo prop = type.GetProperty(name);
                // An unknown attribute throws MissingMemberException here; Silverlight's parser
                // reports it as a XamlParseException.
                if (prop == null) throw new MissingMemberException(type.Name, name);
                prop.SetValue(target, Convert(attr.Value, prop.PropertyType));
            }
        }

        object Create(XElement el)
        {
            object obj = Activator.CreateInstance(ResolveType(el.Name.Namespace, el.Name.LocalName));
            Fill(obj, el);
            return obj;
        }

        void SetName(object target, string name)
        {
            FrameworkElement element = target as FrameworkElement;
            if (element != null) element.Name = name;
            _names[name] = target;
        }

        static void AddContent(object target, object content)
        {
            Panel panel = target as Panel;
            if (panel != null) { panel.Children.Add((UIElement)content); return; }
            PropertyInfo prop = new[] { "Items", "Content", "Child", "Text" }.Select(n => target.GetType().GetProperty(n)).FirstOrDefault(p => p != null);
            if (prop == null) throw new NotSupportedException(target.GetType().Name + " takes no content");
            IList list = prop.GetValue(target) as IList;
            if (list != null && prop.Name == "Items") list.Add(content);
            else prop.SetValue(target, content);
        }

        Type ResolveType(XNamespace ns, string name)
        {
            string uri = ns.NamespaceName;
            IEnumerable<string> candidates = DefaultNamespaces.Select(n => n + "." + name);
            if (uri.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                // Only the namespace part is used. The ;assembly= part is dropped and only the
                // component's assembly and this one are searched, while Silverlight loads the
                // named assembly.
                candidates = new[] { uri.Substring("clr-namespace:".Length).Split(';')[0] + "." + name };
            }
            foreach (string fullName in candidates)
            {
                Type type = _component.GetType().Assembly.GetType(fullName) ?? typeof(XamlLoader).Assembly.GetType(fullName);
                if (type != null) return type;
            }
            throw new TypeLoadException("XAML element not known: " + name);
        }

        /// <summary>
        /// Braced markup extensions such as {Binding} or {StaticResource} get no special handling
        /// and go through the same conversions as plain text, while Silverlight resolves them.
        /// </summary>
        static object Convert(string value, Type type)
        {
            if (type == typeof(string) || type == typeof(object)) return value;
            if (type == typeof(double)) return value == "Auto" ? double.NaN : double.Parse(value, CultureInfo.InvariantCulture);
            if (type.IsEnum) return Enum.Parse(type, value, true);
            if (type == typeof(Thickness))
            {
                double[] v = value.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                return v.Length == 1 ? new Thickness(v[0], v[0], v[0], v[0]) : v.Length == 2 ? new Thickness(v[0], v[1], v[0], v[1]) : new Thickness(v[0], v[1], v[2], v[3]);
            }
            if (type == typeof(Brush)) return new SolidColorBrush(ParseColor(value));
            if (type == typeof(Color)) return ParseColor(value);
            if (type == typeof(ImageSource)) return new BitmapImage(new Uri(value, UriKind.RelativeOrAbsolute));
            if (type == typeof(GridLength)) return new GridLength(value);
            return System.Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
        }

        static Color ParseColor(string value)
        {
            if (value.StartsWith("#", StringComparison.Ordinal))
            {
                uint argb = uint.Parse(value.Substring(1), NumberStyles.HexNumber);
                if (value.Length == 7) argb |= 0xFF000000;
                return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            }
            // An unknown name gives an all-zero color from System.Drawing here, while Silverlight
            // fails to parse it.
            Drawing.Color named = Drawing.Color.FromName(value);
            return Color.FromArgb(named.A, named.R, named.G, named.B);
        }
    }
}
