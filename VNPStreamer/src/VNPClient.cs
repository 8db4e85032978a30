/*
 * Connects to a networked device over a device session, logs in, opens one paired session (media,
 * talk or firmware upgrade), and passes frames, device events and command replies to the host
 * through the public events. A Start overload stores the connection settings, starts the heartbeat
 * thread, creates the sessions, connects the device session and sends the login request. The login
 * reply fills _abytObjectID and _abytDeviceSessionID, which every later request carries. It also
 * connects the paired session and starts the heartbeat watchdog. The reply handled under the
 * CMD_MOTION_RESET case, whose byte 36 names a session pair ID, sends the media request and
 * releases the heartbeat thread; the media-request reply then records the media session ID. All
 * background loops share the _isRunning flag, and most failure paths end in
 * vnpSession_OnDisconnected, which stops the loops, waits for the heartbeat thread and raises
 * OnDisconnected with a mode code.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.Text;


namespace SELRELIA.DRAMEREL.VNPStreamer
{
    /// <summary>
    /// Handlers are raised from session callbacks and from the background monitor threads this
    /// class starts, so they do not run on the thread that called Start. Subscribe before calling
    /// Start so early replies are not lost.
    /// </summary>
    public class VNPClient
    {
        /// <summary>
        /// Video media processing event sent to client
        /// </summary>
        public event OnVideoFrameCompletedHandler OnVideoFrameCompleted;
        /// <summary>
        /// The header is the AV header that MediaVideoHeader reads for frame size, codec and frame
        /// time. Both arrays are forwarded exactly as the media session delivered them.
        /// </summary>
        public delegate void OnVideoFrameCompletedHandler(byte[] header, byte[] frame);

        /// <summary>
        /// Audio media processing event sent to client
        /// </summary>
        public event OnAudioFrameCompletedHandler OnAudioFrameCompleted;
        public delegate void OnAudioFrameCompletedHandler(byte[] header, byte[] frame);

        /// <summary>
        /// Event occurrence processing event sent to client
        /// </summary>
        public event OnEventOccurredHandler OnEventOccurred;
        /// <summary>
        /// evtType is the ushort event type read from the device-event body. When that type is 16,
        /// alarmPort is logged as an IVRule value rather than a port.
        /// </summary>
        public delegate void OnEventOccurredHandler(EventType evtType, int alarmPort);

        /// <summary>
        /// Command response processing event sent to client
        /// </summary>
        public event OnResponseHandler OnCommandResponsed;
        /// <summary>
        /// Raised only with a nonzero code: for login, media request, search control and the
        /// CMD_MOTION_RESET case. Success never reaches this event.
        /// </summary>
        public delegate void OnResponseHandler(CommandID commandID, int recCode);

        /// <summary>
        /// Firmware upgrade response processing event sent to client
        /// </summary>
        public event OnFirmwareUpgradeResponseHandler OnFirmwareUpgradeResponse;
        /// <summary>
        /// Both values are read from the proprietary message in a CMD_PTZ_MOVE reply. For
        /// FWUPGRADE_UPDATING_ISP, firmwareType is logged as a percentage.
        /// </summary>
        public delegate void OnFirmwareUpgradeResponseHandler(UpgradeMessage message, FirmwareType firmwareType);

        /// <summary>
        /// Device disconnection event sent to client
        /// </summary>
        public event OnDisconnectedHandler OnDisconnected;
        /// <summary>
        /// Codes raised here: 0 when the heartbeat is lost outside search; 1 for a login timeout, a
        /// media timeout outside search, or a buffer overrun; 3 when the temperature is not below
        /// its base; 4 for a lost heartbeat or media timeout in search mode. Sessions may pass
        /// other values through.
        /// </summary>
        public delegate void OnDisconnectedHandler(int mode);

        /// <summary>
        /// Firmware file downloads event sent to client
        /// </summary>
        public event OnDownloadProgressedHandler OnDownloadProgressed;
        /// <summary>
        /// size is the byte count carried by a DOWNLOAD_ACK message, which the log labels as
        /// received bytes.
        /// </summary>
        public delegate void OnDownloadProgressedHandler(int size);

        /// <summary>
        /// Preset list event sent to client
        /// </summary>
        public event OnPresetListReceivedHandler OnPresetListReceived;
        /// <summary>
        /// The string holds one "index:name," entry for each of VNPPresetUnit.LIST_COUNT slots,
        /// trailing comma included.
        /// </summary>
        public delegate void OnPresetListReceivedHandler(string presetList);

        /// <summary>
        /// Frame time display event sent to client
        /// </summary>
        public event OnFrameTimeDisplayedHandler OnFrameTimeDisplayed;
        /// <summary>
        /// Raised only for frames whose codec is CODEC_QUAVILOR_MJPEG, and only when
        /// OnVideoFrameCompleted also has a handler.
        /// </summary>
        public delegate void OnFrameTimeDisplayedHandler(int year, int month, int day,
                                                           int hour, int minute, int second);
        /// <summary>
        /// Area zoom event sent to client
        /// </summary>
        public event OnAreazoomPositionReceivedHandler OnAreazoomPositionReceived;
        /// <summary>
        /// For GET_POSITION the device's mode is passed as is. For MOVE_POSITION, mode 0 is dropped
        /// and mode 1 is reported as 4.
        /// </summary>
        public delegate void OnAreazoomPositionReceivedHandler(int mode, int x, int y, int zoom);

        /// <summary>
        /// Temperature event sent to client
        /// </summary>
        public event OnTemperatureReceivedHandler OnTemperatureReceived;
        /// <summary>
        /// Raised only when the current temperature is below the base temperature; otherwise the
        /// client disconnects with code 3.
        /// </summary>
        public delegate void OnTemperatureReceivedHandler(int temperature);

        public delegate void OnMJPEGFrameReceivedHandler(byte[] frame);

        /// <summary>
        /// Carries login, commands, heartbeats and their replies. It is recreated by every Start
        /// and set to null by Stop.
        /// </summary>
        private VNPDeviceSession vnpDeviceSession;
        /// <summary>
        /// Null after the firmware Start overload and after Stop, so callers that use it must
        /// follow a live or search Start.
        /// </summary>
        private VNPMediaSession vnpMediaSession;

        private VNPTalkSession vnpTalkSession;
        /// <summary>
        /// Non-null only after the five-argument Start. Its presence makes login connect it instead
        /// of the media session, suppresses the watchdog, and changes how CMD_PTZ_MOVE bodies are
        /// sized.
        /// </summary>
        private VNPFirmwareUpgradeSession vnpFirmwareUpgradeSession;

        private string _ipAddress;
        private string _username;
        private string _password;
        private int _devicePort;

        /// <summary>
        /// The search window, stored either by the search Start or by ReqFindPlaybackList. It is
        /// sent in the search media request and again by SearchPlay and SearchPause.
        /// </summary>
        private byte[] _abytStarttime;   
        private byte[] _abytEndtime;
        private int _eventType;

        /// <summary>
        /// Holds a MediaRequestMode value as an int. SEARCH changes the media timeout, the
        /// disconnect codes, and what the pairing and media-request replies do next.
        /// </summary>
        private int _mode;
        private int _profileID;

        /// <summary>
        /// Copied from bytes 5 to 14 of the login reply into this same array. Every request sent
        /// after login carries it.
        /// </summary>
        private byte[] _abytObjectID = new byte[10];
        /// <summary>
        /// Copied from bytes 15 and 16 of the login reply. Paired sessions connect with it, so they
        /// can connect only after login.
        /// </summary>
        private byte[] _abytDeviceSessionID = new byte[2];

        private Thread _heartBeatThread;
        private Thread _monitorConnectThread;

        /// <summary>
        /// Shared stop flag read by every loop in this class. Stop, the disconnect path and both
        /// monitors clear it; each Start sets it.
        /// </summary>
        private bool _isRunning;
        /// <summary>
        /// Start of the current one-second logging window for video. It begins at DateTime's
        /// default, so the first frame always opens a new window.
        /// </summary>
        private DateTime _videoTime;
        private DateTime _audioTime;
        /// <summary>
        /// Start of the ten-second window after which queued audio is checked and possibly
        /// discarded.
        /// </summary>
        private DateTime _audioCheckTime;
        private int _videoCount;
        private int _audioCount;
        /// <summary>
        /// Set by a successful login reply and polled by LoginMonitorHandler after its 30 s wait.
        /// </summary>
        private bool _isLogin;
        /// <summary>
        /// Set by every media frame and cleared by MediaMonitorHandler on each pass, so it means "a
        /// frame arrived since the last check".
        /// </summary>
        private bool _isMediaReqSuccess;
        private Thread _loginMonitor;
        private Thread _mediaMonitor;
        /// <summary>
        /// Auto-reset, so one Set releases the heartbeat thread's first wait. It is signalled by
        /// each successful pairing reply.
        /// </summary>
        private AutoResetEvent _heartBeatEvent = new AutoResetEvent(false);


        /// <summary>
        /// Sum of frame sizes over the current one-second video window, logged and reset when the
        /// window closes.
        /// </summary>
        private int _frameSizeCount;

        private bool _videoFlag;

        private bool _isAlive;

        /// <summary>
        /// Set true at each Start so the first 7 s watchdog window passes without a heartbeat reply.
        /// </summary>
        private bool _isHeartBeatReceived = true;

        /// <summary>
        /// Model name. Substrings 7000, 7080, 6000 and 6080 turn on frame extension and raise the
        /// video buffer limit to 100; 5200 starts the media monitor after pairing.
        /// </summary>
        public string _MODEL = "";

        /// <summary>
        /// Builds nothing; every session and thread is created by a Start overload.
        /// </summary>
        public VNPClient()
        {

        }

        ~VNPClient()
        {
        }
        public string MODELNAME()
        {
            return _MODEL;
        }
        /// <summary>
        /// Replaces the name rather than appending to it. Because concatenating null onto "" yields
        /// "", a null argument leaves an empty name. Call it before Start, which reads the name for
        /// FrameExtensionMode.
        /// </summary>
        public void MODELNAMESET(string modelName)
        {
            _MODEL = "";
            _MODEL += modelName;
            Debug.WriteLine("VNPClient Model Name : " + _MODEL);
        }

        /// <summary>
        /// Whether firmware upgrade session is ready for sending the firmware file
        /// </summary>
        public bool IsFirmwareUpgradeSessionReady()
        {
            // IsReady is set by a media-request reply in UPGRADE mode. Only the five-argument
            // Start creates this session, so call it only after that overload.
            return vnpFirmwareUpgradeSession.IsReady;
        }

        /// <summary>
        /// Send firmware file for being upgraded
        /// </summary>
        public void SendFirmwareFile(FileStream fs)
        {
            // Wait until IsFirmwareUpgradeSessionReady returns true. Progress comes back as
            // OnDownloadProgressed from DOWNLOAD_ACK replies.
            vnpFirmwareUpgradeSession.Send(fs);
        }

        /// <summary>
        /// Mode starter method
        /// </summary>
        public void Start(int mode, string ipAddress, int devicePort, int profileID, string username, string password)
        {
            // These flags are reset so a restarted client waits for a fresh login and fresh media.
            // _isHeartBeatReceived starts true to cover the first watchdog window.
            _isLogin = false;
            _isMediaReqSuccess = false;
            _isHeartBeatReceived = true;
            _mode = mode;
            _ipAddress = ipAddress;
            _devicePort = devicePort;
            _profileID = profileID;
            _username = username;
            _password = password;

            _isRunning = true;
            // The heartbeat thread starts before the connection exists, but it waits on
            // _heartBeatEvent and sends nothing until pairing succeeds.
            _heartBeatThread = new Thread(HandleHeartBeat);
            _heartBeatThread.IsBackground = true;
            _heartBeatThread.Start();

            // Each Start builds new sessions. Drops from both sessions go to the common disconnect
            // path.
            vnpDeviceSession = new VNPDeviceSession();
            vnpDeviceSession.OnResponseReceived += vnpDeviceSession_ResponseReceived;
            vnpDeviceSession.OnDisconnected += vnpSession_OnDisconnected;

            vnpMediaSession = new VNPMediaSession();
            vnpMediaSession.OnResponseReceived += vnpMediaSession_ResponseReceived;
            vnpMediaSession.OnDisconnected += vnpSession_OnDisconnected;


            // Read once here, so a model name set after Start does not change frame extension for
            // this run.
            if (_MODEL.Contains("7000") || _MODEL.Contains("7080") || _MODEL.Contains("6000") || _MODEL.Contains("6080"))
            {
                vnpMediaSession.FrameExtensionMode = true;
            }



            // With no firmware session, login connects the media session, and CMD_PTZ_MOVE reads a
            // full proprietary message.
            vnpFirmwareUpgradeSession = null;

            // The buffers are shared singletons, so this clears anything left from an earlier run.
            StreamVideoBuffer.Instance.Clear();
            StreamAudioBuffer.Instance.Clear();
            DecodedPictureBuffer.Instance.Clear();
            // Retries every 2 s until connected or until another thread clears _isRunning. The
            // caller is blocked for the whole time.
            while (true)
            {
                if (_isRunning != true)
                {
                    return;
                }

                vnpDeviceSession.Connect(_ipAddress, _devicePort);
                if (vnpDeviceSession.IsConnected)
                {
                    break;
                }

                Debug.WriteLine("VNP Device Session connection was failed");
                Thread.Sleep(2000);
            }

            Debug.WriteLine("VNP Device Session connection was successful");
            // The login monitor starts before the request is sent, so its 30 s wait covers the
            // reply.
            _loginMonitor = new Thread(LoginMonitorHandler);
            _loginMonitor.IsBackground = true;
            _loginMonitor.Start();
            // The reply comes back through vnpDeviceSession_ResponseReceived into OnCommandLogin.
            vnpDeviceSession.SendLogInRequest(username, password);
        }

        /// <summary>
        /// Search overload: stores the time window and event type that the pairing reply sends in
        /// its search media request. Unlike the live overload, it makes a single connect attempt
        /// and starts no login monitor. It also leaves _isLogin, _isMediaReqSuccess, the buffers
        /// and FrameExtensionMode as they were.
        /// </summary>
        public void Start(int mode, string ipAddress, int devicePort, byte[] abytStarttime, byte[] abytEndtime, int eventType, string username, string password)
        {

            _mode = mode;
            _ipAddress = ipAddress;
            _devicePort = devicePort;
            _abytStarttime = abytStarttime;
            _abytEndtime = abytEndtime;
            _eventType = eventType;
            _username = username;
            _password = password;

            // Covers the first watchdog window before any heartbeat has been sent.
            _isHeartBeatReceived = true;
            _isRunning = true;

            _heartBeatThread = new Thread(HandleHeartBeat);

            _heartBeatThread.IsBackground = true;
            _heartBeatThread.Start();

            vnpDeviceSession = new VNPDeviceSession();
            vnpDeviceSession.OnResponseReceived += vnpDeviceSession_ResponseReceived;
            vnpDeviceSession.OnDisconnected += vnpSession_OnDisconnected;

            vnpMediaSession = new VNPMediaSession();
            vnpMediaSession.OnResponseReceived += vnpMediaSession_ResponseReceived;
            vnpMediaSession.OnDisconnected += vnpSession_OnDisconnected;

            vnpFirmwareUpgradeSession = null;

            // On failure, only a log line follows. The sessions stay created and the heartbeat
            // thread keeps waiting until Stop clears _isRunning.
            vnpDeviceSession.Connect(_ipAddress, _devicePort);
            if (vnpDeviceSession.IsConnected)
            {
                Debug.WriteLine("VNP Device Session connection was successful {0}", (MediaRequestMode)mode);
                vnpDeviceSession.SendLogInRequest(username, password);
            }
            else
            {
                Debug.WriteLine("VNP Device Session connection was failed {0}", (MediaRequestMode)mode);
            }
        }


        /// <summary>
        /// Firmware overload: no media session, a new firmware session. Login then connects the
        /// firmware session and starts no watchdog. _isHeartBeatReceived is not reset here.
        /// </summary>
        public void Start(int mode, string ipAddress, int devicePort, string username, string password)
        {

            _mode = mode;
            _ipAddress = ipAddress;
            _devicePort = devicePort;
            _username = username;
            _password = password;

            _isRunning = true;

            _heartBeatThread = new Thread(HandleHeartBeat);
            _heartBeatThread.IsBackground = true;
            _heartBeatThread.Start();

            vnpDeviceSession = new VNPDeviceSession();
            vnpDeviceSession.OnResponseReceived += vnpDeviceSession_ResponseReceived;
            vnpDeviceSession.OnDisconnected += vnpSession_OnDisconnected;

            vnpMediaSession = null;

            vnpFirmwareUpgradeSession = new VNPFirmwareUpgradeSession();

            vnpDeviceSession.Connect(_ipAddress, _devicePort);
            if (vnpDeviceSession.IsConnected)
            {
                Debug.WriteLine("VNP Device Session connection was successful {0}", (MediaRequestMode)mode);
                vnpDeviceSession.SendLogInRequest(username, password);
            }
            else
            {
                Debug.WriteLine("VNP Device Session connection was failed {0}", (MediaRequestMode)mode);
            }
        }

        private void vnpFirmwareUpgradeSession_OnDownloadProgressed(int size)
        {
            if (OnDownloadProgressed != null)
            {
                OnDownloadProgressed(size);
            }
        }

        /// <summary>
        /// One-shot 30 s login timeout. If _isLogin is still false after the sleep, it clears
        /// _isRunning and raises OnDisconnected(1) directly, skipping vnpSession_OnDisconnected, so
        /// there is no heartbeat join and no unhooking. With _isRunning cleared, the loop then
        /// ends. Without a handler, the run still stops silently.
        /// </summary>
        private void LoginMonitorHandler()
        { 
            while (_isRunning && !_isLogin)
            {
                if (!_isLogin)
                {
                    Debug.WriteLine("LoginMonitor started...");
                    Thread.Sleep(30000);
                    if (_isLogin)
                    {
                        return;
                    }
                    Debug.WriteLine("Login Failed! disconnecting...");
                    _isRunning = false;

                    if (OnDisconnected != null)
                    {
                        Debug.WriteLine("Disconnecting... Re-connect...");
                        OnDisconnected(1);
                    }
                }
            }
        }

        /// <summary>
        /// Asks the device to close the stream, using the login IDs and the media session ID from
        /// the last media-request reply. The sockets stay open.
        /// </summary>
        public void MediaStop()
        {
            vnpDeviceSession.SendMediaClose(_abytObjectID, _abytDeviceSessionID, vnpMediaSession.MediaSessionID);
        }

        /// <summary>
        /// Sends a new media request on the existing media pair. Its reply passes through
        /// OnCommandMediaRequest, which clears the buffers and stores the new media session ID.
        /// </summary>
        public void ChangeProfile(int mode, int profileID)
        {
            _mode = mode;
            _profileID = profileID;

            vnpDeviceSession.SendMediaRequest(mode, vnpMediaSession.GetSessionPairID(), _abytObjectID, _abytDeviceSessionID, _profileID);
        }


        /// <summary>
        /// Connects with the device session ID, so it must follow login. The talk pairing reply
        /// then sends a TALK media request, and that reply sets the talk session's MediaSessionID.
        /// </summary>
        public void CreateTalkSession()
        {
            vnpTalkSession = new VNPTalkSession();
            vnpTalkSession.Connect(_ipAddress, _devicePort, _abytDeviceSessionID);
            if (vnpTalkSession.IsConnected)
            {
                Debug.WriteLine("VNP Talk Session connection was successful");
            }
            else
            {
                Debug.WriteLine("VNP Talk Session connection was failed");
            }
        }

        /// <summary>
        /// Once the reference is null, pairing replies no longer match a talk session.
        /// </summary>
        public void ReleaseTalkSession()
        {
            vnpTalkSession.Close();
            vnpTalkSession = null;
        }

        /// <summary>
        /// Requires a prior CreateTalkSession, since it sends straight through vnpTalkSession.
        /// </summary>
        public void SendTalkPacket(byte[] talkPacket)
        {
            Debug.WriteLine("Captured Audio {0} : {1}", DateTime.Now.Ticks, talkPacket.Length);
            vnpTalkSession.Send(talkPacket);
        }

        /// <summary>
        /// Clearing _isRunning ends the heartbeat, watchdog and connect-retry loops. The device and
        /// media sessions are closed and released, so a later Start creates new ones; a talk
        /// session is closed.
        /// </summary>
        public void Stop()
        {
            Debug.WriteLine("********STOP PLAY***********");
            _isRunning = false;

            // The sessions are unhooked first: closing one makes the device drop the other.
            if (vnpMediaSession != null)
            {
                vnpMediaSession.OnDisconnected -= vnpSession_OnDisconnected;
            }
            if (vnpDeviceSession != null)
            {
                vnpDeviceSession.OnDisconnected -= vnpSession_OnDisconnected;
                vnpDeviceSession.Close();
                vnpDeviceSession = null;
            }
            if (vnpMediaSession != null)
            {
                vnpMediaSession.Close();
                vnpMediaSession = null;
            }
            if (vnpTalkSession != null)
            {
                vnpTalkSession.Close();
            }


            // A watchdog asleep in MonitorConnection sees it is no longer _monitorConnectThread
            // and leaves; the null also lets the next login start a new watchdog.
            _isAlive = false;
            _monitorConnectThread = null;
            _mediaMonitor = null;

            // A failure while clearing is logged and not rethrown, so Stop always returns.
            try
            {
                // clear all the memory
                StreamVideoBuffer.Instance.Clear();
                StreamAudioBuffer.Instance.Clear();
                DecodedPictureBuffer.Instance.Clear();
            }
            catch (System.Exception e)
            {
                Debug.WriteLine("***Stream Buffers Clear Error... exception : " + e.Message);
            }
            
        }

        /// <summary>
        /// True when the buffer reaches past the Int16 code at offset 38, that is, length of at
        /// least 40. Every GetResponseCode call in this class is guarded by it.
        /// </summary>
        private static bool HasResponseCode(byte[] abytData)
        {
            return abytData.Length >= 38 + 2;
        }

        /// <summary>
        /// Reads two bytes at offset 38 as a signed Int16 in machine byte order; on little-endian,
        /// bytes 0x01 0x00 give 1 and 0xFF 0xFF give -1. Callers treat 0 as success.
        /// </summary>
        private int GetResponseCode(byte[] abytData)
        {
            int startIndex = 38;

            byte[] abytResCode = new byte[2];
            Buffer.BlockCopy(abytData, startIndex, abytResCode, 0, abytResCode.Length);

            return BitConverter.ToInt16(abytResCode, 0);
        }

        /// <summary>
        /// The offset is relative to the media-response body the caller copied out after the VNP
        /// header, not to the whole packet.
        /// </summary>
        private int GetMediaSessionID(byte[] abytData)
        {
            int startIndex = 96;
            return BitConverter.ToInt32(abytData, startIndex);
        }

        /// <summary>
        /// Byte 1 of the media-response body names the mode the device answered. It decides which
        /// session receives the media session ID.
        /// </summary>
        private MediaRequestMode GetMediaResponseMode(byte[] abytData)
        {
            return (MediaRequestMode)abytData[1];
        }

        /// <summary>
        /// Per-frame handler. It marks media as flowing for MediaMonitorHandler, polices the shared
        /// buffer sizes, keeps per-second statistics, and forwards each frame to the host. A frame
        /// that trips a buffer limit is not forwarded.
        /// </summary>
        void vnpMediaSession_ResponseReceived(MediaType mediaType, byte[] abytAVHeader, byte[] abytFrame)
        {
            _isAlive = true;
            _isMediaReqSuccess = true;
            if (mediaType == MediaType.MEDIA_VIDEO)
            {

                _frameSizeCount += MediaVideoHeader.GetFrameSize(abytAVHeader);

                DateTime now = DateTime.Now;

                // 10,000,000 ticks of 100 ns each make one second. The window closes on the first
                // frame more than a second after _videoTime.
                if (now.Ticks - _videoTime.Ticks > 10000000)
                {
                    Debug.WriteLine("Total Frame Size for 1 sec : {0}", _frameSizeCount);
                    _frameSizeCount = 0;

                    int maxSize;
                    // The limit is checked only when a one-second window closes, not on every
                    // frame. When it trips, the common disconnect path runs with code 1 and the
                    // frame is dropped.
                    if (_MODEL.Contains("7000") || _MODEL.Contains("7080") || _MODEL.Contains("6000") || _MODEL.Contains("6080"))
                    {
                        maxSize = 100;
                    }
                    else
                    {
                        maxSize = 60;
                    }
                    if (StreamVideoBuffer.Instance.GetCount() >= maxSize)
                    {
                        Debug.WriteLine("Video Buffer is abnormally increasing...RESET! (VideoBuffer Instance Getcount >= 60) : " + StreamVideoBuffer.Instance.GetCount());
                        vnpSession_OnDisconnected(1);
                        return;
                    }



                    _videoTime = DateTime.Now;
                    Debug.WriteLine(MediaVideoHeader.ToString(abytAVHeader));
                    Debug.WriteLine("[TID-{0}] Video Frames {1} per 1 second, Video Buffer Count = {2}",
                                    Thread.CurrentThread.ManagedThreadId, _videoCount,
                                    StreamVideoBuffer.Instance.GetCount());
                    // Set to 1 because the current frame is the first of the new window.
                    _videoCount = 1;
                }
                else
                {
                    _videoCount++;
                }






                if (OnVideoFrameCompleted != null)
                {
                    // The codec is read from the header before forwarding, because only frames of
                    // this codec also report their frame time.
                    CodecType codecType = MediaVideoHeader.GetCodecType(abytAVHeader);

                    OnVideoFrameCompleted(abytAVHeader, abytFrame);

                    if (codecType == CodecType.CODEC_QUAVILOR_MJPEG)
                    {
                        int year;
                        int month;
                        int day;
                        int hour;
                        int minute;
                        int second;
                        MediaVideoHeader.GetFrameTime(abytAVHeader, out year, out month, out day, out hour, out minute, out second);

                        if (OnFrameTimeDisplayed != null)
                        {
                            OnFrameTimeDisplayed(year, month, day, hour, minute, second);
                        }
                    }
                }
            }
            else if (mediaType == MediaType.MEDIA_AUDIO)
            {
                // Unlike video, the audio limit of 80 is checked on every frame.
                if (StreamAudioBuffer.Instance.GetCount() >= 80)
                {
                    Debug.WriteLine("Audio Buffer is abnormally increasing...RESET!");
                    vnpSession_OnDisconnected(1);
                    return;
                }

                DateTime now = DateTime.Now;

                // 100,000,000 ticks make 10 s. Once per window, five or more queued audio entries
                // cause the whole audio buffer to be discarded.
                if (now.Ticks - _audioCheckTime.Ticks > 100000000)
                {
                    _audioCheckTime = DateTime.Now;
                    Debug.WriteLine("Check Audio Buffer");
                    if (StreamAudioBuffer.Instance.GetCount() >= 5)
                    {
                        StreamAudioBuffer.Instance.Clear();
                    }
                }
                // Same one-second statistics window as for video, kept separately for audio.
                if (DateTime.Now.Ticks - _audioTime.Ticks > 10000000)
                {
                    _audioTime = DateTime.Now;
                    Debug.WriteLine(MediaAudioHeader.ToString(abytAVHeader));
                    Debug.WriteLine("[TID-{0}] Audio Frames {1} per 1 second, Audio Buffer Count = {2}",
                                    Thread.CurrentThread.ManagedThreadId, _audioCount,
                                    StreamAudioBuffer.Instance.GetCount());
                    _audioCount = 1;
                }
                else
                {
                    _audioCount++;
                }

                if (OnAudioFrameCompleted != null)
                {
                    OnAudioFrameCompleted(abytAVHeader, abytFrame);
                }
            }
            else
            {
                // Other media types are logged and dropped.
                Debug.WriteLine("Invalid MediaType = {0} HeaderSize = {1}", mediaType, abytAVHeader.Length);
                Debug.WriteLine("---");
            }
        }

        /// <summary>
        /// Common teardown path for session drops, watchdogs and buffer overflows. It stops the
        /// loops and unhooks the media session so no further frames arrive. It then waits (6 s at
        /// most) for the heartbeat thread before telling the host. The mode value is passed through to
        /// OnDisconnected unchanged.
        /// </summary>
        private void vnpSession_OnDisconnected(int mode)
        {
            // Cleared first so the heartbeat, watchdog and monitor loops stop before the host is
            // told.
            _isRunning = false;
            Debug.WriteLine("********vnpSession_OnDisconnected : " + mode);

            // Only the media session is unhooked here, which stops further frames and a second
            // drop report from it.
            if (vnpMediaSession != null)
            {
                vnpMediaSession.OnResponseReceived -= vnpMediaSession_ResponseReceived;
                vnpMediaSession.OnDisconnected -= vnpSession_OnDisconnected;
            }

            try
            {
                // Blocks until the heartbeat thread has ended, which releases every session that
                // reports the drop. That thread exits within one 5 s sleep of _isRunning going
                // false, or within 0.5 s while it still waits for the first pairing, so
                // OnDisconnected is raised only after heartbeats have stopped.
                _heartBeatThread.Join(6000);
            }
            catch (Exception e)
            {
                Debug.WriteLine("********HeartbeatEvent Err:" + e.StackTrace);
            }

            Debug.WriteLine("HEARTBEAT Thread was terminated.");

            // Without a handler, the run is stopped but only a log line records it.
            if (OnDisconnected != null)
            {
                OnDisconnected(mode);
            }
            else
            {
                Debug.WriteLine("***OnDisconnect Handler call failed!!! mode : {0} ***", mode);
            }
        }

        /// <summary>
        /// Started only for models containing 5200, after pairing. A pass that sees a frame clears
        /// the flag and sleeps 2 s. A pass that sees none sleeps 10 s in search or 15 s otherwise,
        /// then disconnects with 4 or 1. Example in live mode: frames stop just after a check, so
        /// the next pass finds the flag false and sleeps 15 s, and the host is told about 17 s
        /// later.
        /// </summary>
        private void MediaMonitorHandler()
        {
            Debug.WriteLine("MediaMonitorHandler()");
            while (_isRunning)
            {
                if (!_isMediaReqSuccess)
                {
                    if (_mode == (int)MediaRequestMode.SEARCH)
                    {
                        Thread.Sleep(10000);
                    }
                    else
                    {
                        Thread.Sleep(15000);
                    }
                    if (!_isMediaReqSuccess)
                    {
                        Debug.WriteLine("No media respond! disconnecting...");
                        _isRunning = false;

                        if (OnDisconnected != null)
                        {
                            Debug.WriteLine("Disconnecting");
                            Debug.WriteLine("STOPinSilverlightinWEB");
                            try
                            {
                                if (_mode == (int)MediaRequestMode.SEARCH)
                                {
                                    OnDisconnected(4);
                                }

                                else
                                {
                                    OnDisconnected(1);
                                }
                            }
                            catch (System.Exception e)
                            {
                                // If the host's handler throws, the client stops itself and logs
                                // the exception rather than letting it end the thread.
                                Stop();
                                Debug.WriteLine("[SNP-5200] Error fired " + e.ToString());
                            }

                        }
                    }
                }
                else
                {
                    Debug.WriteLine("Media Monitor - media OK.");
                    _isMediaReqSuccess = false;
                    Thread.Sleep(2000);
                }
            }
        }

        /// <summary>
        /// Polls every 200 ms and returns once the shared video buffer is empty.
        /// </summary>
        private void IsAliveorNot()
        {
            while (true)
            {
                Thread.Sleep(200);
                if (StreamVideoBuffer.Instance.GetCount() == 0)
                {
                    Debug.WriteLine("[SNP-5200] GetCount() == 0");
                    return;
                }
                else
                {
                    Debug.WriteLine("[SNP-5200] PlayContinue ");
                }
            }
        }

        void vnpDeviceSession_ResponseReceived(byte[] abytData)
        {
            int responseCode;
            // At least 22 bytes are required because byte 20 holds the command ID and byte 21 the
            // sub-command read for presets, PTZ and area zoom.
            if (abytData == null || abytData.Length < 22)
            {
                Debug.WriteLine("Invalid response size");
                return;
            }
            CommandID commandID = (CommandID)abytData[20];
            switch (commandID)
            {
                case CommandID.CMD_LOGIN: OnCommandLogin(abytData); break;
                case CommandID.CMD_LOGOUT: break;
                case CommandID.CMD_MEDIA_REQUEST: OnCommandMediaRequest(abytData); break;
                case CommandID.CMD_SEARCH_CONTROL: OnCommandSearchControl(abytData); break;
                case CommandID.CMD_DEVICE_EVENT: OnCommandDeviceEvent(abytData); break;
                case CommandID.CMD_MOTION_RESET:
                {
                    if (!HasResponseCode(abytData))
                    {
                        Debug.WriteLine("Invalid response size for CommandID[{0}]", commandID);
                        break;
                    }
                    responseCode = GetResponseCode(abytData);
                    // A failed reply is reported and ends handling, so no media request is sent
                    // and the heartbeat is not released.
                    if (responseCode != 0)
                    {
                        if (OnCommandResponsed != null)
                        {       
                            OnCommandResponsed(CommandID.CMD_MOTION_RESET, responseCode);
                        }
                        return;
                    }

                        // Byte 36 is compared with each session's pair ID cast to a byte. The
                        // three checks are independent, so more than one can match.
                        if (vnpMediaSession != null && abytData[36] == (byte)vnpMediaSession.GetSessionPairID())
                        {
                            Debug.WriteLine("VNP Media Session CMD_PAIR_CONN : ResCode({0:x})", responseCode);

                            if (_mode == (int)MediaRequestMode.SEARCH)
                            {
                                // Search mode sends the stored window and event type instead of a
                                // plain media request.
                                MediaRequest(_mode, vnpMediaSession.GetSessionPairID(), _abytStarttime, _abytEndtime, _eventType);
                                
                                Debug.WriteLine("MODEL in VNPClient : " + _MODEL);
                                if (_MODEL.Contains("5200"))
                                {
                                    Debug.WriteLine("MediaMonitor Started in PLAYBACK");
                                    _mediaMonitor = new Thread(MediaMonitorHandler);
                                    _mediaMonitor.IsBackground = true;
                                    _mediaMonitor.Start();
                                }     
                            }
                            else
                            {
                                Debug.WriteLine("MediaMonitor Started : 10");
                                MediaRequest(_mode, vnpMediaSession.GetSessionPairID());

                                if (_MODEL.Contains("5200"))
                                {
                                    Debug.WriteLine("MediaMonitor Started : 11");
                                    _mediaMonitor = new Thread(MediaMonitorHandler);
                                    _mediaMonitor.IsBackground = true;
                                    _mediaMonitor.Start();
                                }
                            }

                        }

                        if (vnpFirmwareUpgradeSession != null && abytData[36] == (byte)vnpFirmwareUpgradeSession.GetSessionPairID())
                        {
                            Debug.WriteLine("VNP FirmwareUpgrade Session CMD_PAIR_CONN : ResCode({0:x})", responseCode);

                            // The firmware session pairs with the current _mode, which after the
                            // firmware Start is the mode that was passed in.
                            MediaRequest(_mode, vnpFirmwareUpgradeSession.GetSessionPairID());
                        }

                        if (vnpTalkSession != null && abytData[36] == (byte)vnpTalkSession.GetSessionPairID())
                        {
                            Debug.WriteLine("VNP TALK Session CMD_PAIR_CONN : ResCode({0:x})", responseCode);

                            // The talk session always asks for TALK, whatever _mode is.
                            MediaRequest((int)MediaRequestMode.TALK, vnpTalkSession.GetSessionPairID());
                        }

                        // Every successful reply of this kind signals the heartbeat thread, even
                        // if no session pair ID matched.
                        _heartBeatEvent.Set();
                    
                    
                    break;
                }
                case CommandID.CMD_HEARTBEAT:
                {
                    if (!HasResponseCode(abytData))
                    {
                        Debug.WriteLine("Invalid response size for CommandID[{0}]", commandID);
                        break;
                    }
                    // The code is only logged; a reply with a nonzero code still counts as a
                    // heartbeat.
                    responseCode = GetResponseCode(abytData);

                    // A heartbeat reply has arrived since MonitorConnection last cleared the flag.
                    _isHeartBeatReceived = true;
                    Debug.WriteLine("VNP Device Session CMD_HEARTBEAT(LIVE) : ResCode({0:x})", responseCode);
                    break;
                }
                case CommandID.CMD_PTZ_MOVE:
                {
                    byte[] abytInfo;
                    // The body size depends on the mode: a full proprietary message normally, 6
                    // bytes while a firmware session exists.
                    if (vnpFirmwareUpgradeSession == null)
                    {
                        abytInfo = new byte[VNPProprietaryMsg.GetSize()];
                    }
                    else
                    {
                        abytInfo = new byte[6];
                    }
                    if (abytData.Length < VNPHeader.GetSize() + abytInfo.Length)
                    {
                        Debug.WriteLine("Invalid response size for CommandID[{0}]", commandID);
                        break;
                    }
                    Buffer.BlockCopy(abytData, VNPHeader.GetSize(), abytInfo, 0, abytInfo.Length);
                    UpgradeMessage messageID = VNPProprietaryMsg.GetMessageID(abytInfo);
                    FirmwareType message = VNPProprietaryMsg.GetMessage(abytInfo);
                    
                    // Temperature is read only outside firmware mode. Other message IDs fall
                    // through to the upgrade handling below even here.
                    if (vnpFirmwareUpgradeSession == null)
                    {
                        FirmwareType baseTemperature = VNPProprietaryMsg.GetMessage2(abytInfo);
                        
                        if (messageID == UpgradeMessage.CAMERA_TEMPERATURE)
                        {
                            Debug.WriteLine("Current Temperature : [{0}], Base Temp. : [{1}]", (int)message, (int)baseTemperature);
                            // Equal values count as not low. For example, current 5 with base 5
                            // takes the else branch and disconnects with code 3.
                            if ((int)message < (int)baseTemperature) // low temperature
                            {
                                Debug.WriteLine("LOW TEMP");
                                if (OnTemperatureReceived != null)
                                {
                                    OnTemperatureReceived((int)message);
                                }
                            }
                            else // wrong / high temperature
                                vnpSession_OnDisconnected(3);

                            break;
                        }
                    }
                    
                    // DOWNLOAD_ACK goes to download progress; every other message ID goes to
                    // OnFirmwareUpgradeResponse.
                    if (messageID == UpgradeMessage.DOWNLOAD_ACK)
                    {
                        Debug.WriteLine("Read Acks from Edge..ReceivedBytes[{0}]", (int)message);
                        if (OnDownloadProgressed != null)
                        {
                            OnDownloadProgressed((int)message);
                        }
                    }
                    else if (messageID == UpgradeMessage.FWUPGRADE_UPDATING_ISP)
                    {
                        Debug.WriteLine("ISP Update Process : [{0}] %", (int)message);
                        if (OnFirmwareUpgradeResponse != null)
                        {
                            OnFirmwareUpgradeResponse(messageID, message);
                        }
                    }
                    else
                    {
                        Debug.WriteLine("UpgradeMessage = {0} FirmwareType = {1}", messageID, message);
                        if (OnFirmwareUpgradeResponse != null)
                        {
                            OnFirmwareUpgradeResponse(messageID, message);
                        }
                    }
                    break;
                }
                case CommandID.CMD_PRESET: OnCommandPreset(abytData); break;
                case CommandID.CMD_PTZ: OnCommandPtz(abytData); break;
                case CommandID.CMD_AREA_ZOOM:
                {
                    // Byte 21 selects the area-zoom reply kind; kinds other than the two below are
                    // only logged.
                    AreazoomCommand azCmd = (AreazoomCommand) abytData[21];
                    Debug.WriteLine("VNP Device Session CMD_AREA_ZOOM CMD={0}", azCmd);

                    if (azCmd == AreazoomCommand.GET_POSITION)
                    {
                        // The position starts 10 bytes after the VNP header as four Int32 values
                        // in machine byte order (mode, x, y, zoom), which is why 16 bytes are
                        // required.
                        int iOffset = VNPHeader.GetSize() + 10;
                        if (abytData.Length < iOffset + 16)
                        {
                            Debug.WriteLine("Invalid response size for CommandID[{0}]", commandID);
                            break;
                        }

                        int mode = BitConverter.ToInt32(abytData, iOffset);
                        int x = BitConverter.ToInt32(abytData, iOffset + 4);
                        int y = BitConverter.ToInt32(abytData, iOffset + 8);
                        int zoom = BitConverter.ToInt32(abytData, iOffset + 12);

                        Debug.WriteLine("mode x y z -> {0}, {1:X}, {2:X}, {3:X}", mode, x, y, zoom);

                        if (OnAreazoomPositionReceived != null)
                        {
                            OnAreazoomPositionReceived(mode, x, y, zoom);
                        }
                    }
                    else if (azCmd == AreazoomCommand.MOVE_POSITION)
                    {
                        int iOffset = VNPHeader.GetSize() + 10;
                        if (abytData.Length < iOffset + 16)
                        {
                            Debug.WriteLine("Invalid response size for CommandID[{0}]", commandID);
                            break;
                        }

                        int mode = BitConverter.ToInt32(abytData, iOffset);
                        int x = BitConverter.ToInt32(abytData, iOffset + 4);
                        int y = BitConverter.ToInt32(abytData, iOffset + 8);
                        int zoom = BitConverter.ToInt32(abytData, iOffset + 12);

                        Debug.WriteLine("mode x y z -> {0}, {1:X}, {2:X}, {3:X}", mode, x, y, zoom);

                        // Mode 0 reports nothing; mode 1 is passed to the host as 4 and other
                        // modes unchanged.
                        if (mode == 0x00)
                        {
                            break;
                        }
                        
                        if (mode == 0x01)
                        {
                            if (OnAreazoomPositionReceived != null)
                            {
                                OnAreazoomPositionReceived(4, x, y, zoom);
                            }
                        }
                        else
                        {
                            if (OnAreazoomPositionReceived != null)
                            {
                                OnAreazoomPositionReceived(mode, x, y, zoom);
                            }
                        }
                    }

                    break;
                }
                default: Debug.WriteLine("Unknown Response for CommandID[{0}]", commandID); break;
            }
        }

        /// <summary>
        /// On a failed login the code is reported and the run continues; after the live Start, the
        /// login monitor still times out 30 s later with code 1.
        /// </summary>
        private void OnCommandLogin(byte[] abytData)
        {
            if (!HasResponseCode(abytData))
            {
                Debug.WriteLine("Invalid response size for CMD_LOGIN");
                return;
            }
            int responseCode = GetResponseCode(abytData);
            Debug.WriteLine("VNP Device Session CMD_LOGIN : ResCode({0:x})", responseCode);
            if (responseCode != 0)
            {
                if (OnCommandResponsed != null)
                {
                    OnCommandResponsed(CommandID.CMD_LOGIN, responseCode);
                }
                return;
            }

            // Only the reference is cleared. The monitor thread wakes from its sleep, sees
            // _isLogin and returns.
            _loginMonitor = null;
            _isLogin = true;
            // The IDs are copied in place, so every later request sends the values from the latest
            // login.
            Buffer.BlockCopy(abytData, 5, _abytObjectID, 0, _abytObjectID.Length);
            Buffer.BlockCopy(abytData, 15, _abytDeviceSessionID, 0, _abytDeviceSessionID.Length);

            // Exactly one paired session is connected: media when present, otherwise firmware. A
            // failed connect returns before the watchdog starts.
            if (vnpMediaSession != null)
            {
                vnpMediaSession.Connect(_ipAddress, _devicePort, _abytDeviceSessionID);
                if (!vnpMediaSession.IsConnected)
                {
                    Debug.WriteLine("VNP Media Session connection was failed");
                    return;
                }
                Debug.WriteLine("VNP Media Session connection was successful");
            }
            else if (vnpFirmwareUpgradeSession != null)
            {
                vnpFirmwareUpgradeSession.Connect(_ipAddress, _devicePort, _abytDeviceSessionID);
                if (!vnpFirmwareUpgradeSession.IsConnected)
                {
                    Debug.WriteLine("VNP Firmware Upgrade Session connection was failed");
                    return;
                }
                Debug.WriteLine("VNP Firmware Upgrade Session connection was successful");
            }

            // At most one watchdog per run and none in firmware mode. Stop nulls the field so the
            // next login can start another.
            if (_monitorConnectThread == null && vnpFirmwareUpgradeSession == null)
            {
                _monitorConnectThread = new Thread(MonitorConnection);
                _monitorConnectThread.IsBackground = true;
                _monitorConnectThread.Start();
                Debug.WriteLine("monitorConnectThread started");
            }
        }

        private void OnCommandMediaRequest(byte[] abytData)
        {
            // The buffers are cleared before any check, so even a malformed or failed reply
            // discards buffered media.
            Debug.WriteLine("VNP All Buffers are cleared!");
            StreamVideoBuffer.Instance.Clear();
            StreamAudioBuffer.Instance.Clear();
            DecodedPictureBuffer.Instance.Clear();

            if (!HasResponseCode(abytData))
            {
                Debug.WriteLine("Invalid response size for CMD_MEDIA_REQUEST");
                return;
            }
            int responseCode = GetResponseCode(abytData);
            Debug.WriteLine("VNP Device Session CMD_MEDIA_REQUEST(mode = {0}) : ResCode({1:x})", _mode, responseCode);
            if (responseCode != 0)
            {
                if (OnCommandResponsed != null)
                {
                    OnCommandResponsed(CommandID.CMD_MEDIA_REQUEST, responseCode);
                }
                return;
            }

            byte[] abytMediaResponse = new byte[VNPMediaRequest.GetSize()];
            if (abytData.Length < VNPHeader.GetSize() + abytMediaResponse.Length)
            {
                Debug.WriteLine("Invalid response size for CMD_MEDIA_REQUEST");
                return;
            }
            Buffer.BlockCopy(abytData, VNPHeader.GetSize(), abytMediaResponse, 0, abytMediaResponse.Length);

            // TALK feeds the talk session and UPGRADE also marks the firmware session ready; every
            // other mode goes to the media session.
            MediaRequestMode responseMode = GetMediaResponseMode(abytMediaResponse);
            if (responseMode == MediaRequestMode.TALK)
            {
                vnpTalkSession.MediaSessionID = GetMediaSessionID(abytMediaResponse);
            }
            else if (responseMode == MediaRequestMode.UPGRADE)
            {
                vnpFirmwareUpgradeSession.MediaSessionID = GetMediaSessionID(abytMediaResponse);
                vnpFirmwareUpgradeSession.IsReady = true;
            }
            else
            {
                vnpMediaSession.MediaSessionID = GetMediaSessionID(abytMediaResponse);
            }

            // In search mode, playback starts as soon as the reply arrives, and the heartbeat flag
            // is set to give the watchdog a fresh window.
            if (_mode == (int)MediaRequestMode.SEARCH)
            {
                _isHeartBeatReceived = true;
                Debug.WriteLine("_isHeartBeatReceived : " + _isHeartBeatReceived + "  SearchPlay() started");
                SearchPlay();
            }
        }

        /// <summary>
        /// On success only the sub-command in byte 0 of the body is logged; failures are reported
        /// through OnCommandResponsed.
        /// </summary>
        private void OnCommandSearchControl(byte[] abytData)
        {
            if (!HasResponseCode(abytData))
            {
                Debug.WriteLine("Invalid response size for CMD_SEARCH_CONTROL");
                return;
            }
            int responseCode = GetResponseCode(abytData);
            if (responseCode != 0)
            {
                if (OnCommandResponsed != null)
                {
                    OnCommandResponsed(CommandID.CMD_SEARCH_CONTROL, responseCode);
                }
                return;
            }

            byte[] abytSearchControl = new byte[VNPSearchControl.GetSize()];
            if (abytData.Length < VNPHeader.GetSize() + abytSearchControl.Length)
            {
                Debug.WriteLine("Invalid response size for CMD_SEARCH_CONTROL");
                return;
            }
            Buffer.BlockCopy(abytData, VNPHeader.GetSize(), abytSearchControl, 0, abytSearchControl.Length);
            Debug.WriteLine("VNP Device Session CMD_SEARCH_CONTROL({0}) : ResCode({1:x})", (SearchControlCommandID)abytSearchControl[0], responseCode);
        }

        private void OnCommandDeviceEvent(byte[] abytData)
        {
            Debug.WriteLine("VNP Device Session CMD_DEVICE_EVENT(LIVE)) DataSize={0}", abytData.Length);

            byte[] abytDeviceEvent = new byte[VNPDeviceEvent.GetSize()];
            if (abytData.Length < VNPHeader.GetSize() + abytDeviceEvent.Length)
            {
                Debug.WriteLine("Invalid response size for CMD_DEVICE_EVENT");
                return;
            }
            Buffer.BlockCopy(abytData, VNPHeader.GetSize(), abytDeviceEvent, 0, abytDeviceEvent.Length);
            ushort eventType = VNPDeviceEvent.GetEventType(abytDeviceEvent);
            int alarmPort = VNPDeviceEvent.GetAlarmPort(abytDeviceEvent);
            Debug.WriteLine("****EVTTYPE : {0}, PORT : {1}", (EventType)eventType, alarmPort);

            // These type values only choose the log format; every event, listed or not, is
            // forwarded to OnEventOccurred.
            if (eventType == 2 || eventType == 11 || eventType == 267)
            {
                Debug.WriteLine("VNP Device Session CMD_DEVICE_EVENT(LIVE)) EVTTYPE[{0}] PORT[{1}]", (EventType)eventType, alarmPort);
            }
            else if (eventType == 16)
            {
                Debug.WriteLine("VNP Device Session CMD_DEVICE_EVENT(LIVE)) EVTTYPE[{0}] IV-RULE[{1}]", (EventType)eventType, (IVRule)alarmPort);
            }
            else if (eventType == 0 || eventType == 1)
            {
                Debug.WriteLine("VNP Device Session CMD_DEVICE_EVENT(LIVE)) EVTTYPE[{0}]]", (EventType)eventType);
            }

            if (OnEventOccurred != null)
            {
                OnEventOccurred((EventType)eventType, alarmPort);
            }
        }

        /// <summary>
        /// Only GETLIST replies are parsed; the other preset sub-commands are only logged.
        /// </summary>
        private void OnCommandPreset(byte[] abytData)
        {
            PresetCommand presetCommand = (PresetCommand)abytData[21];
            Debug.WriteLine("VNP Device Session CMD_PRESET CMD={0}", presetCommand);
            if (presetCommand != PresetCommand.GETLIST)
            {
                return;
            }

            // Each entry is read from its start offset: the index byte at +10 and a 16-byte UTF-8
            // name at +11 with NULs trimmed. An entry with index 3 and name "Gate" padded with
            // NULs yields "3:Gate,". Append(byte) writes the number in decimal.
            int offset = VNPHeader.GetSize() + 11;
            if (abytData.Length < offset + 19 * VNPPresetUnit.GetSize() + 11 + 16)
            {
                Debug.WriteLine("Invalid response size for CMD_PRESET");
                return;
            }
            StringBuilder presetList = new StringBuilder();
            for (int i = 0; i < VNPPresetUnit.LIST_COUNT; i++)
            {
                presetList.Append(abytData[offset + 10]);
                presetList.Append(":");
                string presetName = Encoding.UTF8.GetString(abytData, offset + 11, 16).Trim('\0');
                presetList.Append(presetName);
                presetList.Append(",");
                offset += VNPPresetUnit.GetSize();
            }
            Debug.WriteLine("PRESET LIST ==> " + presetList.ToString());

            if (OnPresetListReceived != null)
            {
                OnPresetListReceived(presetList.ToString());
            }
        }

        /// <summary>
        /// PTZ replies are logged by sub-command and raise no event.
        /// </summary>
        private void OnCommandPtz(byte[] abytData)
        {
            PTZCommand ptzCommand = (PTZCommand)abytData[21];
            Debug.WriteLine("VNP Device Session CMD_PTZ CMD={0}", ptzCommand);
        }

        /// <summary>
        /// Uses the login IDs and the stored _profileID, so it must follow a successful login.
        /// </summary>
        public void MediaRequest(int mode, int connPairID)
        {
            vnpDeviceSession.SendMediaRequest(mode, connPairID, _abytObjectID, _abytDeviceSessionID, _profileID);
        }

        /// <summary>
        /// The explicit window and event type are passed through; _profileID is still sent.
        /// </summary>
        public void MediaRequest(int mode, int connPairID, byte[] abytStarttime, byte[] abytEndtime, int eventType)
        {
            vnpDeviceSession.SendMediaRequest(mode, connPairID, _abytObjectID, _abytDeviceSessionID, _profileID, abytStarttime, abytEndtime, eventType);
        }


        /// <summary>
        /// The search runs on the sessions the live start opened, on the same device: the event
        /// types are kept for ReqFindPlaybackList, which turns the stream to playback.
        /// </summary>
        public void ConnectToSearchEngine(string ipAddress, int vlID, int eventTypes, int dateIndex, int devicePort)
        {
            Debug.WriteLine("ConnectToSearchEngine VL {0} events {1} date {2}", vlID, eventTypes, dateIndex);
            _eventType = eventTypes;
        }

        /// <summary>
        /// Asks for playback (mode 48) of the recordings from the start of the given day over the
        /// span that dateIndex names: 1 is 20 hours, 2 is 8 hours, 3 is 7 days, 4 is 24 days, any
        /// other 1 day. The reply starts it with SearchPlay.
        /// </summary>
        public void ReqFindPlaybackList(int year, int month, int day, int dateIndex, int count)
        {
            // Midnight of the given day; an invalid date makes the DateTime constructor throw
            // ArgumentOutOfRangeException. count is only logged.
            DateTime start = new DateTime(year, month, day);
            TimeSpan span = dateIndex == 1 ? TimeSpan.FromHours(20) : dateIndex == 2 ? TimeSpan.FromHours(8)
                : dateIndex == 3 ? TimeSpan.FromDays(7) : dateIndex == 4 ? TimeSpan.FromDays(24) : TimeSpan.FromDays(1);
            Debug.WriteLine("ReqFindPlaybackList {0:yyyy-MM-dd} + {1}, at most {2}", start, span, count);
            // Switching to SEARCH makes the reply start SearchPlay and makes the timeouts and
            // disconnect codes use their search values.
            _mode = (int)MediaRequestMode.SEARCH;
            _abytStarttime = VNPMediaRequest.TimeToByte(start);
            // For example, dateIndex 2 gives an end eight hours after midnight of the start day.
            _abytEndtime = VNPMediaRequest.TimeToByte(start + span);
            MediaRequest(_mode, vnpMediaSession.GetSessionPairID(), _abytStarttime, _abytEndtime, _eventType);
        }

        /// <summary>
        /// Plays from _abytStarttime, using the media session ID from the last media-request reply.
        /// </summary>
        public void SearchPlay()
        {
            vnpDeviceSession.SendMediaSearchPlay(vnpMediaSession.MediaSessionID, _abytObjectID, _abytDeviceSessionID, _abytStarttime);
        }

        /// <summary>
        /// Sends the same IDs and start time as SearchPlay, but as a pause.
        /// </summary>
        public void SearchPause()
        {
            vnpDeviceSession.SendMediaSearchPause(vnpMediaSession.MediaSessionID, _abytObjectID, _abytDeviceSessionID, _abytStarttime);
        }

        /// <summary>
        /// Each pass clears _isHeartBeatReceived and sleeps 7 s. The next pass disconnects (4 in
        /// search, 0 otherwise) if no heartbeat reply set it again. Since requests go out every 5
        /// s, a healthy link puts at least one reply into most 7 s windows. The disconnect clears
        /// _isRunning, which ends this loop.
        /// </summary>
        private void MonitorConnection()
        {
            // A watchdog asleep through a Stop and the next Start leaves its loop to the new one.
            while (_isRunning && _monitorConnectThread == Thread.CurrentThread)
            {
                if (!_isHeartBeatReceived)
                {
                    Debug.WriteLine("NO HEARTBEAT");
                    if (_mode == (int)MediaRequestMode.SEARCH)
                    {
                        Debug.WriteLine("The search moves abnormal.");
                        vnpSession_OnDisconnected(4);
                    }
                    else
                    {
                        Debug.WriteLine("Heartbeat terminated");
                        vnpSession_OnDisconnected(0);
                    }
                }
                else
                {
                    _isHeartBeatReceived = false;
                    Thread.Sleep(7000);
                }
            }
        }

        private void HandleHeartBeat()
        {
            // Heartbeats start only after the first pair-connection response sets _heartBeatEvent.
            // Until then this thread parks here and sends nothing, and it leaves once the run ends.
            while (!_heartBeatEvent.WaitOne(500) && _isRunning)
            {
            }
            while (_isRunning)
            {
                Thread.Sleep(5000);

                // Checked again after the sleep, so no request goes out after a stop that came
                // during the sleep.
                if (!_isRunning)
                {
                    break;
                }

                // While the device session is down, a heartbeat is skipped rather than queued.
                if (vnpDeviceSession != null && vnpDeviceSession.IsConnected)
                {
                    Debug.WriteLine("vnpDeviceSession.SendHeartBeatRequest({0},{1})",
                        _abytObjectID.ToString(),
                        _abytDeviceSessionID.ToString());
                    vnpDeviceSession.SendHeartBeatRequest(_abytObjectID, _abytDeviceSessionID);
                }
            }
        }
        #region PTZ
        /// <summary>
        /// Every PTZ, preset, pan, scan and pattern method below sends one command only while the
        /// device session is connected; otherwise the call does nothing.
        /// </summary>
        public void PtzUp(int value)
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected)
            {
                vnpDeviceSession.SendPtzRequest(_abytObjectID, _abytDeviceSessionID,
                    PTZCommand.UP, value);
            }
        }

        public void PtzDown(int value)
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected)
            {
                vnpDeviceSession.SendPtzRequest(_abytObjectID, _abytDeviceSessionID,
                    PTZCommand.DOWN, value);
            }
        }

        public void PtzLeft(int value)
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected)
            {
                vnpDeviceSession.SendPtzRequest(_abytObjectID, _abytDeviceSessionID,
                    PTZCommand.LEFT, value);
            }
        }

        public void PtzRight(int value)
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected)
            {
                vnpDeviceSession.SendPtzRequest(_abytObjectID, _abytDeviceSessionID,
                    PTZCommand.RIGHT, value);
            }
        }

        public void PtzUpLeft(int value)
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected)
            {
                vnpDeviceSession.SendPtzRequest(_abytObjectID, _abytDeviceSessionID,
                    PTZCommand.UP_LEFT, value);
            }
        }

        public void PtzUpRight(int value)
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected)
            {
                vnpDeviceSession.SendPtzRequest(_abytObjectID, _abytDeviceSessionID,
                    PTZCommand.UP_RIGHT, value);
            }
        }

        public void PtzDownLeft(int value)
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected)
            {
                vnpDeviceSession.SendPtzRequest(_abytObjectID, _abytDeviceSessionID,
                    PTZCommand.DOWN_LEFT, value);
            }
        }

        public void PtzDownRight(int value)
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected)
            {
                vnpDeviceSession.SendPtzRequest(_abytObjectID, _abytDeviceSessionID,
                    PTZCommand.DOWN_RIGHT, value);
            }
        }

        public void ZoomIn(int value)
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected)
            {
                vnpDeviceSession.SendPtzRequest(_abytObjectID, _abytDeviceSessionID,
                    PTZCommand.ZOOM_IN, value);
            }
        }

        public void ZoomOut(int value)
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected)
            {
                vnpDeviceSession.SendPtzRequest(_abytObjectID, _abytDeviceSessionID,
                    PTZCommand.ZOOM_OUT, value);
            }
        }

        /// <summary>
        /// Sent as its own PTZ command, carrying the value like the movement commands.
        /// </summary>
        public void PtzStop(int value)
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected)
            {
                vnpDeviceSession.SendPtzRequest(_abytObjectID, _abytDeviceSessionID,
                    PTZCommand.STOP, value);
            }
        }
        #endregion

        #region Preset
        /// <summary>
        /// Only GETLIST replies raise an event, so a move, add or delete gets no confirmation
        /// beyond a log line.
        /// </summary>
        public void MovePreset(int presetIndex, string presetName)
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected)
            {
                vnpDeviceSession.SendPresetRequest(_abytObjectID, _abytDeviceSessionID,
                    PresetCommand.MOVE, presetIndex, presetName);
            }
        }

        public void AddPreset(int presetIndex, string presetName)
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected)
            {
                vnpDeviceSession.SendPresetRequest(_abytObjectID, _abytDeviceSessionID,
                    PresetCommand.ADD, presetIndex, presetName);
            }
        }

        public void DeletePreset(int presetIndex, string presetName)
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected)
            {
                vnpDeviceSession.SendPresetRequest(_abytObjectID, _abytDeviceSessionID,
                   PresetCommand.DELETE, presetIndex, presetName);
            }
        }

        /// <summary>
        /// Index 0 and a null name are sent because this sub-command needs neither.
        /// </summary>
        public void DeleteAllPreset()
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected)
            {
                vnpDeviceSession.SendPresetRequest(_abytObjectID, _abytDeviceSessionID,
                        PresetCommand.DELETE_ALL, 0, null);
            }
        }

        /// <summary>
        /// The list arrives later through OnCommandPreset as OnPresetListReceived.
        /// </summary>
        public void GetPresetList()
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected)
            {
                vnpDeviceSession.SendPresetRequest(_abytObjectID, _abytDeviceSessionID,
                    PresetCommand.GETLIST, 0, null);
            }
        }
        #endregion

        #region AutoPan
        public void StartAutoPan()
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected)
            {
                vnpDeviceSession.SendAutoPanRequest(_abytObjectID, _abytDeviceSessionID,
                            AutoPanCommand.START);
            }
        }

        public void StopAutoPan()
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected)
            {
                vnpDeviceSession.SendAutoPanRequest(_abytObjectID, _abytDeviceSessionID,
                            AutoPanCommand.STOP);
            }
        }
        #endregion

        #region Scan
        public void StartScan()
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected)
            {
                vnpDeviceSession.SendScanRequest(_abytObjectID, _abytDeviceSessionID,
                            ScanCommand.START);
            }
        }

        public void StopScan()
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected)
            {
                vnpDeviceSession.SendScanRequest(_abytObjectID, _abytDeviceSessionID,
                            ScanCommand.STOP);
            }
        }
        #endregion

        #region Pattern
        public void StartPattern()
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected)
            {
                vnpDeviceSession.SendPatternRequest(_abytObjectID, _abytDeviceSessionID,
                            PatternCommand.START);
            }
        }

        public void StopPattern()
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected)
            {
                vnpDeviceSession.SendPatternRequest(_abytObjectID, _abytDeviceSessionID,
                            PatternCommand.STOP);
            }
        }
        #endregion

        /// <summary>
        /// Focus uses the same PTZ request path with its own sub-command.
        /// </summary>
        public void SetFocusNear(int value)
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected)
            {
                vnpDeviceSession.SendPtzRequest(_abytObjectID, _abytDeviceSessionID,
                    PTZCommand.FOCUS_NEAR, value);
            }
        }

        public void SetFocusFar(int value)
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected)
            {
                vnpDeviceSession.SendPtzRequest(_abytObjectID, _abytDeviceSessionID,
                    PTZCommand.FOCUS_FAR, value);
            }
        }

        /// <summary>
        /// With AZMode 0 the inputs are rescaled. For example, x 0.75 becomes 0.75/0.009375 = 80, y
        /// 0.625 becomes (0.625+5)/0.01125 = 500, and zoom 40000 becomes 7232. Other modes pass the
        /// values unchanged. Convert.ToInt32 on a decimal rounds halves to the nearest even number,
        /// and Convert.ToDecimal throws OverflowException for NaN or huge doubles.
        /// </summary>
        public void SetAreaZoom(double x, double y, int zoom, int AZMode)
        {
            Debug.WriteLine("SetAreaZoom {0}, {1}, {2:X}", x, y, zoom);
            if (AZMode == 0)
            {
                y = y + 5;
                x = x/0.009375;
                y = y/0.01125;
                zoom = zoom - 32768;
            }

            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected)
            {
                vnpDeviceSession.SendAreazoomMoveRequest(_abytObjectID, _abytDeviceSessionID,
                        Convert.ToInt32(Convert.ToDecimal(x)), Convert.ToInt32(Convert.ToDecimal(y)), zoom);
            }
        }

        /// <summary>
        /// The rectangle and both sizes are forwarded unchanged; no scaling happens in this method.
        /// </summary>
        public void SetAreaZoom2(int left, int top, int right, int bottom, int screen_width, int screen_height, int src_width, int src_height)
        {
            Debug.WriteLine("SetAreaZoom2 {0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}", 
                left, top, right, bottom, screen_width, screen_height, src_width, src_height);

            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected)
            {
                vnpDeviceSession.SendAreazoomMoveRequest2(_abytObjectID, _abytDeviceSessionID, left, top, right, bottom, screen_width, screen_height, src_width, src_height);
            }
        }

        /// <summary>
        /// The answer arrives as an area-zoom GET_POSITION reply and is raised through
        /// OnAreazoomPositionReceived.
        /// </summary>
        public void SendGetAreaZoomPositionRequest()
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected)
            {
                vnpDeviceSession.SendAreazoomGetPosRequest(_abytObjectID, _abytDeviceSessionID);
            }
        }

        /// <summary>
        /// The reply comes back under CMD_PTZ_MOVE. Outside firmware mode, it raises
        /// OnTemperatureReceived or disconnects with code 3.
        /// </summary>
        public void SendProprietaryMsgRequest()
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected)
            {
                vnpDeviceSession.SendProprietaryMsgRequest(_abytObjectID, _abytDeviceSessionID, (int)UpgradeMessage.CAMERA_TEMPERATURE);
            }
        }
    }
}
