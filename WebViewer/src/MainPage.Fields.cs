using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using SELRELIA.DRAMEREL.VNPMedia;
using SELRELIA.DRAMEREL.VNPStreamer;

namespace WebViewer
{
    public partial class MainPage : UserControl
    {
        #region Fields

        VNPClient _VNPClient;
        VNPMediaVideoStreamSource _VNPMediaVideoSource;
        VNPMediaAudioStreamSource _VNPMediaAudioSource;
        CodecType _videoCodecType = CodecType.CODEC_INVALID;
        CodecType _audioCodecType = CodecType.CODEC_INVALID;
        int _width, _height, _h264fps, _jpegfps, _devicePort, _profileID;
        string _ipAddress, _username, _password;
        bool _isNoAudio;
        Thread _DisplayHandler, _jpegDecoder, _lowTemp;
        int _livePlayMinutes;
        volatile bool _isRunning;
        bool _isreconnect, _isDisconnect, _isFailedPlay, _isFailStatus, _isJpegDecodeError, _isJpegFrameControl, reduceJpegFrame;
        int _jpegCycleCount;

        int _dateIndex, _startYear, _startMonth, _startDay, _endyear, _endmonth, _endday, _endhour, _endminute, _endsecond, _eventTypes, _vlID;
        bool _isPlaybackStopping, _isSearchStart, _isVlChanged;
        bool ReqPlayback;

        int _AZMode, _curZoom_diff, _curZoom_org;
        double _curPan, _curTilt, _curZoom;
        int _max = 10;
        bool _azStart, _isAZMoving, _isDrawingAreaZoom, _isNewAreazoomRequestSent, _isPrevNext;
        AutoResetEvent _areazoomPositionReceivedEvent = new AutoResetEvent(false);
        List<double[]> _areazoomHistory = new List<double[]>();

        PageMode _pageMode = PageMode.Live;
        string _setmode = "", _maskMode = "", _xmldata = "";
        Rectangle _rect, _blcRect, _eventrect, _tempVARect;
        Rectangle[] _privacyRect = new Rectangle[32];
        Rectangle[] _imageAreaRect = new Rectangle[4];
        bool[] _IVandMDRectValid = new bool[4];
        int _rectcount, _maxMaskRect = 4, _currentRect, _currentImageArea;
        Color _currentPrivacyColor = Colors.Gray;
        Point _beginPt;
        bool _isMouseDown, _isShape, _isCGIApplying;
        int _mouseLeftButtonDownX = -1, _mouseLeftButtonDownY = -1;
        DefArea[] _defArea = new DefArea[3];
        int _currentArea, _defAreaCount, _areaCount;
        bool _isDrawingPolygon, _isDrawingProgress;
        VLine[] _vLine = new VLine[3];
        int _currentVLine, _vlineCount;
        bool _isDrawingVLine;
        MaskPolygon[] _maskPolygon = new MaskPolygon[16];
        int _currentMaskPolygon, _maskPolygonCount, _maxMaskPolygon = 16;
        bool _isDrawingMaskPolygon;
        bool _entArea_appearing, _entArea_disappearing, _entArea_scenechange, _isEntAreaEnabled;
        int _megaMode;
        bool _iswide, _isflip, _ismirror, _3120flip, _3120mirror;

        int _bIsFullScreenBtnVisible = 1, _brightness, _contrast, _saturation, _relayCount, _standed;
        ImageSource _talkStarted, _talkStopped;
        bool _isTalkStarted, isMaskAreaDraw;
        TalkAudioSink _talkSink;
        SilverlightLink _maskSetupLink = new SilverlightLink("MaskSetup");

        #endregion

        /// <summary>
        /// Reads the connection and stream settings from the InitParams (ip, port, profile, user,
        /// password, videocodec H264|MJPEG, audiocodec G726, width, height, h264fps, jpegfps,
        /// relaycount, standed, wide=1 for the letterboxed wide picture) and starts live play.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();
            // The page reaches this instance as "WebViewer" for XMLData and the scriptable members.
            HtmlPage.RegisterScriptableObject("WebViewer", this);

            IDictionary<string, string> initParams = Application.Current.Host.InitParams;
            _ipAddress = initParams["ip"];
            _devicePort = Convert.ToInt32(initParams["port"]);
            _profileID = Convert.ToInt32(InitParam("profile", "1"));
            _username = InitParam("user", "");
            _password = InitParam("password", "");
            string videoCodec = InitParam("videocodec", "");
            if (videoCodec == "H264")
                _videoCodecType = CodecType.CODEC_QUAVILOR_H264;
            else if (videoCodec == "MJPEG")
                _videoCodecType = CodecType.CODEC_QUAVILOR_MJPEG;
            if (InitParam("audiocodec", "") == "G726")
                _audioCodecType = CodecType.CODEC_G726;
            _isNoAudio = (_audioCodecType == CodecType.CODEC_INVALID);
            _width = Convert.ToInt32(InitParam("width", "640"));
            _height = Convert.ToInt32(InitParam("height", "480"));
            _h264fps = Convert.ToInt32(InitParam("h264fps", "30"));
            // A JPEG frame rate from the page turns on the frame thinning for that rate.
            _isJpegFrameControl = initParams.ContainsKey("jpegfps");
            _jpegfps = Convert.ToInt32(InitParam("jpegfps", "30"));
            _relayCount = Convert.ToInt32(InitParam("relaycount", "0"));
            _standed = Convert.ToInt32(InitParam("standed", "0"));
            _iswide = (InitParam("wide", "0") == "1");

            for (int i = 0; i < _defArea.Length; i++)
            {
                _defArea[i] = new DefArea();
                _defArea[i].id = i;
                _vLine[i] = new VLine();
                _vLine[i].id = i;
            }
            for (int i = 0; i < _maskPolygon.Length; i++)
            {
                _maskPolygon[i] = new MaskPolygon();
                _maskPolygon[i].id = i;
            }
            _talkStarted = new BitmapImage(new Uri("Images/talk_on.png", UriKind.Relative));
            _talkStopped = new BitmapImage(new Uri("Images/talk_off.png", UriKind.Relative));

            StartLivePlay();
            if (initParams["model"].Contains("5200"))
                StartDisplayHandler();
        }

        string InitParam(string key, string defaultValue)
        {
            return Application.Current.Host.InitParams.ContainsKey(key) ? Application.Current.Host.InitParams[key] : defaultValue;
        }

        /// <summary>
        /// The page reads the XML that SetCGIMDArea, SetCGIDefinedArea and SetCGIAddVAMask build
        /// here, and sets the camera's XML here before GetCGIDefinedArea.
        /// </summary>
        public string XMLData
        {
            get { return _xmldata; }
            set { _xmldata = value; }
        }

        /// <summary>
        /// Asks the camera for its presets; the list comes back to the page's SetPresetList.
        /// </summary>
        [ScriptableMember]
        public void GetPresetList()
        {
            if (_VNPClient != null)
                _VNPClient.GetPresetList();
        }

        /// <summary>
        /// Called by App on Exit: stops talk and live play.
        /// </summary>
        public void Close()
        {
            if (_isTalkStarted)
                StopTalk();
            StopPlay();
        }

        #region Playback

        /// <summary>
        /// The page plays back what the camera recorded for virtual line vlID and the event types:
        /// dateIndex picks the range searched from startDate (see VNPClient.ReqFindPlaybackList);
        /// playback stops at endTime (yyyy-MM-ddTHH:mm:ss), and StopinPLAYBACK returns to live.
        /// </summary>
        [ScriptableMember]
        public void StartPlayback(int vlID, int eventTypes, int dateIndex, string startDate, string endTime)
        {
            DateTime start = DateTime.Parse(startDate, CultureInfo.InvariantCulture);
            DateTime end = DateTime.Parse(endTime, CultureInfo.InvariantCulture);
            _vlID = vlID;
            _eventTypes = eventTypes;
            _dateIndex = dateIndex;
            _startYear = start.Year;
            _startMonth = start.Month;
            _startDay = start.Day;
            _endyear = end.Year;
            _endmonth = end.Month;
            _endday = end.Day;
            _endhour = end.Hour;
            _endminute = end.Minute;
            _endsecond = end.Second;
            _pageMode = PageMode.Playback;
            ReqPlayback = true;
            OPMain.Visibility = Visibility.Collapsed;
            PlayBackPanel.Visibility = Visibility.Visible;
            StartSearch();
        }

        #endregion

        #region Area zoom

        /// <summary>
        /// The page turns area zoom on: mode 0 moves the camera (optical), 1 has it zoom into the
        /// picture (digital). A drag draws the box to zoom to, a click re-centres; SetPageMode
        /// turns it off.
        /// </summary>
        [ScriptableMember]
        public void StartAreaZoom(int mode)
        {
            SetPageMode("PTZ", "Rect", "-", "", 0);
            _AZMode = mode;
            _isDrawingAreaZoom = true;
            _azStart = true;
            if (_VNPClient != null)
                _VNPClient.SendGetAreaZoomPositionRequest();
        }

        private void SetAreaZoom(double pan, double tilt, int zoom)
        {
            _isNewAreazoomRequestSent = true;
            if (_VNPClient != null)
                _VNPClient.SetAreaZoom(pan, tilt, zoom, _AZMode);
        }

        private void SetAreaZoom2(int left, int top, int right, int bottom, int screenWidth, int screenHeight, int srcWidth, int srcHeight)
        {
            _isNewAreazoomRequestSent = true;
            if (_VNPClient != null)
                _VNPClient.SetAreaZoom2(left, top, right, bottom, screenWidth, screenHeight, srcWidth, srcHeight);
        }

        /// <summary>
        /// Keeps each area-zoom position reached, so the page can step back through them.
        /// </summary>
        private void AddAreazoomHistory(double pan, double tilt, int zoom)
        {
            _areazoomHistory.Add(new double[] { pan, tilt, zoom });
        }

        /// <summary>
        /// While a move is pending (true) no new area-zoom box can be drawn or moved.
        /// </summary>
        private void DisableAreaZoomMove(bool disable)
        {
            _isAZMoving = disable;
        }

        // Horizontal and vertical view angles, in degrees, at zoom step 1.
        const double VIEW_ANGLE_X = 55.0;
        const double VIEW_ANGLE_Y = 42.0;

        /// <summary>
        /// Pan offset in degrees from the view centre to x at zoom step curZoom (zoom step z + curZoom).
        /// </summary>
        private double CalculateAreaZoomX(double x, double y, int z, double curZoom)
        {
            return (x - Width / 2) / Width * VIEW_ANGLE_X / Math.Max(z + curZoom, 1);
        }

        /// <summary>
        /// Tilt offset in degrees from the view centre to y at zoom step curZoom; down is positive.
        /// </summary>
        private double CalculateAreaZoomY(double x, double y, int z, double curZoom)
        {
            return (y - Height / 2) / Height * VIEW_ANGLE_Y / Math.Max(z + curZoom, 1);
        }

        /// <summary>
        /// How many times a box of w by h must be enlarged to fill the view.
        /// </summary>
        private double CalculateAreaZoomZ(int w, int h)
        {
            return Math.Min(Width / Math.Max(w, 1), Height / Math.Max(h, 1));
        }

        #endregion

        #region Talk

        /// <summary>
        /// Opens the talk session and sends the microphone, A-law encoded, to the camera.
        /// </summary>
        private bool StartTalk()
        {
            if (_VNPClient == null)
                return false;
            if (!CaptureDeviceConfiguration.AllowedDeviceAccess && !CaptureDeviceConfiguration.RequestDeviceAccess())
                return false;
            _VNPClient.CreateTalkSession();
            _talkSink = new TalkAudioSink(_VNPClient);
            _talkSink.CaptureSource = new CaptureSource();
            _talkSink.CaptureSource.AudioCaptureDevice = CaptureDeviceConfiguration.GetDefaultAudioCaptureDevice();
            _talkSink.CaptureSource.Start();
            return true;
        }

        private void StopTalk()
        {
            if (_talkSink == null)
                return;
            _talkSink.CaptureSource.Stop();
            _talkSink = null;
            if (_VNPClient != null)
                _VNPClient.ReleaseTalkSession();
        }

        #endregion
    }
}
