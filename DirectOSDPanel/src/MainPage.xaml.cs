/*
 * Builds a Silverlight setup panel hosted in a browser page, and decides which tabs and controls
 * it shows from the host's initialization parameters. The constructor loads the XAML, swallows
 * right-clicks, reads an optional preset index, and then calls FocusTabVisibility. That method
 * sets model and megapixel flags from the "model" and "MegaMode" parameters and shows or collapses
 * elements to match. Later steps there overwrite earlier ones, so their order decides the final
 * layout. Finally the instance is registered with the page's script bridge so browser JavaScript
 * can reach it, while most other state sits in public fields that start at fixed defaults.
 */
using System;
using System.Diagnostics;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Browser;


using System.Xml.Serialization;

using System.Runtime.Serialization.Json;


using System.Security.Cryptography;

namespace DirectOSDPanel
{
    public partial class MainPage : UserControl
    {
        private string _xmldata;
        /// <summary>
        /// Plain wrapper over _xmldata with no validation or change notification, so setting it
        /// does not refresh anything on screen.
        /// </summary>
        public string XMLData
        {
            get { return _xmldata; }
            set { _xmldata = value; }
        }

        
        /// <summary>
        /// The model and mode flags in this group are only written during construction in the shown
        /// code: _PresetEdit comes from "presetIndex", the megapixel flags from "MegaMode", and the
        /// zoom, PTZ and IR flags from "model".
        /// </summary>
        public bool _zoomModelOnOff = false;
        public bool _PTZModelOnOff = false;
        public bool _PresetEdit = false;
        public bool _IRMode = false;
        public bool _isCAMTITLECHANGE = false;
        public bool _isTestCmdSendOK = false;

        public bool _2MegaMode = false;
        public bool _3MegaMode = false;
        public bool _MotorizedPTZModel = false;

        public bool _isPanChanged = false;
        public bool _isTiltChanged = false;
        public bool _isZoomChanged = false;

        public int _motoPTZval = 0;
        public int _PanReal = 0;
        public int _TiltReal = 0;
        public int _PanPulse = 0;
        public int _TiltPulse = 0;

        public int _PanPulseInit = 0;
        public int _TiltPulseInit = 0;
        public int _ZoomPulseInit = 0;

        public int PresetEditTempcmdInitSend = 0;

        public int _BLCTOP = 1;
        public int _BLCBOTTOM = 1;
        public int _BLCLEFT = 1;
        public int _BLCRIGHT = 1;

        public int BEFORE_DN = 0;

        public int PRESETINDEX = 0;

        public int INITPRESETEDIT = 0;

        public int _PosX = 0;
        public int _PosY = 0;

        int _tempShutterSpeed = 0;

        /// <summary>
        /// Field initializers run before the constructor body, so this browser-window lookup
        /// happens when the control is created, even before InitializeComponent.
        /// </summary>
        ScriptObject script = (ScriptObject)HtmlPage.Window.GetProperty("settimeout");

        string _latestCamTitle = "";
        string _PanPulseString, _TiltPulseString;
        bool _isSettingMotoPTZ = false;
        private bool _isMotoZoomForceStop = false;
        private bool _isMotoFocusForceStop = false;

        /// <summary>
        /// Twenty rows of ten values each, ascending from 0 to 1730, with the step between
        /// neighbours shrinking until the last two rows hold a single repeated value.
        /// </summary>
        int[,] zoom_tbl = { 
        { 0, 107, 199, 279, 349, 414, 471, 523, 571, 614 }, 
        { 655, 692, 726, 759, 789, 817, 844, 869, 893, 916 }, 
        { 937, 958, 977, 996, 1014, 1031, 1048, 1063, 1079, 1093 }, 
        { 1107, 1121, 1134, 1147, 1159, 1171, 1183, 1194, 1205, 1216 }, 
        { 1226, 1236, 1246, 1256, 1265, 1274, 1283, 1292, 1300, 1308 }, 
        { 1317, 1325, 1332, 1340, 1348, 1355, 1362, 1370, 1376, 1383 }, 
        { 1390, 1396, 1403, 1409, 1415, 1422, 1428, 1434, 1440, 1445 }, 
        { 1451, 1457, 1462, 1468, 1473, 1478, 1483, 1488, 1493, 1498 }, 
        { 1503, 1508, 1513, 1517, 1522, 1527, 1531, 1535, 1540, 1544 }, 
        { 1548, 1552, 1556, 1560, 1564, 1568, 1572, 1576, 1580, 1583 }, 
        { 1587, 1590, 1594, 1597, 1600, 1604, 1607, 1610, 1613, 1616 }, 
        { 1620, 1622, 1625, 1628, 1631, 1634, 1636, 1639, 1641, 1644 }, 
        { 1647, 1649, 1651, 1654, 1656, 1658, 1660, 1663, 1665, 1667 }, 
        { 1669, 1671, 1673, 1675, 1677, 1679, 1681, 1683, 1684, 1686 }, 
        { 1688, 1689, 1691, 1692, 1694, 1696, 1697, 1698, 1700, 1701 }, 
        { 1703, 1704, 1705, 1706, 1708, 1709, 1710, 1711, 1712, 1713 }, 
        { 1714, 1715, 1716, 1718, 1719, 1720, 1721, 1722, 1723, 1723 }, 
        { 1724, 1725, 1725, 1726, 1726, 1726, 1727, 1727, 1728, 1728 }, 
        { 1729, 1729, 1729, 1729, 1729, 1729, 1729, 1729, 1729, 1729 }, 
        { 1730, 1730, 1730, 1730, 1730, 1730, 1730, 1730, 1730, 1730 }
        };

        int _state2Count = 0;
        int _testApplyCount = 0;

        int _TestApplyInitinPresetEdit = 0;

        int cnt = 0;
        int _bottomChangeCount = 0;
        int _leftChangeCount = 0;
        int _rightChangeCount = 0;

        /// <summary>
        /// Runs once per control: InitializeComponent must come first because FocusTabVisibility
        /// touches named XAML elements, and _PresetEdit must be set before it because the final
        /// visibility branch reads it.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();
            // Marking right-button presses as handled keeps Silverlight's own context menu from
            // opening over the panel.
            this.MouseRightButtonDown += (sender, e) => e.Handled = true;

            if (Application.Current.Host.InitParams.ContainsKey("presetIndex"))
            {
                _PresetEdit = true;
                // Convert.ToInt32 throws FormatException for a non-numeric value, which would
                // abort construction; e.g. "3" gives PRESETINDEX = 3.
                PRESETINDEX = Convert.ToInt32(Application.Current.Host.InitParams["presetIndex"].ToString());
                System.Diagnostics.Debug.WriteLine("Preset Edit TRue YYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYY  " + _PresetEdit.ToString());
            }
            FocusTabVisibility();
            
            SetText();
            // Exposes this instance to page script under the name "DirectOSDSetupControl"; it is
            // done last so the UI is fully configured before script can call in.
            HtmlPage.RegisterScriptableObject("DirectOSDSetupControl",this );
        }

        /// <summary>
        /// Consumes every key event routed here so the keystroke does not travel further up the
        /// element tree.
        /// </summary>
        private void Restrict_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Stops wheel events at this handler so scrolling over the panel is not passed on to
        /// parent elements.
        /// </summary>
        private void MainPage_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        private void FocusTabVisibility()
        {
            if (Application.Current.Host.InitParams.ContainsKey("model"))
                System.Diagnostics.Debug.WriteLine("MODEL NAME is " + Application.Current.Host.InitParams["model"].ToString());

            // Any value other than "2" selects the 3-megapixel layout, so whenever the key exists
            // exactly one of the two mega flags is true and the following check always passes.
            if (Application.Current.Host.InitParams.ContainsKey("MegaMode"))
            {
                if (Application.Current.Host.InitParams["MegaMode"].Equals("2"))
                {
                    _2MegaMode = true;
                    _3MegaMode = false;
                }
                else
                {
                    _2MegaMode = false;
                    _3MegaMode = true;
                }

                if (_2MegaMode || _3MegaMode)
                {
                    AGCValArea.Visibility = Visibility.Collapsed;
                    IndoorArea.Visibility = Visibility.Visible;
                    // Moves the indoor area up into the space left by the collapsed AGC value
                    // area.
                    IndoorArea.Margin = new Thickness(6,278,0,0);

                    if (_2MegaMode)
                    {
                        BLCombo_WDR.Visibility = Visibility.Visible;
                        blTbl_WDRlevel_Mode.IsEnabled = true;

                        exposureCombo_shutter_3MMode.Visibility = Visibility.Collapsed;
                        exposureCombo_shutter.Visibility = Visibility.Visible;
                        exposureCombo_shutter_3MMode_indoor.Visibility = Visibility.Collapsed;
                        exposureCombo_shutter_indoor.Visibility = Visibility.Visible;
                        specialcamtitleXSlider.Maximum = 59;
                        specialcamtitleYSlider.Maximum = 21;
                    }
                    else
                    {
                        exposureCombo_shutter_3MMode.Visibility = Visibility.Visible;
                        exposureCombo_shutter.Visibility = Visibility.Collapsed;

                        exposureCombo_shutter_3MMode_indoor.Visibility = Visibility.Visible;
                        exposureCombo_shutter_indoor.Visibility = Visibility.Collapsed;
                        BLCombo_WDR.Visibility = Visibility.Collapsed;

                        // Drops the fourth backlight mode entry, the one tied to WDR, whose combo
                        // is hidden here; this needs at least four items and would remove a
                        // different entry if it ran twice.
                        blCombo_blmode.Items.RemoveAt(3);
                        blTbl_WDRlevel_Mode.IsEnabled = false;

                        // Title position limits differ by mode: 59 by 21 for 2 MP, 41 by 20 for 3
                        // MP.
                        specialcamtitleXSlider.Maximum = 41;
                        specialcamtitleYSlider.Maximum = 20;
                    }
                }   
            }
            // Repeats the constructor's preset check with the same result, so preset-edit
            // detection does not depend on the constructor having run it first.
            if (Application.Current.Host.InitParams.ContainsKey("presetIndex"))
            {
                _PresetEdit = true;
                PRESETINDEX = Convert.ToInt32(Application.Current.Host.InitParams["presetIndex"].ToString());
                System.Diagnostics.Debug.WriteLine("Preset INDEX DETECTED");
            }

            // Everything below depends on "model"; without that key the XAML defaults stay for
            // these elements and all model flags remain false.
            if (Application.Current.Host.InitParams.ContainsKey("model"))
            {
                // Exact, case-sensitive string matches pick the family: two SNZ names mean zoom,
                // four SNP names mean PTZ, and any other model means neither.
                if (Application.Current.Host.InitParams["model"].Equals("SNZ-5190") || Application.Current.Host.InitParams["model"].Equals("SNZ-5200"))
                {
                    _zoomModelOnOff = true;
                    _PTZModelOnOff = false;
                }
                else if (Application.Current.Host.InitParams["model"].Equals("SNP-5190H") || Application.Current.Host.InitParams["model"].Equals("SNP-5190") || Application.Current.Host.InitParams["model"].Equals("SNP-5200H") || Application.Current.Host.InitParams["model"].Equals("SNP-5200"))
                {
                    _zoomModelOnOff = false;
                    _PTZModelOnOff = true;
                }
                else
                {
                    _zoomModelOnOff = false;
                    _PTZModelOnOff = false;
                }

                // The IR check is a substring test and independent of the zoom/PTZ choice, so a
                // model name containing "5080R" sets _IRMode whatever else it matches.
                if (Application.Current.Host.InitParams["model"].Contains("5080R"))
                {
                    _IRMode = true;
                    System.Diagnostics.Debug.WriteLine("[SNX-5080R] : 5080R Series");
                }

                // The WDR level control only makes sense in megapixel mode, so it is hidden
                // otherwise.
                if (_2MegaMode == false && _3MegaMode == false)
                {
                    bl_wdrlevel.Visibility = Visibility.Collapsed;
                }

                if (_zoomModelOnOff || _PTZModelOnOff)
                {
                    tab_Add5190.Visibility = Visibility.Visible;
                    tab_OSD.Visibility = Visibility.Visible;
                    tab_OSDinChina.Visibility = Visibility.Visible;
                    specialTxt_DIS.Visibility = Visibility.Visible;
                    SpecialCombo_DIS.Visibility = Visibility.Visible;
                    AGCValArea.Visibility = Visibility.Visible;
                    IRISArea.Visibility = Visibility.Visible;
                }
                else
                {
                    tab_Add5190.Visibility = Visibility.Collapsed;
                    tab_OSD.Visibility = Visibility.Collapsed;
                    tab_OSDinChina.Visibility = Visibility.Collapsed;
                    specialTxt_DIS.Visibility = Visibility.Collapsed;
                    SpecialCombo_DIS.Visibility = Visibility.Collapsed;

                    IRISArea.Visibility = Visibility.Collapsed;
                    exposureCombo_AGC_MANUAL.Visibility = Visibility.Collapsed;

                    AGCValArea.Visibility = Visibility.Collapsed;
                    IRISArea.Visibility = Visibility.Collapsed;

                    // With the AGC value and iris rows collapsed, the AGC mode label and combo are
                    // pulled up to close the gap.
                    exposure_agcmode.Margin = new Thickness(11, 254, 0, 0);
                    exposureComboAGC_Mode.Margin = new Thickness(37, 252, 190, 0);
                }

                if (_IRMode)
                {
                    tab_IRMode.Visibility = Visibility.Visible;
                    tab_OSD.Visibility = Visibility.Visible;
                    OSDtxt_OSDcolor.Visibility = Visibility.Collapsed;
                    OSDCombo_CamTitle_Color.Visibility = Visibility.Collapsed;
                    OSDtxt_PTZPosDisplay.Visibility = Visibility.Collapsed;
                    OSDCombo_PTZPosDisplay.Visibility = Visibility.Collapsed;
                    PTZPosDisArea.Visibility = Visibility.Collapsed;
                    OSDtxt_CameraID.Visibility = Visibility.Collapsed;
                    OSDCombo_CameraID.Visibility = Visibility.Collapsed;
                    CAMIDIndexArea.Visibility = Visibility.Collapsed;
                }
                // Runs after the IR block, so in megapixel mode the IR tab ends up collapsed even
                // for a 5080R model, while the OSD rows hidden by both blocks stay hidden.
                if (_2MegaMode || _3MegaMode)
                {
                    tab_IRMode.Visibility = Visibility.Collapsed;
                    tab_OSD.Visibility = Visibility.Visible;
                    OSDtxt_OSDcolor.Visibility = Visibility.Collapsed;
                    OSDCombo_CamTitle_Color.Visibility = Visibility.Collapsed;
                    OSDtxt_PTZPosDisplay.Visibility = Visibility.Collapsed;
                    OSDCombo_PTZPosDisplay.Visibility = Visibility.Collapsed;
                    PTZPosDisArea.Visibility = Visibility.Collapsed;
                    OSDtxt_CameraID.Visibility = Visibility.Collapsed;
                    OSDCombo_CameraID.Visibility = Visibility.Collapsed;
                    CAMIDIndexArea.Visibility = Visibility.Collapsed;
                }

                // Since the zoom and PTZ flags are never both true, this shows the camera ID area
                // only for zoom models and overrides any collapse from the IR or megapixel blocks
                // above.
                if (_zoomModelOnOff && _PTZModelOnOff == false)
                {
                    CAMIDIndexArea.Visibility = Visibility.Visible;
                }
                else
                {
                    CAMIDIndexArea.Visibility = Visibility.Collapsed;                    
                }

                // These six names are exactly the zoom and PTZ models above. Being last, this
                // block has the final say over tab_OSD and tab_OSDinChina for them.
                if (Application.Current.Host.InitParams["model"].Equals("SNZ-5190") == true || Application.Current.Host.InitParams["model"].Equals("SNP-5190H") == true || Application.Current.Host.InitParams["model"].Equals("SNP-5190") == true || Application.Current.Host.InitParams["model"].Equals("SNZ-5200") == true || Application.Current.Host.InitParams["model"].Equals("SNP-5200H") == true || Application.Current.Host.InitParams["model"].Equals("SNP-5200") == true)
                {
                    // In preset editing the PTZ coordinate tab replaces the OSD tabs, and the
                    // title, lens init, zoom tracking, zoom speed and digital zoom controls are
                    // hidden. The else branch restores each of them.
                    if (_PresetEdit == true)
                    {
                        tab_PTZCoor.Visibility = Visibility.Visible;
                        tab_OSD.Visibility = Visibility.Collapsed;
                        tab_OSDinChina.Visibility = Visibility.Collapsed;

                        specialtxt_title.Visibility = Visibility.Collapsed;
                        specialCombo_CamTitle.Visibility = Visibility.Collapsed;
                        SPECIAL_TITLEArea.Visibility = Visibility.Collapsed;

                        Focus_Init_Lens.Visibility = Visibility.Collapsed;
                        Focus_Init_Lens_Combo.Visibility = Visibility.Collapsed;
                        Zoom_POS_INIT_Area.Visibility = Visibility.Collapsed;

                        Focus_Zoom_Track.Visibility = Visibility.Collapsed;
                        Focus_Zoom_Track_Combo.Visibility = Visibility.Collapsed;
                        Focus_Zoom_Speed.Visibility = Visibility.Collapsed;
                        Focus_Zoom_Speed_Combo.Visibility = Visibility.Collapsed;

                        Focus_Digital_Zoom.Visibility = Visibility.Collapsed;
                        Focus_Digital_Zoom_Combo.Visibility = Visibility.Collapsed;
                        Focus_Digital_Zoom_Limit.Visibility = Visibility.Collapsed;
                        Focus_Digital_Zoom_Limit_Combo.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        tab_PTZCoor.Visibility = Visibility.Collapsed;
                        tab_OSD.Visibility = Visibility.Visible;
                        tab_OSDinChina.Visibility = Visibility.Visible;

                        specialtxt_title.Visibility = Visibility.Visible;
                        specialCombo_CamTitle.Visibility = Visibility.Visible;
                        SPECIAL_TITLEArea.Visibility = Visibility.Visible;

                        Focus_Digital_Zoom.Visibility = Visibility.Visible;
                        Focus_Digital_Zoom_Combo.Visibility = Visibility.Visible;
                        Focus_Digital_Zoom_Limit.Visibility = Visibility.Visible;
                        Focus_Digital_Zoom_Limit_Combo.Visibility = Visibility.Visible;

                        Focus_Init_Lens.Visibility = Visibility.Visible;
                        Focus_Init_Lens_Combo.Visibility = Visibility.Visible;
                        Zoom_POS_INIT_Area.Visibility = Visibility.Visible;

                        Focus_Zoom_Track.Visibility = Visibility.Visible;
                        Focus_Zoom_Track_Combo.Visibility = Visibility.Visible;

                        Focus_Zoom_Speed.Visibility = Visibility.Visible;
                        Focus_Zoom_Speed_Combo.Visibility = Visibility.Visible;
                    }
                }
            }

            
        }
    }

    
}
