/*
 * Drives the lens-control app through a plugin host that writes everything it shows or calls to a
 * string writer, and each test asserts on those recorded lines. A test calls Start with a culture
 * parameter, then sends text commands such as click, show, call, wait and get. XmlAfter pairs a
 * command with a read of the XMLData property, and Dispose exits the host. Parallel runs are
 * switched off for the whole assembly because the tests reach the dispatcher through the static
 * Deployment.Current.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using MotorizedLensControl;
using SilverlightStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MotorizedLensControl.Tests
{
    public class MainPageTests : IDisposable
    {
        /// <summary>
        /// Receives every line the host writes, such as captions, page calls and property values,
        /// in order.
        /// </summary>
        readonly StringWriter _output = new StringWriter();
        PluginHost _host;

        /// <summary>
        /// Keeps the host in _host so XmlAfter and Dispose can use it; the culture reaches the app
        /// as the startup parameter "culture=...".
        /// </summary>
        PluginHost Start(string culture = "en-US")
        {
            _host = PluginHost.Start(() => new App(), _output, "culture=" + culture);
            return _host;
        }

        /// <summary>
        /// Splits the whole buffer again on each read and drops empty entries, so the last element
        /// is always the newest line.
        /// </summary>
        string[] Lines { get { return _output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries); } }

        /// <summary>
        /// Needs Start first; the get writes "MotorizedLensControl.XMLData = &lt;xml&gt;" as its
        /// last line, and cutting off that prefix leaves the XML the page would receive.
        /// </summary>
        string XmlAfter(string command)
        {
            _host.Run(command);
            _host.Run("get MotorizedLensControl.XMLData");
            return Lines.Last().Substring("MotorizedLensControl.XMLData = ".Length);
        }

        /// <summary>
        /// Exits only when a test actually started a host.
        /// </summary>
        public void Dispose() { if (_host != null) _host.Exit(); }

        [Theory]
        [InlineData("fr-FR", "fr-FR")]
        [InlineData("not a culture", "en-US")]
        [InlineData("zz-ZZ", "en-US")]
        public void StartUp_SetsTheCultureAndShowsTheCaptions(string culture, string expected)
        {
            Start(culture);
            string seen = null;
            // The callback reads both cultures on the dispatcher thread; the test relies on the
            // show commands after it letting the callback run before the assert.
            Deployment.Current.Dispatcher.BeginInvoke(() => seen = Thread.CurrentThread.CurrentCulture.Name + "/" + Thread.CurrentThread.CurrentUICulture.Name);
            _host.Run("show motoPTZtxt_zoom");
            _host.Run("show motoPTZtxt_focus");
            _host.Run("show motoPTZtxt_af");
            Assert.Equal(expected + "/" + expected, seen);
            // The captions stay English even under fr-FR, and Lines holds only these three, so
            // startup itself writes nothing.
            Assert.Equal(new[] { "motoPTZtxt_zoom: Text=Zoom; Visibility=Visible", "motoPTZtxt_focus: Text=Focus; Visibility=Visible", "motoPTZtxt_af: Text=Auto focus; Visibility=Visible" }, Lines);
        }

        [Fact]
        public void EachLensButton_SendsItsStepToThePage()
        {
            Start();
            // Each row gives the button, the expected Mode (0 for zoom, 1 for focus) and the PTZ
            // element; zoom steps are 1, 5 and 20 while focus steps are 1, 10 and 100.
            string[][] buttons =
            {
                new[] { "BtnZoom_100", "0", "<ZoomReal>-20</ZoomReal>" }, new[] { "BtnZoom_10", "0", "<ZoomReal>-5</ZoomReal>" },
                new[] { "BtnZoom_1", "0", "<ZoomReal>-1</ZoomReal>" }, new[] { "BtnZoom1", "0", "<ZoomReal>1</ZoomReal>" },
                new[] { "BtnZoom10", "0", "<ZoomReal>5</ZoomReal>" }, new[] { "BtnZoom100", "0", "<ZoomReal>20</ZoomReal>" },
                new[] { "BtnFocus_100", "1", "<FocusReal>-100</FocusReal>" }, new[] { "BtnFocus_10", "1", "<FocusReal>-10</FocusReal>" },
                new[] { "BtnFocus_1", "1", "<FocusReal>-1</FocusReal>" }, new[] { "BtnFocus1", "1", "<FocusReal>1</FocusReal>" },
                new[] { "BtnFocus10", "1", "<FocusReal>10</FocusReal>" }, new[] { "BtnFocus100", "1", "<FocusReal>100</FocusReal>" },
            };
            foreach (string[] b in buttons)
            {
                Assert.Equal("<StartMotorizedLensSetup><Mode>" + b[1] + "</Mode><PTZ>" + b[2] + "</PTZ><AF>0</AF></StartMotorizedLensSetup>", XmlAfter("click " + b[0]));
                // The page call is written just before the get result, so it is second to last.
                Assert.Equal("page: DoMotoPTZ()", Lines[Lines.Length - 2]);
                // Acknowledging clears the pending command; without it the next click would be
                // dropped.
                _host.Run("call MotorizedLensControl.SetTrueMotoPTZ");
            }
        }

        [Fact]
        public void AutoFocus_SendsMode2WithAf()
        {
            Start();
            // Auto focus sends no PTZ element, only Mode 2 with AF set to 1.
            Assert.Equal("<StartMotorizedLensSetup><Mode>2</Mode><AF>1</AF></StartMotorizedLensSetup>", XmlAfter("click motoPTZ_af"));
        }

        [Fact]
        public void PressWhileACommandIsPending_IsIgnoredUntilThePageAcknowledges()
        {
            Start();
            _host.Run("click BtnZoom1");
            // The focus click is ignored while the zoom awaits acknowledgement, so the XML still
            // holds the zoom step.
            Assert.Contains("<ZoomReal>1</ZoomReal>", XmlAfter("click BtnFocus10"));
            Assert.Single(Lines, "page: DoMotoPTZ()");
            _host.Run("call MotorizedLensControl.SetTrueMotoPTZ");
            Assert.Contains("<FocusReal>10</FocusReal>", XmlAfter("click BtnFocus10"));
        }

        [Fact]
        public void UnhandledException_IsReportedToThePageEscaped()
        {
            Start();
            // The message holds a backslash, double quotes, a CRLF and a lone CR to exercise each
            // escape.
            Deployment.Current.Dispatcher.BeginInvoke(() => { throw new InvalidOperationException("C:\\dir \"quoted\"\r\nnext\rline"); });
            // Gives the dispatcher time to run the throwing callback and the unhandled-exception
            // handler.
            _host.Run("wait 100");
            _host.Run("show motoPTZtxt_af");
            string report = Lines.Single(l => l.StartsWith("eval: "));
            // Backslashes are doubled, double quotes become single quotes, and both CRLF and CR
            // become \n, so "C:\dir" arrives as "C:\\dir".
            Assert.StartsWith("eval: throw new Error(\"Unhandled Error in Silverlight Application C:\\\\dir 'quoted'\\nnext\\nline", report);
            Assert.EndsWith("\");", report);
            // No raw double quote may remain between the opening quote and the closing "); or the
            // evaluated script would break.
            Assert.DoesNotContain("\"", report.Substring("eval: throw new Error(\"".Length, report.Length - "eval: throw new Error(\"\");".Length));
        }
    }
}
