/*
 * Drives the viewer end to end against a local camera server, through the `Viewer` harness. Each
 * test starts the App with init parameters. It then acts through host commands, direct calls or
 * camera events, and polls until a condition holds. The conditions are checked through `Show`
 * property values, the camera's printed lines and the page's lines. A few tests check the G.711
 * A-law and G.726 codecs directly with fixed inputs and outputs.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using SELRELIA.DRAMEREL.VNPMedia;
using SELRELIA.DRAMEREL.VNPStreamer;
using Xunit;

namespace WebViewer.Tests
{
    public class LiveViewTests
    {
        [Fact]
        public void LiveH264WithAudio_FramesReachTheViewerAndAudioTheSound()
        {
            using Viewer viewer = new Viewer("H264").Start("videocodec=H264", "audiocodec=G726");
            // Both the video viewer and the sound element must each report more than five drawn
            // samples before the deadline.
            Viewer.Until(() => int.Parse(viewer.Show("VNPViewer", "SamplesDrawn")) > 5 && int.Parse(viewer.Show("VNPSound", "SamplesDrawn")) > 5);
            // With an audio codec the camera is expected to see a mode 3 request, where the
            // video-only tests here expect mode 1.
            Assert.Contains("camera: media request mode 3 pair 100 profile 1", viewer.CameraLines);
        }

        [Fact]
        public void LiveMjpeg_FramesAreDecodedIntoTheJpegViewer_SetReduceJPEGFrameThinsThem()
        {
            using Viewer viewer = new Viewer("MJPEG").Start("videocodec=MJPEG");
            Viewer.Until(() => int.Parse(viewer.Show("VNPJpgViewer", "FramesShown")) > 5);
            Assert.Equal("Visible", viewer.Show("VNPJpgViewer", "Visibility"));
            Assert.Equal("Collapsed", viewer.Show("VNPViewer", "Visibility"));
            // Counts the frames shown in one second before thinning, so the second count can be
            // compared against it.
            int all = ShownIn(viewer, 1000);
            viewer.Host.Run("call WebViewer.SetReduceJPEGFrame");
            // Gives the reduce call time to take effect before the second one-second count starts.
            Thread.Sleep(300);
            // the camera sends 25 a second: all of them, then one in four
            Assert.InRange(ShownIn(viewer, 1000), 1, all / 2);
        }

        /// <summary>
        /// Samples `FramesShown` before and after sleeping `ms`, so the result is the number of
        /// frames shown during that window.
        /// </summary>
        static int ShownIn(Viewer viewer, int ms)
        {
            int before = int.Parse(viewer.Show("VNPJpgViewer", "FramesShown"));
            Thread.Sleep(ms);
            return int.Parse(viewer.Show("VNPJpgViewer", "FramesShown")) - before;
        }

        [Fact]
        public void Quit_RaisesExitAndStopsPlay()
        {
            using Viewer viewer = new Viewer("H264").Start("videocodec=H264");
            Viewer.Until(() => viewer.CameraLines.Contains("camera: media request mode 1 pair 100 profile 1"));
            viewer.Host.Exit();
            // Cleared so that `Dispose` does not call `Exit` on a host that has already exited.
            viewer.Host = null;
            // The camera must print a closed line for a session within three seconds of the exit.
            Viewer.Until(() => viewer.CameraLines.Any(l => l.StartsWith("camera: session") && l.EndsWith("closed")), 3000);
        }

        [Fact]
        public void CameraGoingAway_ShowsNoNetwork_ThenReconnects()
        {
            using Viewer viewer = new Viewer("H264").Start("videocodec=H264");
            Viewer.Until(() => int.Parse(viewer.Show("VNPViewer", "SamplesDrawn")) > 0);
            viewer.Camera.Stop();
            Viewer.Until(() => viewer.Show("StatusBlock", "Text") == "No network connection.");
            Assert.Equal("Visible", viewer.Show("OPMain", "Visibility"));

            // Recreated on the same port with the same credentials and files, but with its own
            // line queue, because `CameraLines` is only fed by the first server.
            Camera.CameraServer back = new Camera.CameraServer { Port = viewer.Camera.Port, User = "admin", Password = "4321", VideoFiles = viewer.Camera.VideoFiles };
            System.Collections.Concurrent.ConcurrentQueue<string> lines = new System.Collections.Concurrent.ConcurrentQueue<string>();
            back.Printed += lines.Enqueue;
            back.Start();
            try
            {
                Viewer.Until(() => lines.Contains("camera: media request mode 1 pair 100 profile 1"), 15000);
            }
            finally
            {
                // Stopped in `finally` so the port is freed even when the reconnect wait times
                // out; `Dispose` then stops the first, already stopped server.
                back.Stop();
            }
        }

        [Fact]
        public void CommandFailures_AlertThePage_AndOtherFailuresRefreshIt()
        {
            // With `MaxUsers` at 1, a second client takes the only slot before the viewer starts,
            // so the viewer's login is refused as full.
            using (Viewer full = new Viewer("H264", c => c.MaxUsers = 1))
            {
                VNPClient other = new VNPClient();
                other.Start(1, "127.0.0.1", full.Camera.Port, 1, "admin", "4321");
                Viewer.Until(() => full.CameraLines.Contains("camera: login admin: ok"));
                full.Start("videocodec=H264");
                Viewer.Until(() => full.Page.Lines.Contains("alert: The maximum number of users is connected."));
                other.Stop();
            }
            // A wrong password fails differently: the page gets a "Failed." alert and a Refresh
            // call.
            using (Viewer refused = new Viewer("H264").Start("videocodec=H264", "password=wrong"))
            {
                Viewer.Until(() => refused.Page.Lines.Contains("page: Refresh()"));
                Assert.Contains("alert: Failed.", refused.Page.Lines);
            }
        }

        [Fact]
        public void LowTemperature_ShowsIt_StopsAtZero_AndStartsAgainTenSecondsLater()
        {
            using Viewer viewer = new Viewer("H264", c => c.Temperature = 0).Start("videocodec=H264");
            Viewer.Until(() => viewer.Show("StatusBlock", "Text") == "The camera is warming up.");
            Assert.Equal("0°C", viewer.Show("TemperatureDisplay", "Text"));
            // When the warming message appears there is exactly one login; the second one must
            // follow within 14 seconds.
            Assert.Single(viewer.CameraLines, l => l.StartsWith("camera: login"));
            Viewer.Until(() => viewer.CameraLines.Count(l => l.StartsWith("camera: login")) == 2, 14000);
        }

        [Fact]
        public void LowTemperatureAboveZero_IsShown_AndTheNextTryTenSecondsLaterEndsTheRefusedSession()
        {
            using Viewer viewer = new Viewer("H264", c => c.Temperature = 5).Start("videocodec=H264");
            Viewer.Until(() => viewer.Show("TemperatureDisplay", "Text") == "5°C");
            Viewer.Until(() => viewer.CameraLines.Count(l => l.StartsWith("camera: login")) == 2, 14000);
            // After the retry, the first, refused session must be closed within three seconds.
            Viewer.Until(() => viewer.CameraLines.Contains("camera: session 1 closed"), 3000);
        }

        [Fact]
        public void WarmWhenAskedWhyRefused_ProfileNotAvailableIsShownOnTheUIThread()
        {
            using Viewer viewer = new Viewer("H264", c =>
            {
                c.Temperature = 5;
                // the heater has done its work by the time the viewer asks for the temperature
                c.Printed += l => { if (l.StartsWith("camera: media request refused")) c.Temperature = 25; };
            }).Start("videocodec=H264");
            // The camera raises the temperature to 25 as soon as it refuses the media request, so
            // the viewer's later temperature query finds it warm.
            Viewer.Until(() => viewer.Page.Lines.Contains("messagebox: This profile is not available."), 12000);
            // `OffUIThread` holds only lines written where `Dispatcher.CheckAccess` was false, so
            // this proves the message box ran on the UI thread.
            Assert.DoesNotContain("messagebox: This profile is not available.", viewer.Page.OffUIThread);
            Viewer.Until(() => viewer.CameraLines.Contains("camera: session 1 closed"), 3000);
        }

        [Fact]
        public void DeviceEvents_DrawTheBorder_AndAlarmsSwitchRelayOrAuxByPort()
        {
            using Viewer viewer = new Viewer("H264").Start("videocodec=H264", "relaycount=2");
            Viewer.Until(() => viewer.CameraLines.Contains("camera: media request mode 1 pair 100 profile 1"));
            // Snapshot of the child count, so the new border shows up as a change and the final
            // count can be checked as exactly one more.
            string children = viewer.Show("LayoutRoot", "Children");
            viewer.Camera.SendEvent(EventType.MOTION_DETECTION, 0);
            Viewer.Until(() => viewer.Show("LayoutRoot", "Children") != children);
            viewer.Camera.SendEvent(EventType.MOTION_DETECTION, 0);
            // a disconnect event switches no relay
            viewer.Camera.SendEvent(EventType.DISCONNECT, 1);
            viewer.Camera.SendEvent(EventType.ALARM_IN1, 2);
            viewer.Camera.SendEvent(EventType.ALARM_IN1, 1);
            viewer.Camera.SendEvent(EventType.CLEAR, 1);
            // Waits for the last expected page call, so the whole sequence can be compared at
            // once.
            Viewer.Until(() => viewer.Page.Lines.Contains("page: RelayOnOff(\"Off\", 1)"));
            // By this expectation, an alarm on port 2 switches aux 0 on, an alarm on port 1
            // switches relay 1 on, and a clear on port 1 switches relay 1 off.
            Assert.Equal(new[] { "page: AuxOnOff(\"On\", 0)", "page: RelayOnOff(\"On\", 1)", "page: RelayOnOff(\"Off\", 1)" }, viewer.Page.Lines.Where(l => l.StartsWith("page:")));
            // one border at a time, however many events came
            Assert.Equal(int.Parse(children) + 1, int.Parse(viewer.Show("LayoutRoot", "Children")));
        }

        [Fact]
        public void PresetList_FromTheCamera_GoesToThePage()
        {
            using Viewer viewer = new Viewer("H264").Start("videocodec=H264");
            Viewer.Until(() => viewer.CameraLines.Contains("camera: media request mode 1 pair 100 profile 1"));
            viewer.Host.Run("call WebViewer.GetPresetList");
            // Builds "1:,2:,…,20:,": twenty preset numbers, each with an empty name.
            string list = string.Concat(Enumerable.Range(1, 20).Select(i => i + ":,"));
            Viewer.Until(() => viewer.Page.Lines.Contains("page: SetPresetList(\"" + list + "\")"));
        }

        [Fact]
        public void Talk_EachPressSendsTheMicrophoneALawEncodedToTheCamera()
        {
            // A ramp of 640 samples from -32000 rising by 101 each, up to 32539. That is four 20
            // ms chunks of 160 samples.
            short[] samples = Enumerable.Range(0, 640).Select(i => (short)(i * 101 - 32000)).ToArray();
            string pcm = System.IO.Path.GetTempFileName(), talk = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllBytes(pcm, samples.SelectMany(BitConverter.GetBytes).ToArray());
            // Set before the viewer starts; the sample file's path is passed through this
            // variable.
            Environment.SetEnvironmentVariable("MICROPHONE_PCM", pcm);
            using Viewer viewer = new Viewer("H264", c => c.TalkFile = talk).Start("videocodec=H264");
            Viewer.Until(() => viewer.CameraLines.Contains("camera: media request mode 1 pair 100 profile 1"));
            viewer.Host.Run("call WebViewer.SetTalkButtonVisible 1");
            for (int press = 1; press <= 2; press++)
            {
                // The talk file's length and the count of talk lines are taken before each press,
                // so only this press's bytes and session are checked.
                int before = System.IO.File.ReadAllBytes(talk).Length, lines = viewer.CameraLines.Count(l => l.StartsWith("camera: talk:"));
                viewer.Host.Run("click TalkBtn");
                Viewer.Until(() => viewer.CameraLines.Count(l => l.StartsWith("camera: talk:")) > lines);
                Thread.Sleep(300);
                viewer.Host.Run("click TalkBtn");
                // Each release must close the talk pair 200 once, so after press n there are
                // exactly n close lines.
                Viewer.Until(() => viewer.CameraLines.Count(l => l == "camera: pair 200 closed") == press);
                // audio captured before the camera named the talk session is not sent: each press sends the
                // microphone from one of its 20 ms chunks to the end
                byte[] alaw = System.IO.File.ReadAllBytes(talk).Skip(before).ToArray();
                // The bytes sent cover the tail of the sample file, so `start` is the number of
                // samples skipped. For example, 480 bytes give a start of 160, which means one
                // chunk was dropped.
                int start = samples.Length - alaw.Length;
                Assert.Equal(0, start % 160);
                // A-law keeps 4 bits below the leading one: within 1/32 of the sample, or 8 near zero
                for (int i = 0; i < alaw.Length; i++)
                    Assert.InRange(ALawDecode(alaw[i]) - samples[start + i], -Math.Max(8, Math.Abs(samples[start + i] / 32)), Math.Max(8, Math.Abs(samples[start + i] / 32)));
            }
        }

        /// <summary>
        /// Decodes one A-law byte for the tolerance check. It undoes the 0x55 toggle, rebuilds the
        /// mantissa with its half-step offset, shifts it by the segment and applies the sign bit.
        /// For example, 0xFA becomes 0xAF, which is segment 2. That gives (15&lt;&lt;4)+0x108 =
        /// 504, shifted once to 1008, and positive, against the 1000 it encoded.
        /// </summary>
        static int ALawDecode(byte code)
        {
            code ^= 0x55;
            int segment = (code & 0x70) >> 4;
            int value = ((code & 0x0F) << 4) + (segment == 0 ? 8 : 0x108);
            if (segment > 1) value <<= segment - 1;
            return (code & 0x80) != 0 ? value : -value;
        }

        [Fact]
        public void ALaw_EncodesKnownSamples_AndOnlyTheLow16Bits()
        {
            Assert.Equal(new byte[] { 0xD5, 0xFA, 0x7A, 0xAA, 0x2A },
                new short[] { 0, 1000, -1000, 32767, -32768 }.Select(s => G711aEncoder.ALawEncode(s)));
            // As a 16-bit value, 40000 reads as -25536, so the encoder must give that sample's
            // code.
            Assert.Equal(0x2D, G711aEncoder.ALawEncode(40000));
            // The byte overload reads little-endian 16-bit samples: E8 03 is 1000, and 1000
            // encodes to 0xFA.
            Assert.Equal(new byte[] { 0xFA }, G711aEncoder.ALawEncode(new byte[] { 0xE8, 0x03 }));
        }

        [Fact]
        public void StartUp_SetsTheCulture_AndReportsUnhandledErrorsToThePage()
        {
            using Viewer viewer = new Viewer("H264").Start("culture=fr-FR", "videocodec=H264");
            string culture = null;
            // Both lambdas are queued to the UI dispatcher: the first reads the UI culture set at
            // start-up, and the second throws there unhandled.
            Deployment.Current.Dispatcher.BeginInvoke(() => culture = Thread.CurrentThread.CurrentUICulture.Name);
            Deployment.Current.Dispatcher.BeginInvoke(() => { throw new InvalidOperationException("Bad \"x\"\r\nnext"); });
            Viewer.Until(() => viewer.Page.Lines.Any(l => l.StartsWith("eval: ")));
            Assert.Equal("fr-FR", culture);
            // In the page's eval, the exception's double quotes appear as single quotes and its CR
            // LF appears as an escaped \n.
            Assert.StartsWith("eval: throw new Error(\"Unhandled Error in Silverlight 2 Application Bad 'x'\\nnext", viewer.Page.Lines.Single(l => l.StartsWith("eval: ")));
        }

        [Fact]
        public void JpegThinning_DropsTheFramesOfTheRateTable()
        {
            // Each row holds the jpegfps init value, whether reduce is called (1) or not, and how
            // many of 30 fed frames must be shown.
            int[][] table = { new[] { 29, 0, 25 }, new[] { 30, 0, 22 }, new[] { 26, 0, 28 }, new[] { 30, 1, 15 } };
            foreach (int[] row in table)
            {
                using Viewer viewer = new Viewer("").Start("videocodec=MJPEG", "jpegfps=" + row[0]);
                if (row[1] == 1) viewer.Host.Run("call WebViewer.SetReduceJPEGFrame");
                MainPage page = (MainPage)Application.Current.RootVisual;
                for (int i = 0; i < 30; i++)
                {
                    // Calls the page's frame handler directly, bypassing the network, so the count
                    // depends only on the thinning rule.
                    page.OnFrameTimeDisplayed(new FrameInfo { AVMediaType = MediaType.MEDIA_VIDEO, Frame = Viewer.Jpeg() });
                }
                Assert.Equal(row[2].ToString(), viewer.Show("VNPJpgViewer", "FramesShown"));
            }
        }

        [Fact]
        public void G726_DecodesCodesFromTheInitialState()
        {
            // Each output is a little-endian 16-bit sample, so `Take(2)` is the first sample: 88
            // for code 7 and -88 for code 8.
            Assert.Equal(new byte[] { 88, 0 }, new G726Decoder().Decode(new byte[] { 0x07 }, 0, 1).Take(2));
            Assert.Equal(BitConverter.GetBytes((short)-88), new G726Decoder().Decode(new byte[] { 0x08 }, 0, 1).Take(2));
            // From the initial state, code 0 decodes to silence. One input byte yields four output
            // bytes, which is two samples.
            Assert.Equal(new byte[4], new G726Decoder().Decode(new byte[] { 0x00 }, 0, 1));
        }
    }
}
