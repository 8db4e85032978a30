/*
 * Runs the page's drawing set-ups through host command strings. SetPageMode picks the job and
 * shape, mouse and dialog commands draw and edit, and each test compares what the page printed or
 * the XML it hands back through WebViewer.XMLData. The helpers build those commands and the
 * expected XML: Clicks turns a list of points into clicks, Printed captures only the lines one
 * action prints, Xml reads the current XML, and Area and Line render the expected slots. In the
 * default cases, page coordinates reach the XML multiplied by 4; a model, mega mode or wide
 * setting changes that scale.
 */
using System;
using System.Linq;
using Xunit;

namespace WebViewer.Tests
{
    /// <summary>
    /// The set-up drawing jobs through MainPage and the host: the page's SetPageMode, mouse commands on
    /// TransformCanvas, the dialogs, and the XML the page reads back. The camera sends no video.
    /// </summary>
    public class DrawingTests
    {
        static Viewer Start(params string[] initParams)
        {
            return new Viewer("").Start(initParams);
        }

        static void Run(Viewer viewer, params string[] commands)
        {
            foreach (string command in commands) viewer.Host.Run(command);
        }

        /// <summary>Clicks each "x,y" of a space-separated list on the drawing surface.</summary>
        static void Clicks(Viewer viewer, string points)
        {
            foreach (string p in points.Split(' ')) Run(viewer, "click TransformCanvas " + p.Replace(',', ' '));
        }

        /// <summary>
        /// Takes the last printed line with the prefix, so an earlier read in the same test is
        /// never mistaken for the current one.
        /// </summary>
        static string Xml(Viewer viewer)
        {
            Run(viewer, "get WebViewer.XMLData");
            return viewer.Page.Lines.Last(l => l.StartsWith("WebViewer.XMLData = ")).Substring("WebViewer.XMLData = ".Length);
        }

        /// <summary>The lines printed by the commands run in action.</summary>
        static string[] Printed(Viewer viewer, Action action)
        {
            // Relies on the page only ever appending lines, so everything past the old count was
            // printed during the action.
            int before = viewer.Page.Lines.Length;
            action();
            return viewer.Page.Lines.Skip(before).ToArray();
        }

        static int Shapes(Viewer viewer)
        {
            // The shape count is read as the number of children on TransformCanvas.
            return int.Parse(viewer.Show("TransformCanvas", "Children"));
        }

        /// <summary>
        /// Builds one expected AreaObject slot. PointCount is half the number of values given, and
        /// there are always four Point elements, with those past the count marked Valid 0 at 0, 0.
        /// "40 40 440 40" gives two valid points and two empty ones. An empty string splits into
        /// one empty item, so 1 / 2 = 0 points and all four are invalid.
        /// </summary>
        static string Area(int n, int type, string flags, string points)
        {
            string[] xy = points.Split(' ');
            return $"<AreaObject{n}><Type>{type}</Type><PointCount>{xy.Length / 2}</PointCount>{flags}"
                + string.Concat(Enumerable.Range(0, 4).Select(j => $"<Point{j}><Valid>{(j < xy.Length / 2 ? 1 : 0)}</Valid><PosX>{(j < xy.Length / 2 ? xy[2 * j] : "0")}</PosX><PosY>{(j < xy.Length / 2 ? xy[2 * j + 1] : "0")}</PosY></Point{j}>"))
                + $"</AreaObject{n}>";
        }

        /// <summary>
        /// A virtual line is an area of type 1 with no event flags, followed by its two direction
        /// flags.
        /// </summary>
        static string Line(int n, int right, int left, string points)
        {
            return Area(n, 1, NoFlags + $"<LineRight>{right}</LineRight><LineLeft>{left}</LineLeft>", points);
        }

        const string NoFlags = "<AreaEnter>0</AreaEnter><AreaExit>0</AreaExit><AreaAppear>0</AreaAppear><AreaDisappear>0</AreaDisappear>";
        /// <summary>
        /// The unused second slot expected after a single drawn area.
        /// </summary>
        static readonly string Empty = Area(1, 0, NoFlags, "");

        [Fact]
        public void MotionAreas_DragsBecomeSetCGIMDAreaXml()
        {
            using Viewer viewer = Start();
            Run(viewer, "call WebViewer.SetPageMode IVandMDRule Rect - - 4");
            // Each drag is stored as a two-point rectangle. With the factor 4, (10,20)–(110,70)
            // becomes 40,80 and 440,280.
            viewer.Drag(10, 20, 110, 70);
            // This box starts above y 8 and reaches the right edge. The expected XML has y 3
            // raised to 32 (8 × 4) and x 320 × 4 = 1280 capped at 1279.
            viewer.Drag(220, 3, 320, 53);
            Run(viewer, "call WebViewer.SetCGIMDArea");
            // Line breaks are removed so the slots compare as one string; the third slot is
            // expected to be empty.
            string xml = Xml(viewer).Replace("\r", "").Replace("\n", "");
            Assert.StartsWith("<ObjectArea0><NumPoint>2</NumPoint><MDPoint0><PosX>40</PosX><PosY>80</PosY></MDPoint0><MDPoint1><PosX>440</PosX><PosY>280</PosY></MDPoint1></ObjectArea0>"
                + "<ObjectArea1><NumPoint>2</NumPoint><MDPoint0><PosX>880</PosX><PosY>32</PosY></MDPoint0><MDPoint1><PosX>1279</PosX><PosY>212</PosY></MDPoint1></ObjectArea1>"
                + "<ObjectArea2><NumPoint>0</NumPoint>", xml);
        }

        [Fact]
        public void DetectionArea_DialogFlagsAreKept_ChangedAndDeleted()
        {
            using Viewer viewer = Start();
            Run(viewer, "call WebViewer.SetPageMode IVRule Polygon - - 4");
            // Four clicks on a 100×50 rectangle close the polygon before the detection dialog
            // opens. The selector lock can be printed more than once, hence Distinct.
            string[] drawn = Printed(viewer, () => Clicks(viewer, "10,10 110,10 110,60 10,60"));
            Assert.Equal(new[] { "page: DisableIVSelect(\"1\")", "window: Detection area" }, drawn.Distinct());
            Run(viewer, "check Chkbox_entering true", "click OKButton", "call WebViewer.SetCGIDefinedArea false false");
            Assert.StartsWith(Area(0, 2, NoFlags.Replace("<AreaEnter>0", "<AreaEnter>1"), "40 40 440 40 440 240 40 240") + Empty, Xml(viewer));
            // With both arguments true, the first point comes back as 1240, 984, which is 1280 −
            // 40 and 1024 − 40. The flags stay as they were set.
            Run(viewer, "call WebViewer.SetCGIDefinedArea true true");
            Assert.StartsWith("<AreaObject0><Type>2</Type><PointCount>4</PointCount><AreaEnter>1</AreaEnter><AreaExit>0</AreaExit><AreaAppear>0</AreaAppear><AreaDisappear>0</AreaDisappear><Point0><Valid>1</Valid><PosX>1240</PosX><PosY>984</PosY>", Xml(viewer));

            // A right-click release inside the area reopens its dialog with the stored flag still
            // checked.
            Run(viewer, "rup TransformCanvas 50 30");
            Assert.Equal("True", viewer.Show("Chkbox_entering", "IsChecked"));
            Run(viewer, "check Chkbox_entering false", "check Chkbox_exiting true", "click OKButton", "call WebViewer.SetCGIDefinedArea false false");
            Assert.Contains("<AreaEnter>0</AreaEnter><AreaExit>1</AreaExit>", Xml(viewer));

            // Delete leaves the slot as type 0 with no points.
            Run(viewer, "rup TransformCanvas 50 30", "click DelButton", "call WebViewer.SetCGIDefinedArea false false");
            Assert.StartsWith(Area(0, 0, NoFlags, ""), Xml(viewer));
        }

        [Fact]
        public void CameraAreas_CompactXmlIsDrawnBack_AndReadingAgainCountsThemOnce()
        {
            using Viewer viewer = Start();
            // The camera's compact form gives each point as X and Y. Reading it twice must still
            // yield a single area, as the Set confirms. The area is drawn back at page
            // (10,10)–(110,60), which is where the right-click at (100,50) lands.
            Run(viewer, "call WebViewer.SetPageMode IVRule Polygon - - 4",
                "set WebViewer.XMLData <IVAreaObject count=\"1\"><LineObject index=\"0\"><PointCount>4</PointCount><AreaEnter>0</AreaEnter><AreaExit>0</AreaExit><AreaAppear>1</AreaAppear><AreaDisappear>0</AreaDisappear>"
                + "<Point index=\"0\"><X>40</X><Y>40</Y></Point><Point index=\"1\"><X>440</X><Y>40</Y></Point><Point index=\"2\"><X>440</X><Y>240</Y></Point><Point index=\"3\"><X>40</X><Y>240</Y></Point></LineObject></IVAreaObject>",
                "call WebViewer.GetCGIDefinedArea", "call WebViewer.GetCGIDefinedArea", "call WebViewer.SetCGIDefinedArea false false");
            Assert.StartsWith(Area(0, 2, NoFlags.Replace("<AreaAppear>0", "<AreaAppear>1"), "40 40 440 40 440 240 40 240") + Empty, Xml(viewer));

            Run(viewer, "rup TransformCanvas 100 50");
            Assert.Equal("True", viewer.Show("Chkbox_appearing", "IsChecked"));
        }

        [Theory]
        [InlineData("10,10 110,10 110,40 10,40", true)]    // 100 x 30 = 3000
        [InlineData("10,10 60,10 60,50 10,50", false)]     // 50 x 40 = 2000, the limit
        [InlineData("10,10 110,60 110,10 10,60", false)]   // the fourth edge crosses the first
        [InlineData("10,10 110,10 10,60 110,60", false)]   // the closing edge crosses the second
        [InlineData("10,10 110,60 110,10 10,60 60,10", true)] // the crossing fourth click is refused, the next closes it
        [InlineData("10,5 10,10 110,10 110,60 10,60", true)]  // a click above y 8 is ignored
        public void DetectionArea_SmallOrCrossingPolygonsAreRefused(string clicks, bool opens)
        {
            using Viewer viewer = Start();
            Run(viewer, "call WebViewer.SetPageMode IVRule Polygon - - 4");
            string[] printed = Printed(viewer, () => Clicks(viewer, clicks));
            // An area of exactly 2000 is refused, so a polygon must enclose more than that to open
            // the dialog.
            Assert.Equal(opens, printed.Contains("window: Detection area"));
        }

        [Fact]
        public void VirtualLines_KeptWithTheirDirection_AfterTheAreas_TooShortAndAFourthAreRefused()
        {
            using Viewer viewer = Start();
            string[] choices = { "Radio_rt", "Radio_lt", "Radio_both" };
            // Three lines, each 40 page pixels lower than the last, are drawn with a different
            // direction radio each.
            for (int k = 0; k < 3; k++)
            {
                int y = 10 + 40 * k;
                Run(viewer, "call WebViewer.SetPageMode IVRule Line - - 4");
                // Only the first and last of the four clicks become the line, (10,y) to (43,y),
                // which the factor 4 stores as 40 and 172.
                string[] printed = Printed(viewer, () => Clicks(viewer, $"10,{y} 30,{y + 20} 42,{y} 43,{y}"));
                // each click locks the page's selector, and so does the dialog; the second and third are too close
                Assert.Equal(Enumerable.Repeat("page: DisableIVSelect(\"1\")", 5).Append("window: Virtual line"), printed);
                Run(viewer, "check " + choices[k] + " true", "click OKButton");
            }
            Run(viewer, "call WebViewer.SetPageMode IVRule Line - - 4");
            // With three lines drawn, a fourth prints nothing at all.
            Assert.Empty(Printed(viewer, () => Clicks(viewer, "10,200 100,200")));
            Run(viewer, "call WebViewer.SetCGIDefinedArea false false");
            // Radio_rt gives right 1 left 0, Radio_lt gives 0 1 and Radio_both gives 1 1. The
            // lines at page y 10, 50 and 90 land at 40, 200 and 360.
            Assert.Equal(Line(0, 1, 0, "40 40 172 40") + Line(1, 0, 1, "40 200 172 200") + Line(2, 1, 1, "40 360 172 360"), Xml(viewer));

            // a right-click on a line opens its dialog: a new direction is kept, Delete frees its slot for an area
            Run(viewer, "rup TransformCanvas 30 51");
            Assert.Equal("True", viewer.Show("Radio_lt", "IsChecked"));
            Run(viewer, "check Radio_rt true", "click OKButton", "call WebViewer.SetCGIDefinedArea false false");
            Assert.Contains(Line(1, 1, 0, "40 200 172 200"), Xml(viewer));
            // Deleting the middle line lets a polygon be drawn. The area is written first, in slot
            // 0, and the two remaining lines follow as slots 1 and 2.
            Run(viewer, "rup TransformCanvas 30 51", "click DeleteBtn", "call WebViewer.SetPageMode IVRule Polygon - - 4");
            Clicks(viewer, "60,100 160,100 160,150 60,150");
            Run(viewer, "check Chkbox_exiting true", "click OKButton", "call WebViewer.SetCGIDefinedArea false false");
            Assert.Equal(Area(0, 2, NoFlags.Replace("<AreaExit>0", "<AreaExit>1"), "240 400 640 400 640 600 240 600")
                + Line(1, 1, 0, "40 40 172 40") + Line(2, 1, 1, "40 360 172 360"), Xml(viewer));
        }

        [Fact]
        public void Snv3371_OneAreaOrLineInTotal()
        {
            using Viewer viewer = Start("model=SNV-3371");
            // On this model the XML has three slots and holds one line or area in total, so the
            // polygon below prints nothing while the line exists.
            Run(viewer, "call WebViewer.SetPageMode IVRule Line - - 4");
            Clicks(viewer, "10,10 110,60");
            Run(viewer, "check Radio_rt true", "click OKButton", "call WebViewer.SetCGIDefinedArea false false");
            Assert.Equal(Line(0, 1, 0, "40 40 440 240") + Empty + Area(2, 0, NoFlags, ""), Xml(viewer));
            Run(viewer, "call WebViewer.SetPageMode IVRule Polygon - - 4");
            Assert.Empty(Printed(viewer, () => Clicks(viewer, "60,100 160,100 160,150 60,150")));
            // (60, 35) is the line's midpoint, so this right-click picks the line for deletion.
            // After that, the same polygon opens its dialog.
            Run(viewer, "rup TransformCanvas 60 35", "click DeleteBtn");
            Assert.Contains("window: Detection area", Printed(viewer, () => Clicks(viewer, "60,100 160,100 160,150 60,150")));
        }

        [Theory]
        [InlineData("SNB-5004", "Radio_appearing", "Chkbox_AppearDisappear")]
        [InlineData("SNP-5200", "Chkbox_AppearDisappear", "Radio_appearing")]
        [InlineData("SNV-3371", "Chkbox_AppearDisappear", "Chkbox_scenechange")]
        public void EntireRule_RightClickOpensTheModelsLayout_OkAndDeleteSendTheRule(string model, string shown, string hidden)
        {
            using Viewer viewer = Start("model=" + model);
            Run(viewer, "call WebViewer.SetPageMode IVRule Entire - - 4");
            // In Entire mode a right-click anywhere opens the model's layout. The shown and hidden
            // controls must be Visible and Collapsed respectively for that model.
            Assert.Equal(new[] { "page: DisableIVSelect(\"1\")", "window: Entire area" }, Printed(viewer, () => Run(viewer, "rup TransformCanvas 5 5")));
            Assert.Equal("Visible", viewer.Show(shown, "Visibility"));
            Assert.Equal("Collapsed", viewer.Show(hidden, "Visibility"));
            // OK unlocks the selector and asks the page to send the rule. The XML is the same for
            // all three models, with AreaAppear 1 from the checked control.
            Assert.Equal(new[] { "page: DisableIVSelect(\"0\")", "page: SendXmlToServer(1)" }, Printed(viewer, () => Run(viewer, "check " + shown + " true", "click OKButton")));
            Assert.Equal("<EntireArea><Enable>1</Enable><AreaAppear>1</AreaAppear><AreaDisappear>0</AreaDisappear><SceneChange>0</SceneChange></EntireArea>", Xml(viewer));
            Run(viewer, "rup TransformCanvas 5 5", "click DelButton");
            // After Delete, the rule reads Enable 0.
            Assert.StartsWith("<EntireArea><Enable>0</Enable>", Xml(viewer));
        }

        [Fact]
        public void VAMask_DialogOkSendsTheMessageAndTheAddXml_RemoveByIndex()
        {
            using Viewer viewer = Start("model=SNP-5200");
            Run(viewer, "call WebViewer.SetPageMode VAMaskRect Rect VAMask VA 4");
            viewer.Drag(10, 20, 110, 70);
            Assert.Equal("window: New mask area 0", viewer.Page.Lines.Last());
            // OK on a new VA mask sends a MaskSetup message carrying the name and colour index. It
            // also sends the AddVAArea points, which are the rectangle's four corners scaled by 4.
            string[] sent = Printed(viewer, () => Run(viewer, "text NameTextBox Door", "select ColorCB 2", "click OKButton"));
            Assert.Equal(new[] { "message: MaskSetup 3;Door;2;0",
                "page: ApplyMaskPolygon(\"<AddVAArea><Name>Door</Name><NumPoint>4</NumPoint><Point><X>40</X><Y>80</Y></Point><Point><X>440</X><Y>80</Y></Point><Point><X>440</X><Y>280</Y></Point><Point><X>40</X><Y>280</Y></Point></AddVAArea>\")" }, sent);

            // Until SetCGIApplied is called, a second mask drag prints nothing; after it, the next
            // mask gets index 1.
            Assert.Empty(Printed(viewer, () => viewer.Drag(150, 20, 250, 70)));
            Run(viewer, "call WebViewer.SetCGIApplied");
            viewer.Drag(150, 20, 250, 70);
            Assert.Equal("window: New mask area 1", viewer.Page.Lines.Last());
            // Cancel drops the new mask, and a right-click on the first mask opens it as Mask area
            // 0. With no colour selected this time, the message carries 0.
            Run(viewer, "click CancelButton", "rup TransformCanvas 50 40");
            Assert.Equal("window: Mask area 0", viewer.Page.Lines.Last());
            Assert.Equal(new[] { "message: MaskSetup 3;Door;0;0" }, Printed(viewer, () => Run(viewer, "text NameTextBox Door", "click OKButton")));

            // Removal is requested by index alone.
            Run(viewer, "call WebViewer.SetCGIRemoveVAMask 1");
            Assert.Equal("page: ApplyMaskPolygon(\"<RemoveVAArea><Index>1</Index></RemoveVAArea>\")", viewer.Page.Lines.Last());
        }

        [Theory]
        [InlineData("SNP-3120", "en-US", "wide=0", 0, "<NumPoint>4</NumPoint><Point><X>20</X><Y>40</Y></Point><Point><X>220</X><Y>40</Y></Point><Point><X>220</X><Y>140</Y></Point><Point><X>20</X><Y>140</Y></Point>")]
        [InlineData("SNP-5200", "de-DE", "wide=1", 0, "<NumPoint>4</NumPoint><Point><X>40</X><Y>208.25</Y></Point><Point><X>440</X><Y>208.25</Y></Point><Point><X>440</X><Y>348.875</Y></Point><Point><X>40</X><Y>348.875</Y></Point>")]
        [InlineData("SNB-6004", "de-DE", "wide=0", 2, "<NumPoint>2</NumPoint><Point><X>60</X><Y>84.375</Y></Point><Point><X>660</X><Y>295.3125</Y></Point>")]
        [InlineData("SNB-7004", "en-US", "wide=0", 3, "<NumPoint>2</NumPoint><Point><X>64</X><Y>120</Y></Point><Point><X>704</X><Y>420</Y></Point>")]
        public void MaskScales_PerModelMegaModeAndWide_WrittenInvariant(string model, string culture, string wide, int megaMode, string points)
        {
            using Viewer viewer = Start("model=" + model, "culture=" + culture, wide);
            Run(viewer, "call WebViewer.SetMegaMode " + megaMode, "call WebViewer.SetPageMode VAMaskRect Rect VAMask Privacy 4");
            viewer.Drag(10, 20, 110, 70);
            Run(viewer, "text NameTextBox A", "click OKButton");
            // The expected points give each case's scale. The first case doubles; the second, with
            // wide=1, keeps x × 4 and maps y as y × 2.8125 + 152. The third, mega mode 2, sends
            // two points with x × 6 and y × 4.21875, and the fourth, mega mode 3, uses x × 6.4 and
            // y × 6. The de-DE cases still write a decimal point, so the numbers are formatted
            // culture-invariant.
            Assert.Equal("page: ApplyMaskPolygon(\"<AddPrivacyArea><Name>A</Name>" + points + "</AddPrivacyArea>\")", viewer.Page.Lines.Last());
        }

        [Theory]
        [InlineData(20, 20, false)]   // area 400 < 500
        [InlineData(6, 100, false)]   // side 6 < 7
        [InlineData(25, 20, true)]    // area 500, sides 25 and 20
        public void MaskRectangles_BelowTheMinimumSizeAreRefused(int width, int height, bool opens)
        {
            using Viewer viewer = Start();
            Run(viewer, "call WebViewer.SetPageMode VAMaskRect Rect - VA 4");
            // Whether the new-mask dialog opens shows whether the rectangle was accepted.
            Assert.Equal(opens, Printed(viewer, () => viewer.Drag(10, 20, 10 + width, 20 + height)).Contains("window: New mask area 0"));
        }

        [Fact]
        public void MaskPolygon_OkKeepsIt_RightClickAndCancelRemoveIt_CloseVerticesAreRefused()
        {
            using Viewer viewer = Start();
            Run(viewer, "call WebViewer.SetPageMode MaskPolygon MaskPolygon - Privacy 8");
            // A five-vertex polygon opens one dialog after its final click. OK keeps it, and a
            // right-click inside reopens it as Mask area 0.
            Assert.Equal(new[] { "window: New mask area 0" }, Printed(viewer, () => Clicks(viewer, "10,10 110,10 120,30 110,60 10,70")));
            Run(viewer, "click OKButton", "rup TransformCanvas 50 30");
            Assert.Equal("window: Mask area 0", viewer.Page.Lines.Last());
            // Cancel on an existing mask removes it, so the next right-click there prints nothing.
            Run(viewer, "click CancelButton");
            Assert.Empty(Printed(viewer, () => Run(viewer, "rup TransformCanvas 50 30")));

            Run(viewer, "call WebViewer.SetPageMode MaskPolygon MaskPolygon - Privacy 8");
            // Index 0 is free again, so the next polygon opens as New mask area 0.
            Assert.Equal(new[] { "window: New mask area 0" }, Printed(viewer, () => Clicks(viewer, "10,10 110,10 110,60 10,60")));
        }

        [Fact]
        public void Privacy7000Polygon_IsSentByCgiWithItsCameraIndex()
        {
            using Viewer viewer = Start();
            Run(viewer, "call WebViewer.SetPageMode Privacy7000 MaskPolygon - Privacy 8");
            string[] printed = Printed(viewer, () => Clicks(viewer, "10,10 20,10 20,20 10,20"));
            // In this mode the new polygon opens as index 16, and its OK sends a SetPrivacyPolygon
            // with that index and the corners scaled by 4.
            Assert.Equal(new[] { "page: DisableShapeSelect(\"1\")", "window: New mask area 16" }, printed.Distinct());
            Run(viewer, "click OKButton");
            Assert.Equal("page: ApplyMaskPolygon(\"<SetPrivacyPolygon><Index>16</Index><Enable>1</Enable><NumPoint>4</NumPoint><Point><X>40</X><Y>40</Y></Point><Point><X>80</X><Y>40</Y></Point><Point><X>80</X><Y>80</Y></Point><Point><X>40</X><Y>80</Y></Point></SetPrivacyPolygon>\")", viewer.Page.Lines.Last());
            // Cancel on an applied polygon sends it again with Enable 0.
            Run(viewer, "call WebViewer.SetCGIApplied", "rup TransformCanvas 15 15", "click CancelButton");
            Assert.StartsWith("page: ApplyMaskPolygon(\"<SetPrivacyPolygon><Index>16</Index><Enable>0</Enable>", viewer.Page.Lines.Last());
        }

        [Theory]
        [InlineData(50, 30, 150, 80, false)]    // its top-left corner lies in the mask
        [InlineData(40, 5, 80, 100, false)]     // a cross: edges cross, no corner inside
        [InlineData(0, 0, 200, 100, false)]     // the mask lies inside it
        [InlineData(150, 100, 250, 150, true)]
        public void RoiRectangles_OverlappingAMaskAreRefused(int x1, int y1, int x2, int y2, bool kept)
        {
            using Viewer viewer = Start();
            Run(viewer, "call WebViewer.SetPageMode PrivacyZone Rect - Privacy 8");
            // The privacy mask covers page (10,20)–(110,70). Each ROI rectangle counts as kept
            // only if the canvas gains a child.
            viewer.Drag(10, 20, 110, 70);
            Run(viewer, "call WebViewer.SetPageMode ROIArea Rect - - 8");
            int before = Shapes(viewer);
            viewer.Drag(x1, y1, x2, y2);
            Assert.Equal(before + (kept ? 1 : 0), Shapes(viewer));
        }

        [Fact]
        public void ImageArea_OneRectangleThatARedrawReplaces()
        {
            using Viewer viewer = Start();
            Run(viewer, "call WebViewer.SetPageMode ImageArea Rect - - 4");
            int before = Shapes(viewer);
            viewer.Drag(10, 20, 110, 70);
            Assert.Equal(before + 1, Shapes(viewer));
            // The second rectangle replaces the first, so the child count stays one above the
            // start.
            viewer.Drag(30, 40, 130, 90);
            Assert.Equal(before + 1, Shapes(viewer));
        }

        [Theory]
        [InlineData("wide=0", 2, "<PosX>60</PosX><PosY>84</PosY></MDPoint0><MDPoint1><PosX>660</PosX><PosY>295</PosY>")]
        [InlineData("wide=0", 3, "<PosX>64</PosX><PosY>120</PosY></MDPoint0><MDPoint1><PosX>704</PosX><PosY>420</PosY>")]
        [InlineData("wide=1", 0, "<PosX>40</PosX><PosY>208</PosY></MDPoint0><MDPoint1><PosX>440</PosX><PosY>348</PosY>")]
        public void MotionAreaScales_NormalMegaModesAndWide(string wide, int megaMode, string points)
        {
            using Viewer viewer = Start(wide);
            Run(viewer, "call WebViewer.SetMegaMode " + megaMode, "call WebViewer.SetPageMode IVandMDRule Rect - - 4");
            viewer.Drag(10, 20, 110, 70);
            Run(viewer, "call WebViewer.SetCGIMDArea");
            // Motion areas use the same scales as the masks but write whole numbers cut toward
            // zero: 84.375 becomes 84, 295.3125 becomes 295, and 348.875 becomes 348 rather than
            // 349.
            Assert.StartsWith("<ObjectArea0><NumPoint>2</NumPoint><MDPoint0>" + points + "</MDPoint1>", Xml(viewer).Replace("\r", "").Replace("\n", ""));
        }

        [Theory]
        [InlineData("wide=0", 2, "60 42.1875 660 42.1875")]
        [InlineData("wide=0", 3, "64 60 704 60")]
        [InlineData("wide=1", 0, "40 180.125 440 180.125")]
        public void DetectionAreaScales_MegaModesAndWide(string wide, int megaMode, string points)
        {
            using Viewer viewer = Start("culture=de-DE", wide);
            // Under de-DE the points still use a decimal point. The top edge, y 10, gives 42.1875
            // in mega mode 2 (× 4.21875), 60 in mode 3 (× 6) and 180.125 with wide=1 (10 × 2.8125
            // + 152).
            Run(viewer, "call WebViewer.SetMegaMode " + megaMode, "call WebViewer.SetPageMode IVRule Polygon - - 4");
            Clicks(viewer, "10,10 110,10 110,60 10,60");
            Run(viewer, "check Chkbox_exiting true", "click OKButton", "call WebViewer.SetCGIDefinedArea false false");
            string[] xy = points.Split(' ');
            Assert.Contains($"<Point0><Valid>1</Valid><PosX>{xy[0]}</PosX><PosY>{xy[1]}</PosY></Point0><Point1><Valid>1</Valid><PosX>{xy[2]}</PosX><PosY>{xy[3]}</PosY></Point1>", Xml(viewer));
        }
    }
}
