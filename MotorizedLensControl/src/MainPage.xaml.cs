/*
 * Turns clicks on the zoom, focus and auto-focus buttons into an XML lens command and hands it to
 * the hosting page. Each button release stores a command code and a step in fields. DoMotoPTZ then
 * builds the XML into XMLData and calls the page's JavaScript function DoMotoPTZ, and page script
 * reaches this control through the name "MotorizedLensControl". The _isSettingMotoPTZ flag locks
 * out every further button until script calls SetTrueMotoPTZ, so only one command is in flight at
 * a time.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using MotorizedLensControl.Resources;
namespace MotorizedLensControl
{
    [ScriptableType]
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Command code read by DoMotoPTZ: 1 and 2 zoom by _zoomValue, 3 and 4 focus by
        /// _focusValue, and 5 is auto focus. Codes 6 and 7 send a zero zoom or focus step, and any
        /// other value yields only the empty wrapper element.
        /// </summary>
        private int _motoPTZval = 0;
        /// <summary>
        /// Set by each button handler and cleared only by SetTrueMotoPTZ; while it is true, every
        /// button release is ignored.
        /// </summary>
        private bool _isSettingMotoPTZ = false;
        private bool _isMotoZoomForceStop = false;
        private bool _isMotoFocusForceStop = false;
        /// <summary>
        /// Signed step written into ZoomReal: -20, -5 or -1 for the minus buttons and 1, 5 or 20
        /// for the plus buttons.
        /// </summary>
        private int _zoomValue = 0;
        /// <summary>
        /// Signed step written into FocusReal, one of -100, -10, -1, 1, 10 or 100.
        /// </summary>
        private int _focusValue = 0;
        public MainPage()
        {
            InitializeComponent();
            // Registering under this name lets page script call SetTrueMotoPTZ and use XMLData;
            // ScriptableType on the class exposes its public members.
            HtmlPage.RegisterScriptableObject("MotorizedLensControl", this);
            SetText();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }
        private void SetText()
        {
            // App sets Strings.Culture before constructing this page, so these labels use the
            // startup culture.
            motoPTZtxt_zoom.Text = Strings.ZOOM;
            motoPTZtxt_focus.Text = Strings.FOCUS;
            motoPTZtxt_af.Text = Strings.AUTO_FOCUS;
        }
        private void BtnZoom_100_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void BtnZoom_100_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Returns early while a previous command awaits SetTrueMotoPTZ. Otherwise the flag is
            // set before building, so a second release cannot start another command.
            if (_isSettingMotoPTZ) return;
            _isSettingMotoPTZ = true;
            _motoPTZval = 1;
            _zoomValue = -20;
            DoMotoPTZ();
        }
        private void BtnZoom_10_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isSettingMotoPTZ) return;
            _isSettingMotoPTZ = true;
            _motoPTZval = 1;
            _zoomValue = -5;
            DoMotoPTZ();
        }
        private void BtnZoom_1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void BtnZoom_1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isSettingMotoPTZ) return;
            _isSettingMotoPTZ = true;
            _motoPTZval = 1;
            _zoomValue = -1;
            DoMotoPTZ();
        }        
        private void BtnZoom1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void BtnZoom1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isSettingMotoPTZ) return;
            _isSettingMotoPTZ = true;
            _zoomValue = 1;
            _motoPTZval = 2;
            DoMotoPTZ();
        }
        private void BtnZoom10_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void BtnZoom10_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isSettingMotoPTZ) return;
            _isSettingMotoPTZ = true;
            _zoomValue = 5;
            _motoPTZval = 2;
            DoMotoPTZ();
        }
        private void BtnZoom100_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void BtnZoom100_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isSettingMotoPTZ) return;
            _isSettingMotoPTZ = true;
            _zoomValue = 20;
            _motoPTZval = 2;
            DoMotoPTZ();
        }
        private void BtnFocus_100_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void BtnFocus_100_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isSettingMotoPTZ) return;
            _isSettingMotoPTZ = true;
            _focusValue = -100;
            _motoPTZval = 3;
            DoMotoPTZ();
        }
        private void BtnFocus_10_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void BtnFocus_10_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isSettingMotoPTZ) return;
            _isSettingMotoPTZ = true;
            _focusValue = -10;
            _motoPTZval = 3;
            DoMotoPTZ();
        }
        private void BtnFocus_1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void BtnFocus_1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isSettingMotoPTZ) return;
            _isSettingMotoPTZ = true;
            _focusValue = -1;
            _motoPTZval = 3;
            DoMotoPTZ();
        }
        private void BtnFocus1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void BtnFocus1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isSettingMotoPTZ) return;
            _isSettingMotoPTZ = true;
            _focusValue = 1;
            _motoPTZval = 4;
            DoMotoPTZ();
        }
        private void BtnFocus10_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void BtnFocus10_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isSettingMotoPTZ) return;
            _isSettingMotoPTZ = true;
            _focusValue = 10;
            _motoPTZval = 4;
            DoMotoPTZ();
        }
        private void BtnFocus100_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void BtnFocus100_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isSettingMotoPTZ) return;
            _isSettingMotoPTZ = true;
            _focusValue = 100;
            _motoPTZval = 4;
            DoMotoPTZ();
        }
        private void motoPTZ_af_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isSettingMotoPTZ) return;
            _isSettingMotoPTZ = true;
            // Auto focus leaves _zoomValue and _focusValue as they were; case 5 does not read
            // them.
            _motoPTZval = 5;
            DoMotoPTZ();
        }
        
        /// <summary>
        /// Builds the command from _motoPTZval and the step fields, stores it in _xmldata and
        /// invokes the page function. For example, code 2 with _zoomValue 5 gives
        /// &lt;StartMotorizedLensSetup&gt;&lt;Mode&gt;0&lt;/Mode&gt;&lt;PTZ&gt;&lt;ZoomReal&gt;5&lt;/ZoomReal&gt;&lt;/PTZ&gt;&lt;AF&gt;0&lt;/AF&gt;&lt;/StartMotorizedLensSetup&gt;.
        /// </summary>
        private void DoMotoPTZ()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("<StartMotorizedLensSetup>");
            switch (_motoPTZval)
            {
                case 1:
                case 2:
                case 6:
                    // Mode 0 is zoom, 1 is focus and 2 is auto focus; the zoom and focus modes
                    // both send AF 0.
                    builder.Append("<Mode>0</Mode>");
                    builder.Append("<PTZ>");
                    // Codes 1 and 2 emit the same element; the direction comes from the sign
                    // already held in _zoomValue.
                    if (_motoPTZval == 1)
                    {
                        builder.Append("<ZoomReal>" + _zoomValue.ToString() + "</ZoomReal>");
                    }
                    else if (_motoPTZval == 2)
                    {
                        builder.Append("<ZoomReal>" + _zoomValue.ToString() + "</ZoomReal>");
                    }
                    else if (_motoPTZval == 6)
                    {
                        builder.Append("<ZoomReal>0</ZoomReal>");
                    }
                    builder.Append("</PTZ>");
                    builder.Append("<AF>0</AF>");
                    break;
                case 3:
                case 4:
                case 7:
                    builder.Append("<Mode>1</Mode>");
                    builder.Append("<PTZ>");
                    // As with zoom, codes 3 and 4 differ only by the sign of _focusValue.
                    if (_motoPTZval == 3)
                    {
                        builder.Append("<FocusReal>" + _focusValue.ToString() + "</FocusReal>");
                    }
                    else if (_motoPTZval == 4)
                    {
                        builder.Append("<FocusReal>" + _focusValue.ToString() + "</FocusReal>");
                    }
                    else if (_motoPTZval == 7)
                    {
                        builder.Append("<FocusReal>0</FocusReal>");
                    }
                    builder.Append("</PTZ>");
                    builder.Append("<AF>0</AF>");
                    break;
                case 5:
                    // Auto focus sends no PTZ element, only AF 1.
                    builder.Append("<Mode>2</Mode>");
                    builder.Append("<AF>1</AF>");
                    break;
                default:
                    break;
            }
            builder.Append("</StartMotorizedLensSetup>");
            // Stored before the invoke because the page function is called with no arguments; the
            // command reaches script only through XMLData.
            _xmldata = builder.ToString();
            Debug.WriteLine("[TESTSET] : [LENGTH] : " + _xmldata.Length + "  " + _xmldata);
            // Window.Invoke runs the page's global JavaScript function DoMotoPTZ and returns after
            // it finishes.
            HtmlPage.Window.Invoke("DoMotoPTZ");
            Debug.WriteLine("FIREEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEE : ");
            GC.Collect();
        }
        [ScriptableMember]
        public void SetTrueMotoPTZ()
        {
            // Unlocks the buttons; if script never calls this after a command, every later button
            // release returns without sending.
            _isSettingMotoPTZ = false;
        }
        private string _xmldata;
        /// <summary>
        /// Public, so script can read the last built command and can also replace it; the next
        /// DoMotoPTZ overwrites any value set here.
        /// </summary>
        public string XMLData
        {
            get { return _xmldata; }
            set { _xmldata = value; }
        }
    }
}
