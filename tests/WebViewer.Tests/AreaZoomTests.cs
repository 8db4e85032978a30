/*
 * Drives the viewer page through its host commands to use area zoom. Each test starts a viewer,
 * waits for the camera's media request and starts area zoom, with mode 0 in the optical tests and
 * 1 in the digital one. It then waits until the start position 0, 0, 32768 has reached both the
 * camera and the page. Drags and clicks on TransformCanvas must then appear as the expected
 * MOVE_POSITION or MOVE_AREA lines in the camera's output. The last test checks DragDropControl on
 * the page's own elements.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Xunit;

namespace WebViewer.Tests
{
    public class AreaZoomTests
    {
        static Viewer Start(int mode, params string[] initParams)
        {
            Viewer viewer = new Viewer("").Start(initParams);
            Viewer.Until(() => viewer.CameraLines.Contains("camera: media request mode 1 pair 100 profile 1"));
            viewer.Host.Run("call WebViewer.StartAreaZoom " + mode);
            PositionTaken(viewer, 0, 0, 32768);
            return viewer;
        }

        /// <summary>The camera reported the position and the page has taken it in, before the mouse is used.</summary>
        static void PositionTaken(Viewer viewer, int x, int y, int zoom)
        {
            Viewer.Until(() => viewer.CameraLines.Contains($"camera: area zoom GET_POSITION: x {x} y {y} zoom {zoom}"));
            // The page logs the position in hexadecimal, so 32768 appears as 8000, 587 as 24B and
            // 34894 as 884E.
            Viewer.Until(() => viewer.Debug.Lines.Contains($"[Areazoom] AZ Pos Received! {x:X}, {y:X}, {zoom:X}, mode=0"));
        }

        [Fact]
        public void Optical_BoxMovesTheCamera_ThenAClickRecentresFromTheReportedPosition()
        {
            using Viewer viewer = Start(0, "videocodec=H264");
            // centre (192,144): pan 5.5, tilt -5 + 2.625, a box a quarter of the view: zoom step 4
            viewer.Drag(152, 112, 232, 176);
            PositionTaken(viewer, 587, 233, 34894);
            // at step 4, 80 pixels right of the centre is 3.4375 degrees more pan
            viewer.Host.Run("click TransformCanvas 240 128");
            // Only pan changes here; tilt 233 and zoom 34894 are kept from the reported position.
            Viewer.Until(() => viewer.CameraLines.Contains("camera: area zoom MOVE_POSITION: x 954 y 233 zoom 34894"));
        }

        [Theory]
        [InlineData(300, 240, 32772)]
        [InlineData(32, 24, 35818)]
        [InlineData(20, 16, 35952)]
        public void Optical_BoxSizeSetsTheZoomStep(int width, int height, int zoom)
        {
            using Viewer viewer = Start(0, "videocodec=H264");
            // Each box is centred on (160, 128), and the expected x 0 y 0 shows that this leaves
            // pan and tilt unchanged. Only the zoom varies: 300×240 gives 32772, 32×24 gives 35818
            // and 20×16 gives 35952.
            viewer.Drag(160 - width / 2, 128 - height / 2, 160 + width / 2, 128 + height / 2);
            Viewer.Until(() => viewer.CameraLines.Contains("camera: area zoom MOVE_POSITION: x 0 y 0 zoom " + zoom));
        }

        [Fact]
        public void Optical_PanWrapsBelowZero_TiltStopsAtMinusFive()
        {
            using Viewer viewer = Start(0, "videocodec=H264");
            // centre (20,16) from pan 0, tilt -5: pan -24.0625 → 335.9375, tilt -23.375 → -5
            viewer.Drag(0, 0, 40, 32);
            Viewer.Until(() => viewer.CameraLines.Contains("camera: area zoom MOVE_POSITION: x 35833 y 0 zoom 35608"));
        }

        [Fact]
        public void Digital_ClickAndBoxAreSentInSourcePixels()
        {
            using Viewer viewer = Start(1, "videocodec=H264", "width=1280", "height=1024");
            // With a 1280×1024 source, each page pixel counts as 4 source pixels here. The click
            // at (102, 83) becomes x 408 y 332, with zoom left at 32768.
            viewer.Host.Run("click TransformCanvas 102 83");
            Viewer.Until(() => viewer.CameraLines.Contains("camera: area zoom MOVE_AREA: x 408 y 332 zoom 32768"));
            // The box (100,80)–(140,110) is centred at (120, 95) and is sent as 480, 380. The
            // camera then reports that position back.
            viewer.Drag(100, 80, 140, 110);
            Viewer.Until(() => viewer.CameraLines.Contains("camera: area zoom MOVE_AREA: x 480 y 380 zoom 800"));
            Viewer.Until(() => viewer.CameraLines.Contains("camera: area zoom GET_POSITION: x 480 y 380 zoom 800"));
        }

        [Fact]
        public void DragDropControl_MovesTheTargetByTheMouse_ClampedToTheParent()
        {
            using Viewer viewer = new Viewer("").Start();
            MainPage page = (MainPage)Application.Current.RootVisual;
            Grid parent = (Grid)page.FindName("LayoutRoot");
            StackPanel target = (StackPanel)page.FindName("PlayBackPanel");
            // The sizes and target are set through the dispatcher because these elements belong to
            // the page's UI thread.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                parent.Width = 640;
                parent.Height = 480;
                target.Width = 100;
                target.Height = 50;
                new DragDropControl().SetTarget(parent, target);
            });
            viewer.Host.Run("down PlayBackPanel 10 10");
            viewer.Host.Run("move PlayBackPanel 700 300");
            // The mouse went down at 10,10 inside the target, and that grip offset is kept. Top is
            // 300 − 10 = 290, while left 700 − 10 = 690 is held to 640 − 100 = 540 so the target
            // stays inside its parent.
            Assert.Equal(new Thickness(540, 290, 0, 0), target.Margin);
            viewer.Host.Run("move PlayBackPanel 50 -20");
            // Left is 50 − 10 = 40, and top −20 − 10 = −30 is clamped to 0.
            Assert.Equal(new Thickness(40, 0, 0, 0), target.Margin);
            viewer.Host.Run("up PlayBackPanel 50 -20");
            viewer.Host.Run("move PlayBackPanel 300 300");
            // Once the button is released, moving the mouse no longer changes the margin.
            Assert.Equal(new Thickness(40, 0, 0, 0), target.Margin);
        }
    }
}
