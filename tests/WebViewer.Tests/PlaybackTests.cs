/*
 * Drives recorded playback over the same camera server and harness as the live tests. The first
 * test runs one playback to its end and goes back to live. A second playback is left early, and
 * live must keep running with a steady clock after that playback's end time. The theory checks,
 * per model and date index, the search range the viewer asks for and the count it logs.
 */
using System.Linq;
using System.Threading;
using Xunit;

namespace WebViewer.Tests
{
    public class PlaybackTests
    {
        [Fact]
        public void Playback_ShowsFramesAndClock_StopsAtTheEnd_ThenStopinPlaybackGoesLive()
        {
            using Viewer viewer = new Viewer("MJPEG").Start("videocodec=MJPEG");
            Viewer.Until(() => viewer.CameraLines.Contains("camera: media request mode 1 pair 100 profile 1"));
            viewer.Host.Run("call WebViewer.StartPlayback 0 2 2 2024-05-06 2024-05-06T00:00:02");
            // The search must start at midnight of the start date even though the range is passed
            // with an explicit end time.
            Viewer.Until(() => viewer.CameraLines.Any(l => l.StartsWith("camera: search PLAY media session") && l.EndsWith("from 2024-05-06T00:00:00")));
            int shown = int.Parse(viewer.Show("VNPJpgViewer", "FramesShown"));

            Viewer.Until(() => viewer.Show("TimeDisplay", "Text") == "2024/05/06 00:00:01");
            Assert.StartsWith("2024-05-06 00:00:0", viewer.Show("TextFrame", "Text"));
            Assert.True(int.Parse(viewer.Show("VNPJpgViewer", "FramesShown")) > shown);
            // Playback ends on its own when the camera closes session 1 at the end of the range,
            // and the time display is then emptied.
            Viewer.Until(() => viewer.CameraLines.Contains("camera: session 1 closed"));
            Assert.Equal("", viewer.Show("TimeDisplay", "Text"));

            viewer.Host.Run("call WebViewer.StopinPLAYBACK");
            // Leaving playback must issue a second live mode 1 request, and the playback panel
            // must be collapsed.
            Viewer.Until(() => viewer.CameraLines.Count(l => l == "camera: media request mode 1 pair 100 profile 1") == 2);
            Assert.Equal("Collapsed", viewer.Show("PlayBackPanel", "Visibility"));

            // Left before its END, the playback session closes and live outlasts that END time.
            viewer.Host.Run("call WebViewer.StartPlayback 0 2 2 2024-05-06 2024-05-06T00:00:03");
            Viewer.Until(() => viewer.Show("TimeDisplay", "Text") == "2024/05/06 00:00:01");
            viewer.Host.Run("call WebViewer.StopinPLAYBACK");
            Viewer.Until(() => viewer.CameraLines.Count(l => l == "camera: media request mode 1 pair 100 profile 1") == 3);
            // Waits past the second playback's end time, so a playback clock still running would
            // have changed the display by now.
            Thread.Sleep(3000);
            string clock = viewer.Show("TimeDisplay", "Text");
            shown = int.Parse(viewer.Show("VNPJpgViewer", "FramesShown"));
            Thread.Sleep(500);
            Assert.True(int.Parse(viewer.Show("VNPJpgViewer", "FramesShown")) > shown);
            // Frames keep arriving while the time display stays the same, so the clock is no
            // longer driven by playback.
            Assert.Equal(clock, viewer.Show("TimeDisplay", "Text"));
            // Takes what follows the 30-character prefix "camera: pair 100 with session ", which
            // is the session id that live is using now.
            string live = viewer.CameraLines.Last(l => l.StartsWith("camera: pair 100 with session ")).Substring(30);
            Assert.Contains("camera: session 4 closed", viewer.CameraLines);
            // The test expects session 4 to be closed while the latest live session stays open.
            Assert.DoesNotContain("camera: session " + live + " closed", viewer.CameraLines);
        }

        [Theory]
        [InlineData("SBB-5010", 2, 300, "2024-05-06T08:00:00")]
        [InlineData("SNB-5004", 1, 100, "2024-05-06T20:00:00")]
        [InlineData("SNB-5004", 9, 500, "2024-05-07T00:00:00")]
        public void PlaybackList_CountPerModelAndDateIndex_RangeFromTheStartDay(string model, int dateIndex, int count, string to)
        {
            using Viewer viewer = new Viewer("").Start("videocodec=MJPEG", "model=" + model);
            Viewer.Until(() => viewer.CameraLines.Contains("camera: media request mode 1 pair 100 profile 1"));
            viewer.Host.Run("call WebViewer.StartPlayback 0 2 " + dateIndex + " 2024-05-06 2024-05-06T00:00:02");
            // The expected request ends at `to`, which depends on the model and date index, and it
            // starts at midnight of the start date.
            Viewer.Until(() => viewer.CameraLines.Contains("camera: media request mode 48 pair 100 profile 1 event 2 from 2024-05-06T00:00:00 to " + to));
            // The count read for the range is checked in the viewer's `Debug.WriteLine` output.
            Assert.Contains("SSS3Value : " + count, viewer.Debug.Lines);
        }
    }
}
