using System.Globalization;
using System.Threading;
using System.Windows;
using DirectOSDPanel.Resources;

namespace DirectOSDPanel
{
    public partial class App : Application
    {
        public App()
        {
            this.Startup += this.Application_Startup;

            InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            CultureInfo culture;

            // The "culture" init parameter picks the captions' culture; a missing or unknown name
            // falls back to en-US here (MainPage itself still reads the parameter).
            try
            {
                culture = new CultureInfo(e.InitParams["culture"]);
            }
            catch
            {
                culture = new CultureInfo("en-US");
            }

            // Strings.Culture must be set before MainPage is built, because its constructor reads
            // the captions once.
            Strings.Culture = culture;
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            this.RootVisual = new MainPage();
        }
    }
}
