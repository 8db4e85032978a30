using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using DirectOSDPanel;
using SilverlightStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DirectOSDPanel.Tests
{
    public class MainPageTests : IDisposable
    {
        // Camera replies, one section each, with single spaces between elements (the code's reader needs white space between siblings).
        const string Ssdr = "<ImageSSDR> <Enabled>1</Enabled> <Level>3</Level> <DynamicRange>1</DynamicRange> </ImageSSDR> ";
        const string Wb = "<ImageWhiteBalance> <Mode>1</Mode> <Red>40</Red> <Blue>55</Blue> </ImageWhiteBalance> ";
        const string BlBody = "<Mode>1</Mode> <BLCLevel>2</BLCLevel> <BLCTop>10</BLCTop> <BLCBottom>40</BLCBottom> <BLCLeft>20</BLCLeft> <BLCRight>70</BLCRight> <HLCLevel>1</HLCLevel> <HLCMasktone>0</HLCMasktone> ";
        const string Bl = "<ImageBackLight> " + BlBody + "</ImageBackLight> ";
        /// <summary>
        /// Used with MegaMode=2 and 3, where the backlight section also carries WDRLimit.
        /// </summary>
        const string BlMega = "<ImageBackLight> " + BlBody + "<WDRLimit>1</WDRLimit> </ImageBackLight> ";
        /// <summary>
        /// {0} marks the shutter speed and SpBody's {1} the camera title. Reply and the preset test
        /// fill both through string.Format, so every reply built from these must be formatted
        /// before use, or the braces stay in the text.
        /// </summary>
        const string ExBody = "<Brightness>50</Brightness> <IrisMode>1</IrisMode> <IrisLevel>4</IrisLevel> <ShutterMode>0</ShutterMode> <ShutterSpeed>{0}</ShutterSpeed> <AGCMode>2</AGCMode> <AGCLevel>0</AGCLevel> <SSNRMode>1</SSNRMode> <SSNRLevel>2</SSNRLevel> <SensUpMode>1</SensUpMode> <SensUpCondition>3</SensUpCondition> ";
        const string Exposure = "<ImageExposure> " + ExBody + "</ImageExposure> ";
        /// <summary>
        /// Exposure with a trailing Mode: 1 here (outdoor) and 0 in ExposureIndoor. The
        /// indoor/outdoor test expects Apply to send Mode 0 after indoor is chosen.
        /// </summary>
        const string ExposureOutdoor = "<ImageExposure> " + ExBody + "<Mode>1</Mode> </ImageExposure> ";
        const string ExposureIndoor = "<ImageExposure> " + ExBody + "<Mode>0</Mode> </ImageExposure> ";
        const string SpBody = "<CamTitleMode>1</CamTitleMode> <CamTitle>{1}</CamTitle> <CamTitlePosX>5</CamTitlePosX> <CamTitlePosY>2</CamTitlePosY> <DayNightMode>0</DayNightMode> <DayNightDwellTime>2</DayNightDwellTime> <DayNightDuration>1</DayNightDuration> <SharpnessMode>1</SharpnessMode> <SharpnessLevel>10</SharpnessLevel> <Gamma>3</Gamma> <ColorLevel>50</ColorLevel> ";
        const string Special = "<ImageSpecial> " + SpBody + "</ImageSpecial> ";
        /// <summary>
        /// Adds ZoomMag, DispLang and DIS, the fields that come with SNZ-5200 and inside the preset
        /// reply.
        /// </summary>
        const string SpecialZoom = "<ImageSpecial> " + SpBody + "<ZoomMag>1</ZoomMag> <DispLang>0</DispLang> <DIS>1</DIS> </ImageSpecial> ";
        const string Ir = "<ImageIR> <Mode>2</Mode> <Level>30</Level> </ImageIR> ";
        const string Focus = "<ImageFocus> <Mode>1</Mode> <ZoomTrack>2</ZoomTrack> <ZoomSpeed>1</ZoomSpeed> <DZoom>1</DZoom> <DZoomLimit>3</DZoomLimit> <InitZoomPos>2</InitZoomPos> <ManZoomPos>5</ManZoomPos> <InitLens>1</InitLens> <InitLensDur>3</InitLensDur> </ImageFocus> ";
        const string Osd = "<ImageOSD> <DispDate>1</DispDate> <DateFormat>2</DateFormat> <DatePosX>3</DatePosX> <DatePosY>4</DatePosY> <DispTime>0</DispTime> <TimeFormat>1</TimeFormat> <TimePosX>0</TimePosX> <TimePosY>0</TimePosY> <OSDColor>2</OSDColor> <CamIDMode>1</CamIDMode> <CamIDValue>7</CamIDValue> <PTZPosX>8</PTZPosX> <PTZPosY>9</PTZPosY> </ImageOSD> ";
        /// <summary>
        /// The round-trip test builds its expected command from this same string, so the sections
        /// must appear in the order the control writes them.
        /// </summary>
        const string Plain = Ssdr + Wb + Bl + Exposure + Special;
        /// <summary>
        /// The mega replies stop after the backlight section; the tests append ExposureIndoor or
        /// ExposureOutdoor plus Special to them.
        /// </summary>
        const string Mega = Ssdr + Wb + BlMega;
        /// <summary>
        /// A preset reply for index 3. Position holds real and normalized pulses (pan 12345, tilt
        /// 4500, zoom 1250), and ImageSetting nests the image sections, with SSDR Level 0 where
        /// Ssdr has 3. It holds {0} and {1} too, so it also goes through string.Format.
        /// </summary>
        const string Preset = "<GetPTZPresetAttrResponse> <Index>3</Index> <Position> <PanReal>12345</PanReal> <PanNorm>6172</PanNorm> <TiltReal>4500</TiltReal> <TiltNorm>2250</TiltNorm> <ZoomReal>1250</ZoomReal> <ZoomNorm>1620</ZoomNorm> <FocusReal>100</FocusReal> <FocusNorm>0</FocusNorm> </Position> <ImageSetting> "
            + "<ImageSSDR> <Enabled>1</Enabled> <Level>0</Level> <DynamicRange>1</DynamicRange> </ImageSSDR> " + Wb + Bl + Exposure + SpecialZoom + Focus + Osd + "</ImageSetting> </GetPTZPresetAttrResponse>";

        /// <summary>
        /// Every line the host prints lands here. Lines, XmlAfter and Show all read it, and it
        /// grows for the whole test.
        /// </summary>
        readonly StringWriter _output = new StringWriter();
        PluginHost _host;

        /// <summary>
        /// The culture always goes first, and empty parts are dropped. For example,
        /// Start("model=SNB-5004 ") with the trailing space left by an empty megaMode gives just
        /// culture=en-US and model=SNB-5004.
        /// </summary>
        void Start(string initParams, string culture = "en-US")
        {
            _host = PluginHost.Start(() => new App(), _output, ("culture=" + culture + " " + initParams).Split(' ', StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Empty lines are dropped, so Lines.Last() is the last line actually printed.
        /// </summary>
        string[] Lines { get { return _output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries); } }

        /// <summary>
        /// Trimming allows "a; b". Every ';' starts a new command, so a value given here cannot
        /// contain one, and that is why replies go through Load.
        /// </summary>
        void Run(string commands)
        {
            foreach (string command in commands.Split(';')) _host.Run(command.Trim());
        }

        /// <summary>Gives the control a camera reply (which may hold ';') and calls the page's method for it.</summary>
        void Load(string reply, string method)
        {
            _host.Run("set DirectOSDSetupControl.XMLData " + reply);
            _host.Run("call DirectOSDSetupControl." + method);
        }

        /// <summary>Runs the commands, then returns the command the control holds for the page.</summary>
        string XmlAfter(string commands)
        {
            Run(commands);
            // The output length before the get marks where its answer starts. The answer is
            // multi-line XML, so it is cut from the raw text rather than taken from Lines.
            string all = _output.ToString();
            _host.Run("get DirectOSDSetupControl.XMLData");
            // Example: with 500 characters printed before, the value starts at 500 plus the 32
            // characters of the prefix and runs to the end, less the final line break.
            return _output.ToString().Substring(all.Length + "DirectOSDSetupControl.XMLData = ".Length).TrimEnd('\n', '\r');
        }

        string Show(string name)
        {
            // Each show adds one line in the form "name: Prop=value; ...; Visibility=...", which
            // is what the assertions match against.
            _host.Run("show " + name);
            return Lines.Last();
        }

        static string Reply(string sections, string speed = "4", string title = "CAM")
        {
            // Example: Reply(Plain) puts 4 in ShutterSpeed and CAM in CamTitle, wrapped in
            // GetImageSettingResponse.
            return "<GetImageSettingResponse> " + string.Format(sections, speed, title) + "</GetImageSettingResponse>";
        }

        /// <summary>Sections as the control writes them: one element a line.</summary>
        static string Lined(string sections)
        {
            // Example: "<A> <B>1</B> </A> " becomes <A>, <B>1</B> and </A>, each followed by CR
            // LF. A break goes only where "> <" occurs, so the constants keep exactly one space
            // between tags.
            return sections.Trim().Replace("> <", ">\r\n<") + "\r\n";
        }

        /// <summary>
        /// xUnit makes a new instance for each test and disposes it afterwards, so every test gets
        /// its own host. If Start threw, _host stays null and nothing is exited.
        /// </summary>
        public void Dispose() { if (_host != null) _host.Exit(); }

        [Theory]
        [InlineData("model=SNB-5004", "SPECIAL_TITLEArea OSDCombo_CamTitle_Color")]
        [InlineData("model=SNZ-5200", "tab_Add5190 tab_OSD tab_OSDinChina IRISArea AGCValArea CAMIDIndexArea SpecialCombo_DIS SPECIAL_TITLEArea exposureCombo_AGC_MANUAL OSDCombo_CamTitle_Color")]
        [InlineData("model=SNP-5200 presetIndex=3", "tab_Add5190 tab_PTZCoor IRISArea AGCValArea SpecialCombo_DIS exposureCombo_AGC_MANUAL OSDCombo_CamTitle_Color")]
        [InlineData("model=SNO-5080R", "tab_OSD tab_IRMode SPECIAL_TITLEArea")]
        [InlineData("model=SNB-5004 MegaMode=2", "tab_OSD IndoorArea bl_wdrlevel BLCombo_WDR SPECIAL_TITLEArea")]
        [InlineData("model=SNB-5004 MegaMode=3", "tab_OSD IndoorArea bl_wdrlevel SPECIAL_TITLEArea")]
        public void StartUp_ShowsTheTabsAndRowsOfTheModelClass(string initParams, string visible)
        {
            Start(initParams);
            string[] names = { "tab_Add5190", "tab_OSD", "tab_OSDinChina", "tab_PTZCoor", "tab_IRMode", "IRISArea", "AGCValArea", "IndoorArea", "bl_wdrlevel", "BLCombo_WDR",
                "CAMIDIndexArea", "SpecialCombo_DIS", "SPECIAL_TITLEArea", "exposureCombo_AGC_MANUAL", "OSDCombo_CamTitle_Color" };
            // Show is called for each name in order, so each expected list must name its visible
            // elements in the order of names.
            Assert.Equal(visible.Split(' '), names.Where(n => Show(n).Contains("Visibility=Visible")));
            // Start-up must neither call the page nor let an exception escape.
            Assert.DoesNotContain(Lines, l => l.StartsWith("page: ") || l.StartsWith("unhandled: "));
        }

        [Theory]
        [InlineData("en-US", "SNZ-5200", "tab_wb=White balance|blTbl_BLClevel=BLC level|tab_OSDinChina=Time OSD|OSDtxt_TimePosX=Time position X|exposureTbl_iris=Iris")]
        [InlineData("zh-CN", "SNZ-5200", "tab_wb=White balance|tab_OSDinChina=Time信息|OSDtxt_TimePosX=位置X|DateNotaionYMD=年-月-日|exposureLabel_IrisMan=光圈值")]
        [InlineData("ru-RU", "SNB-7000", "tab_wb=WB|exposureTbl_iris=Lens|exposureCombo_iris_Auto=DC(Auto)")]
        [InlineData("hr-HR", "SNO-5080R", "tab_wb=WB|tab_IRMode=IR Mode")]
        public void StartUp_WritesTheCaptionsOfTheCulture(string culture, string model, string captions)
        {
            Start("model=" + model, culture);
            string seen = null;
            // Runs on the UI thread, where the page's code runs, so seen holds that thread's
            // cultures rather than the test thread's. Both must equal the requested culture.
            Deployment.Current.Dispatcher.BeginInvoke(() => seen = Thread.CurrentThread.CurrentCulture.Name + "/" + Thread.CurrentThread.CurrentUICulture.Name);
            foreach (string[] c in captions.Split('|').Select(c => c.Split('=')))
            {
                // The caption must be the first property shown: Text, Content, or the Header that
                // follows a tab's Content. Regex.Escape keeps characters such as the parentheses
                // in DC(Auto) literal.
                Assert.Matches("^" + c[0] + ": (Text|Content|Content=[^;]*; Header)=" + Regex.Escape(c[1]) + ";", Show(c[0]));
            }
            Assert.Equal(culture + "/" + culture, seen);
        }

        [Theory]
        [InlineData("model=SNB-5004", "unhandled: KeyNotFoundException: The given key 'culture'")]
        [InlineData("culture=en-US", "unhandled: KeyNotFoundException: The given key 'model'")]
        [InlineData("culture=en-US model=SNB-5004 presetIndex=x", "unhandled: FormatException:")]
        public void StartUp_WithoutCultureOrModel_FailsInTheConstructor(string initParams, string failure)
        {
            // Started without the Start helper, so no culture is prepended and a missing key stays
            // missing. presetIndex=x checks that the index must parse as a number.
            _host = PluginHost.Start(() => new App(), _output, initParams.Split(' '));
            _host.Run("call DirectOSDSetupControl.TestApply");
            // Lines[0] is the start-up failure. Lines[1] is the host's answer to the call, showing
            // that no scriptable object was registered.
            Assert.StartsWith(failure, Lines[0]);
            Assert.Equal("error: no scriptable object for DirectOSDSetupControl.TestApply", Lines[1]);
        }

        [Theory]
        [InlineData("model=SNB-5004", Plain, "4", "0")]
        [InlineData("model=SNZ-5200", Ssdr + Wb + Bl + Exposure + SpecialZoom + Focus + Osd, "4", "4")]
        [InlineData("model=SNO-5080R", Plain + Ir, "4", "0")]
        [InlineData("model=SNB-5004 MegaMode=2", Mega + ExposureIndoor + Special, "19", "0")]
        [InlineData("model=SNB-5004 MegaMode=3", Mega + ExposureOutdoor + Special, "25", "0")]
        public void LoadSettings_FillsTheControlsAndSendsThemAsAPreview(string initParams, string sections, string speed, string irisSent)
        {
            Start(initParams);
            Load(Reply(sections, speed), "GetDirectOSDConfiguration");
            // With no real command, XmlAfter just reads back what the load left in XMLData.
            string xml = XmlAfter("");
            Assert.Equal("page: TestDirectOSDCommand()", Lines.Last(l => l.StartsWith("page: ")));
            // Expected: the sections as sent, one element a line, inside SetImageSetting with
            // VideoSourceIndex 0 and TestCmd 1, which marks a preview.
            string expected = "<SetImageSetting>\r\n<VideoSourceIndex>0</VideoSourceIndex>\r\n" + Lined(string.Format(sections, speed, "CAM"))
                + "<TestCmd>1</TestCmd>\r\n</SetImageSetting>";
            // The loaded IrisLevel 4 comes back as 0, except for SNZ-5200, which keeps 4. The
            // control writes "</ImageOSD> " with a space before the break, which Lined cannot
            // produce, so that space is dropped before comparing.
            Assert.Equal(expected.Replace("<IrisLevel>4<", "<IrisLevel>" + irisSent + "<"), xml.Replace("</ImageOSD> \r\n", "</ImageOSD>\r\n"));
            Assert.Contains("page: settimeout()", Lines);
        }

        [Fact]
        public void LoadSettings_WithElementsOutOfOrderOrNotNumbers_BehavesAsTheForwardReaderMakesIt()
        {
            Start("model=SNB-5004");
            // Level "x" is not a number, so the load ends in a script error and no preview goes
            // out.
            Load(Reply(Ssdr.Replace(">3<", ">x<") + Wb), "GetDirectOSDConfiguration");
            Assert.StartsWith("script error: ", Lines.Last());
            Assert.DoesNotContain("page: TestDirectOSDCommand()", Lines);

            // Blue before Red: Red is read, the search for Blue runs to the end and every later section is lost.
            Load(Reply(Ssdr + Wb.Replace("<Red>40</Red> <Blue>55</Blue>", "<Blue>55</Blue> <Red>40</Red>") + Bl), "GetDirectOSDConfiguration");
            string xml = XmlAfter("");
            Assert.Contains("page: TestDirectOSDCommand()", Lines);
            Assert.Contains("<Red>40</Red>\r\n<Blue>0</Blue>", xml);
            // BLCLevel 1 and BLCTop 0, instead of the reply's 2 and 10, show that the backlight
            // section after the misordered one was not read.
            Assert.Contains("<ImageBackLight>\r\n<Mode>1</Mode>\r\n<BLCLevel>1</BLCLevel>\r\n<BLCTop>0</BLCTop>", xml);
        }

        [Fact]
        public void PresetEdit_LoadsThePresetAndSendsItAsSetPTZPresetAttr()
        {
            Start("model=SNP-5200 presetIndex=3");
            Load(string.Format(Preset, 4, "CAM"), "GetPresetEditConfiguration");
            // Unlike GetDirectOSDConfiguration, loading a preset sends no preview.
            Assert.DoesNotContain(Lines, l => l.StartsWith("page: TestDirectOSDCommand"));
            // Each slider's Value is cut out of "name: Value=...; ...". Pan 12345 shows as 123,
            // tilt 4500 as 45 and zoom 1250 as 12.5: the real value over 100, with pan and tilt
            // losing the remainder.
            Assert.Equal(new[] { "123", "45", "12.5" }, new[] { "PANPOS", "TILTPOS", "ZOOMPOS" }.Select(a => Show("PTZCoorSlider_" + a).Split("; ")[0].Split("Value=")[1]));

            string first = XmlAfter("call DirectOSDSetupControl.TestApplyinWeb");
            // Pan goes back as 12300, so the 45 the slider dropped is lost, while its PanNorm
            // stays 6172. The reply's SSDR Level 0 is sent as 1.
            Assert.StartsWith("<SetPTZPresetAttr>\r\n<Index>3</Index>\r\n<Position>\r\n<PanReal>12300</PanReal>\r\n<PanNorm>6172</PanNorm>\r\n<TiltReal>4500</TiltReal>\r\n<TiltNorm>2250</TiltNorm>\r\n"
                + "<ZoomReal>1250</ZoomReal>\r\n<ZoomNorm>1620</ZoomNorm>\r\n<FocusReal>100</FocusReal>\r\n<FocusNorm>0</FocusNorm>\r\n</Position>\r\n<ImageSetting>\r\n<ImageSSDR>\r\n<Enabled>1</Enabled>\r\n<Level>1</Level>", first);
            // The first TestApplyinWeb after loading carries TestCmd 0 and the next one TestCmd 1,
            // with everything else the same.
            Assert.EndsWith("</ImageOSD> \r\n</ImageSetting>\r\n<TestCmd>0</TestCmd>\r\n</SetPTZPresetAttr>", first);
            string second = XmlAfter("call DirectOSDSetupControl.TestApplyinWeb");
            Assert.Equal(first.Replace("<TestCmd>0</TestCmd>", "<TestCmd>1</TestCmd>"), second);
            Assert.Contains("<CamTitle>CAM</CamTitle>", second);

            string applied = XmlAfter("click PTZCoorSlider_PANPOS_Increase; click btn_ok_over");
            Assert.Equal("page: SetDirectOSDCommand()", Lines.Last(l => l.StartsWith("page: ")));
            // One step on pan moves 12300 to 12400 and PanNorm becomes 6200, half of it. Tilt and
            // zoom keep the reply's pairs, and OK sends the rest as in the last preview, but with
            // TestCmd 0.
            Assert.Equal(second.Replace("<PanReal>12300</PanReal>\r\n<PanNorm>6172</PanNorm>", "<PanReal>12400</PanReal>\r\n<PanNorm>6200</PanNorm>").Replace("<TestCmd>1</TestCmd>", "<TestCmd>0</TestCmd>"), applied);
        }

        [Theory]
        [InlineData("en-US", "3.24", "320", "977")]
        [InlineData("de-DE", "3.2", "320", "977")]
        [InlineData("en-US", "1.1", "110", "107")]
        public void PresetEdit_AChangedZoomIsSentWithItsPulseFromTheZoomTable(string culture, string zoom, string real, string norm)
        {
            Start("model=SNP-5200 presetIndex=3", culture);
            Load(string.Format(Preset, 4, "CAM"), "GetPresetEditConfiguration");
            // "up" sends a left-button release to the slider after its value is set. 3.24 is sent
            // as 320 (one decimal kept, times 100) and 1.1 as 110. Each ZoomNorm comes from a
            // table (977 and 107), since 320 and 110 do not scale to them by one ratio.
            string xml = XmlAfter("value PTZCoorSlider_ZOOMPOS " + zoom + "; up PTZCoorSlider_ZOOMPOS; click btn_ok_over");
            Assert.Contains("<ZoomReal>" + real + "</ZoomReal>\r\n<ZoomNorm>" + norm + "</ZoomNorm>", xml);
            Assert.Equal("page: SetDirectOSDCommand()", Lines.Last(l => l.StartsWith("page: ")));
        }

        [Theory]
        [InlineData("model=SNB-5004")]
        [InlineData("model=SNZ-5200")]
        public void PreviewAndApply_SendTheValuesWithTestCmd1And0(string initParams)
        {
            Start(initParams);
            // The title is typed as "A<B" and must come back escaped as &lt;. Typing makes no page
            // call, so the preview is the only one.
            string preview = XmlAfter("text specialinput_title A<B; call DirectOSDSetupControl.TestApply");
            Assert.Equal(new[] { "page: TestDirectOSDCommand()" }, Lines.Where(l => l.StartsWith("page:")));
            Assert.StartsWith("<SetImageSetting>\r\n<VideoSourceIndex>0</VideoSourceIndex>\r\n<ImageSSDR>\r\n<Enabled>1</Enabled>", preview);
            Assert.Contains("<CamTitle>A&lt;B</CamTitle>", preview);
            Assert.EndsWith("<TestCmd>1</TestCmd>\r\n</SetImageSetting>", preview);

            // Later previews send the latest applied title; Apply sends the typed one and makes it the latest.
            Assert.Contains("<CamTitle></CamTitle>", XmlAfter("call DirectOSDSetupControl.TestApplyinWeb"));
            string applied = XmlAfter("click btn_ok_over");
            Assert.Equal("page: SetDirectOSDCommand()", Lines.Last(l => l.StartsWith("page: ")));
            // Apply sends the same command as the preview, only with TestCmd 0.
            Assert.Equal(preview.Replace("<TestCmd>1</TestCmd>", "<TestCmd>0</TestCmd>"), applied);
            Assert.Contains("<CamTitle>A&lt;B</CamTitle>", XmlAfter("call DirectOSDSetupControl.TestApplyinWeb"));
        }

        [Theory]
        [InlineData("model=SNB-5004", new[] { "page: settimeout()", "page: TestDirectOSDCommand()", "page: SetDirectOSDCommand()" })]
        [InlineData("model=SNZ-5200", new[] { "page: settimeout()", "page: SetDirectOSDCommand()" })]
        public void OnePushAwc_SendsStartImageSetting(string initParams, string[] calls)
        {
            Start(initParams);
            // Index 2 enables AWC_SET, as a gating case checks. Only SNB-5004 sends a preview
            // before the set.
            string xml = XmlAfter("select wbCombo_wbmode 2; click AWC_SET");
            Assert.Equal(calls, Lines.Where(l => l.StartsWith("page:")));
            Assert.Equal("<StartImageSetting>\r\n<VideoSourceIndex>0</VideoSourceIndex>\r\n<AWC>1</AWC>\r\n</StartImageSetting>", xml);
        }

        [Fact]
        public void LensButtons_SendOneCommandAtATimeAndDeferTheStops()
        {
            Start("model=SNZ-5200");
            const string Zoom = "<StartMotorizedLensSetup><Mode>0</Mode><PTZ><ZoomReal>{0}</ZoomReal></PTZ><AF>0</AF></StartMotorizedLensSetup>";
            const string Focus = "<StartMotorizedLensSetup><Mode>1</Mode><PTZ><FocusReal>{0}</FocusReal></PTZ><AF>0</AF></StartMotorizedLensSetup>";
            // Zoom in is +1 and zoom out -1, focus near -1 and far +1, and 0 stops. A press sends
            // at once and calls DoMotoPTZ.
            Assert.Equal(string.Format(Zoom, 1), XmlAfter("down motoPTZ_zoomin"));
            // Until the page confirms with SetTrueMotoPTZ, the release and the next press leave
            // XMLData unchanged, and DoMotoPTZ has run only once.
            Assert.Equal(string.Format(Zoom, 1), XmlAfter("up motoPTZ_zoomin; down motoPTZ_focusnear"));
            Assert.Single(Lines, "page: DoMotoPTZ()");
            // The confirmation lets the held release go out as the zoom stop.
            Assert.Equal(string.Format(Zoom, 0), XmlAfter("call DirectOSDSetupControl.SetTrueMotoPTZ"));
            Assert.Equal(string.Format(Focus, -1), XmlAfter("call DirectOSDSetupControl.SetTrueMotoPTZ; down motoPTZ_focusnear"));
            // The release arrives while the focus start is unconfirmed, so it is held until the
            // call that follows it.
            Assert.Equal(string.Format(Focus, 0), XmlAfter("up motoPTZ_focusnear; call DirectOSDSetupControl.SetTrueMotoPTZ"));
            Assert.Equal(string.Format(Zoom, -1), XmlAfter("call DirectOSDSetupControl.SetTrueMotoPTZ; down motoPTZ_zoomout"));
            Assert.Equal(string.Format(Zoom, 0), XmlAfter("call DirectOSDSetupControl.SetTrueMotoPTZ; up motoPTZ_zoomout"));
            Assert.Equal(string.Format(Focus, 1), XmlAfter("call DirectOSDSetupControl.SetTrueMotoPTZ; down motoPTZ_focusfar"));
            Assert.Equal(string.Format(Focus, 0), XmlAfter("call DirectOSDSetupControl.SetTrueMotoPTZ; up motoPTZ_focusfar"));
            // Releasing AF sends Mode 2 with AF 1 and no PTZ part.
            Assert.Equal("<StartMotorizedLensSetup><Mode>2</Mode><AF>1</AF></StartMotorizedLensSetup>", XmlAfter("call DirectOSDSetupControl.SetTrueMotoPTZ; up motoPTZ_af"));
            // Nine sends in all: the first zoom-in and one for each later step.
            Assert.Equal(9, Lines.Count(l => l == "page: DoMotoPTZ()"));
        }

        [Theory]
        [InlineData("model=SNB-5004", "select wbCombo_wbmode 2; select wbCombo_wbmode 1", "BlueGainIncrease:IsEnabled=True|RedGainSilder:IsEnabled=True|AWC_SET:IsEnabled=False")]
        [InlineData("model=SNB-5004", "select wbCombo_wbmode 1; select wbCombo_wbmode 2", "BlueGainIncrease:IsEnabled=False|RedGainSilder:IsEnabled=False|AWC_SET:IsEnabled=True")]
        [InlineData("model=SNB-5004", "value exposureTxt_brightness 50; value exposureTxt_brightness 0; click BrightnessDecrease; value special_Color_Level 50; value special_Color_Level 0.4; up special_Color_Level",
            "exposureTxt_brightness:Value=1|ExposureLabel_Brightness:Content=1|special_Color_Level:Value=1|ColorLevelLabel:Content=1")]
        [InlineData("model=SNB-5004", "select exposureComboshutter_Mode 2; select exposureComboAGC_Mode 2; select exposureCombo_sensuponoff 1", "exposureCombo_sensuponoff:IsEnabled=False|exposureCombo_sensuplimit:IsEnabled=False")]
        [InlineData("model=SNB-5004", "select exposureComboshutter_Mode 0; select exposureComboAGC_Mode 2; select exposureCombo_sensuponoff 1", "exposureCombo_sensuponoff:IsEnabled=True|exposureCombo_sensuplimit:IsEnabled=True")]
        [InlineData("model=SNB-5004", "select SpecialCombo_SharpnessMode 0", "specialCombo_Sharpness_Level:IsEnabled=False")]
        [InlineData("model=SNZ-5200", "select Focus_Digital_Zoom_Combo 1; select SpecialCombo_DIS 1; select specialCombo_Sharpness_Level 3", "Focus_Digital_Zoom_Combo:SelectedIndex=0; IsEnabled=False|Focus_Digital_Zoom_Limit_Combo:IsEnabled=False")]
        [InlineData("model=SNZ-5200", "select Focus_Digital_Zoom_Combo 1; select Focus_Zoom_POS_Init_Combo 2; select Focus_Init_Lens_Combo 1",
            "Focus_Digital_Zoom_Limit_Combo:IsEnabled=True|Focus_Zoom_Man_Zoom_Init_Combo:IsEnabled=True|Focus_Lens_Init_Combo:IsEnabled=True")]
        [InlineData("model=SNZ-5200", "select OSDCombo_CameraID 0; select OSDCombo_PTZPosDisplay 0", "OSDcamIDSlider:IsEnabled=False|OSDcamIDSliderIncrease:IsEnabled=False|PTZPossliderY:IsEnabled=False|PTZPossliderXDecrease:IsEnabled=False")]
        [InlineData("model=SNZ-5200", "select OSDCombo_TimeDisplay 0", "OSDCombo_DateNotation:IsEnabled=False|OSDTimePosYSlider:IsEnabled=False|OSDTimePosXSliderIncrease:IsEnabled=False")]
        [InlineData("model=SNP-5200 presetIndex=3", "value PTZCoorSlider_ZOOMPOS 20; select PTZCoorSelect_DZoom 1", "PTZCoorSelect_DZoomLimit:IsEnabled=True|SpecialCombo_DIS:SelectedIndex=0; IsEnabled=False")]
        [InlineData("model=SNP-5200 presetIndex=3", "value PTZCoorSlider_ZOOMPOS 20; select PTZCoorSelect_DZoom 1; value PTZCoorSlider_ZOOMPOS 12.46; click PTZCoorSlider_TILTPOS_Increase",
            "PTZCoorSelect_DZoom:SelectedIndex=0; IsEnabled=False|PTZCoorLabel_ZOOMPOS:Content=12.5|PTZCoorLabel_TILTPOS:Content=1|SpecialCombo_DIS:IsEnabled=True")]
        [InlineData("model=SNO-5080R", "select IRSelect_Mode 2", "IRSilder_Level:IsEnabled=True|IRSilder_Level_Increase:IsEnabled=True|BLCombo_BLC:Content=BLC; IsEnabled=True")]
        [InlineData("model=SNO-5080R", "select specialCombo_dn 1; select blCombo_blmode 1; select IRSelect_Mode 1", "blCombo_blmode:SelectedIndex=0|BLCombo_BLC:Content=---; IsEnabled=False|IRSilder_Level:IsEnabled=False")]
        public void AChange_AppliesItsGatingRuleAndTellsThePage(string initParams, string commands, string expected)
        {
            Start(initParams);
            // Cases to note: brightness set to 0 and then decreased ends at 1, and colour level
            // 0.4 ends at 1 after the release. Turning DIS on resets the digital zoom to 0 and
            // disables it, and a preset zoom of 12.46 clears a digital zoom enabled at 20, showing
            // 12.5.
            Run(commands);
            // Each change ends with a settimeout call to the page.
            Assert.Equal("page: settimeout()", Lines.Last());
            // Each expected part is "name:Prop=value", with several properties joined by "; ".
            foreach (string[] e in expected.Split('|').Select(e => e.Split(':')))
            {
                // A ';' is added to both sides. Show's last property has none of its own, and the
                // one after the expected text stops Value=1 from matching Value=10.
                Assert.Contains(e[1] + ";", Show(e[0]) + ";");
            }
        }

        [Fact]
        public void BacklightArea_SnapsAnEdgeBackInto20To60()
        {
            Start("model=SNB-5004");
            // Top is 10, so bottom minus top is the height that is held between 20 and 60.
            Run("value blTxt_BLCleft 20; value blTxt_BLCright 70; value blTxt_BLCtop 10");
            // The code checks an edge from its third change on.
            Run("value blTxt_BLCbottom 40; value blTxt_BLCbottom 90");
            Assert.Equal("blLabel_BOTTOM: Content=90; IsEnabled=True; Visibility=Visible", Show("blLabel_BOTTOM"));
            Run("value blTxt_BLCbottom 75");
            // Height 75−10=65 is over 60, so bottom becomes 70.
            Assert.Equal("blLabel_BOTTOM: Content=70; IsEnabled=True; Visibility=Visible", Show("blLabel_BOTTOM"));
            Run("value blTxt_BLCbottom 25");
            // 25−10=15 is under 20, so bottom becomes 30.
            Assert.StartsWith("blTxt_BLCbottom: Value=30;", Show("blTxt_BLCbottom"));
            Run("value blTxt_BLCbottom 70; click BottomIncrease");
            // One more step would make the height 61, so the value stays 70.
            Assert.StartsWith("blTxt_BLCbottom: Value=70;", Show("blTxt_BLCbottom"));
            // All these changes notify the page only once.
            Assert.Single(Lines, "page: settimeout()");
        }

        [Theory]
        [InlineData("MegaMode=3", "exposureCombo_shutter_3MMode", "exposureCombo_shutter_3MMode_indoor", "21")]
        [InlineData("MegaMode=2", "exposureCombo_shutter", "exposureCombo_shutter_indoor", "19")]
        public void IndoorOutdoor_SwitchesTheShutterListAndApplySendsTheVisibleOne(string megaMode, string outdoor, string indoor, string cap)
        {
            Start("model=SNB-5004 " + megaMode);
            Load(Reply(Mega + ExposureOutdoor + Special, "25"), "GetDirectOSDConfiguration");
            // The reply's ShutterSpeed 25 with Mode 1 (outdoor) selects index 25 in the outdoor
            // list.
            Assert.Equal(outdoor + ": SelectedIndex=25; IsEnabled=True; Visibility=Visible", Show(outdoor));
            string xml = XmlAfter("select exposureCombo_indoor 0; click btn_ok_over");
            // The indoor list caps the index: 25 becomes 21 with MegaMode=3 and 19 with
            // MegaMode=2.
            Assert.Equal(indoor + ": SelectedIndex=" + cap + "; IsEnabled=True; Visibility=Visible", Show(indoor));
            Assert.EndsWith("Visibility=Collapsed", Show(outdoor));
            Assert.Contains("<ShutterSpeed>" + cap + "</ShutterSpeed>", xml);
            // Apply sends the capped speed and Mode 0.
            Assert.Contains("<Mode>0</Mode>\r\n</ImageExposure>", xml);
            Run("select exposureCombo_indoor 1");
            // Back outdoors, the outdoor list takes the capped value rather than the earlier 25.
            Assert.Equal(outdoor + ": SelectedIndex=" + cap + "; IsEnabled=True; Visibility=Visible", Show(outdoor));
        }

        [Theory]
        [InlineData("", Plain, "GATE &amp; LOBBY", 36)]
        [InlineData("", Plain, "", 47)]
        [InlineData("MegaMode=2", Mega + ExposureIndoor + Special, "ABCDEFGHIJ", 50)]
        [InlineData("MegaMode=3", Mega + ExposureIndoor + Special, "ABCDEFGHIJ", 32)]
        public void CameraTitle_LimitsItsXPositionToTheColumnsLeftOnTheLine(string megaMode, string sections, string title, int max)
        {
            Start("model=SNB-5004 " + megaMode);
            // The title arrives XML-escaped, so the page sees "GATE & LOBBY", 12 characters.
            Load(Reply(sections, "4", title), "GetDirectOSDConfiguration");
            // 99 is past every limit, so the slider ends at the largest X the title leaves room
            // for: 36 for that title and 47 with none on a plain model, and 50 and 32 for a
            // 10-letter title in MegaMode 2 and 3.
            Run("value specialcamtitleXSlider 99");
            Assert.StartsWith("specialcamtitleXSlider: Value=" + max + ";", Show("specialcamtitleXSlider"));
        }

        [Fact]
        public void KeysAndWheel_AreSwallowedExceptInTheTitleBox()
        {
            Start("model=SNB-5004");
            Run("key wbCombo_wbmode x; key blTxt_BLCbottom x; wheel specialCombo_dn 120; wheel tab_wb -120; key specialinput_title AB");
            // Lines is read before Show prints, so the array is everything the key and wheel
            // commands printed, followed by the title box's state. The single settimeout is all
            // they printed, and the title box holds AB.
            Assert.Equal(new[] { "page: settimeout()", "specialinput_title: Text=AB; IsEnabled=True; Visibility=Visible" }, Lines.Append(Show("specialinput_title")).ToArray());
        }

        [Fact]
        public void ScriptHelpersAndDebugHooks_AnswerThePage()
        {
            Start("model=SNB-5004");
            // STATE and STATEWRITE print nothing, since the expected list has no line for them.
            Run("call DirectOSDSetupControl.STATE 2; call DirectOSDSetupControl.STATEWRITE hello");
            // Pins 12345 to 123 and 4500 to 45, and the negative cases -150 to -1 and -1500 to 0,
            // as they are.
            Run("call DirectOSDSetupControl.ParseFirstValue 12345; call DirectOSDSetupControl.ParseFirstValue 4500; call DirectOSDSetupControl.ParseFirstValue -150; call DirectOSDSetupControl.ParseFirstValue -1500");
            // With bottom 100, top may go up to 80 and down to 40, the 20 to 60 height from the
            // backlight test. The side name matches in either case, and left gives 0.
            Run("value blTxt_BLCbottom 100; call DirectOSDSetupControl.CalMinMaxBLC top max; call DirectOSDSetupControl.CalMinMaxBLC TOP min; call DirectOSDSetupControl.CalMinMaxBLC left min");
            Run("value PTZCoorSlider_TILTPOS 45; call DirectOSDSetupControl.CalPanTiltPulse; call DirectOSDSetupControl.ConvertTiltReal");
            // The value commands and CalPanTiltPulse print no line, and tilt 45 converts back to
            // 4500.
            Assert.Equal(new[] { "ParseFirstValue = 123", "ParseFirstValue = 45", "ParseFirstValue = -1", "ParseFirstValue = 0", "CalMinMaxBLC = 80", "CalMinMaxBLC = 40", "CalMinMaxBLC = 0", "ConvertTiltReal = 4500" },
                Lines.Select(l => l.Replace("DirectOSDSetupControl.", "")));
        }
    }
}
