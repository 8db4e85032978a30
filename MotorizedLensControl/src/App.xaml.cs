/*
 * Sets up the application. At startup it picks a culture from the "culture" init parameter,
 * falling back to en-US when the parameter is absent or is not a valid culture name. It applies
 * that culture to the resource strings and to the UI thread, and then shows MainPage. When no
 * debugger is attached, unhandled exceptions are marked handled and rethrown as a JavaScript error
 * in the hosting page.
 */
using System;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Threading;
using System.Globalization;
using MotorizedLensControl.Resources;
namespace MotorizedLensControl
{
    public partial class App : Application
    {

        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;

            InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            CultureInfo culture;

            if (Application.Current.Host.InitParams.ContainsKey("culture"))
            {
                try
                {
                    // A name that the CultureInfo constructor rejects falls back to en-US instead
                    // of stopping startup.
                    culture = new CultureInfo(e.InitParams["culture"]);
                }
                catch
                {
                    culture = new CultureInfo("en-US");
                }
            }
            else
            {
                culture = new CultureInfo("en-US");
            }

            // The culture is applied before MainPage is built, because its constructor reads the
            // localized labels.
            Strings.Culture = culture;
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            this.RootVisual = new MainPage();
        }

        private void Application_Exit(object sender, EventArgs e)
        {

        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // If the app is running outside of the debugger then report the exception using
            // the browser's exception mechanism. On IE this will display it a yellow alert 
            // icon in the status bar and Firefox will display a script error.
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                e.Handled = true;
                Deployment.Current.Dispatcher.BeginInvoke(delegate { ReportErrorToDOM(e); });
            }
        }
        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            try
            {
                string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                // Backslashes are doubled first, so the \n sequences added afterwards stay single
                // escapes. CRLF is replaced before a lone LF or CR, so one line break becomes one
                // \n. Double quotes become single quotes so they cannot end the script string
                // literal.
                errorMsg = errorMsg.Replace("\\", "\\\\").Replace('"', '\'').Replace("\r\n", @"\n").Replace("\n", @"\n").Replace("\r", @"\n");

                System.Windows.Browser.HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight Application " + errorMsg + "\");");
            }
            catch (Exception)
            {
            }
        }
    }
}
