// Stand-in for the Silverlight runtime's bridge to the browser page: each call the page would see is printed.
using System.Collections.Generic;
using System.Linq;
using SilverlightStandIn;

namespace System.Windows.Browser
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ScriptableTypeAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
    public sealed class ScriptableMemberAttribute : Attribute { }

    /// <summary>A page object: a global function of the page, or the window itself.</summary>
    public class ScriptObject
    {
        readonly string _name;
        internal ScriptObject(string name) { _name = name; }

        /// <summary>
        /// Gives a ScriptObject named after the property, not the property's value as in
        /// Silverlight.
        /// </summary>
        public object GetProperty(string name) { return new ScriptObject(name); }

        /// <summary>
        /// Only prints and returns null; Silverlight calls the function and returns its result.
        /// </summary>
        public object Invoke(string name, params object[] args)
        {
            PluginHost.Print("page: " + name + "(" + string.Join(", ", (args ?? new object[0]).Select(Format)) + ")");
            return null;
        }

        public object InvokeSelf(params object[] args) { return Invoke(_name, args); }

        static string Format(object arg)
        {
            return arg is string ? "\"" + arg + "\"" : arg == null ? "null" : Convert.ToString(arg, Globalization.CultureInfo.InvariantCulture);
        }
    }

    public sealed class HtmlWindow : ScriptObject
    {
        internal HtmlWindow() : base("window") { }
        public object Eval(string code) { PluginHost.Print("eval: " + code); return null; }
        public void Alert(string alertText) { PluginHost.Print("alert: " + alertText); }
    }

    public static class HtmlPage
    {
        internal static readonly Dictionary<string, object> Scriptable = new Dictionary<string, object>();
        public static HtmlWindow Window { get; } = new HtmlWindow();
        public static void RegisterScriptableObject(string scriptKey, object instance) { Scriptable[scriptKey] = instance; }
    }
}
