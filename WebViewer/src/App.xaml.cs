/*
 * Sets up the application. At startup it picks a culture from the culture init parameter, applies
 * it to the string resources and the UI thread, and shows MainPage as the root visual. On exit it
 * asks that page to close. When no debugger is attached, it marks unhandled exceptions as handled
 * and rethrows them as a JavaScript error in the hosting page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Interop;
using System.Windows.Browser;
using System.Threading;
using WebViewer.Resources;
using System.Globalization;

namespace WebViewer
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
            if (App.Current.Host.InitParams.ContainsKey("culture"))
            {
                // Any exception from the CultureInfo constructor, such as an unknown culture name,
                // falls back to en-US.
                try
                {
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

            // The culture is set before MainPage is created, so text read from Strings after this
            // point uses it.
            Strings.Culture = culture;
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            if (Application.Current.Host.Settings.EnableGPUAcceleration)
                Debug.WriteLine("This Client supports GPU acceleration");
            else
                Debug.WriteLine("This client doesn't support GPU acceleration");


            this.RootVisual = new MainPage();
        }

        private void Application_Exit(object sender, EventArgs e)
        {
            ((MainPage)this.RootVisual).Close();
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (!Debugger.IsAttached)
            {
                // Marking the exception handled keeps the plug-in running, and the report is
                // queued on the dispatcher instead of being made inside the handler.
                e.Handled = true;
                Deployment.Current.Dispatcher.BeginInvoke(delegate { ReportErrorToDOM(e); });
            }
        }

        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            try
            {
                string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                // Double quotes become single quotes and CRLF becomes a literal backslash-n, so
                // the text fits inside the double-quoted JavaScript string passed to Eval. Any
                // failure of the whole report is ignored.
                errorMsg = errorMsg.Replace('"', '\'').Replace("\r\n", "\\n");

                HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight 2 Application " + errorMsg + "\");");
            }
            catch (Exception)
            {
            }
        }
    }
}
