/*
 * Runs the control's camera stream. StartLivePlay builds the media sources and a VNPClient,
 * connects on a BackgroundWorker, then attaches the sources to the viewers on the UI thread.
 * StartSearch swaps those sources for playback sources on the same client. StopPlay is the common
 * teardown: it unhooks frame delivery, stops the client and closes the sources, and several
 * recovery paths (disconnect, source error, temperature report, leaving playback, the periodic
 * refresh) run StopPlay and then StartLivePlay through the dispatcher. Fields such as _VNPClient,
 * the two sources, _isRunning and _pageMode are read and written by both UI-thread code and
 * background threads started here. Script-callable members let the host page toggle buttons, set
 * the mode used for area scaling and build area coordinate text.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SELRELIA.DRAMEREL.VNPStreamer;
using SELRELIA.DRAMEREL.VNPMedia;
using System.ComponentModel;
using WebViewer.Resources;
using System.Xml.Serialization;

namespace WebViewer
{
    [ScriptableType]
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Builds coordinate text for four areas from the _privacyRect canvas rectangles and stores
        /// it in _xmldata; nothing is sent here. Each area gets two corner points: top-left, and
        /// top-left plus width and height, scaled from canvas units. For example, with mega mode 2
        /// and not wide, a rectangle at left 10, top 20, width 100, height 50 gives points (60, 84)
        /// and (660, 295), since 20 × 4.21875 = 84.375 and 70 × 4.21875 = 295.3125 are truncated.
        /// </summary>
        [ScriptableMember]
        public void SetCGIMDArea()
        {
            StringBuilder xmlstring = new StringBuilder();
            double yOffset = 0;

            // Scales default to 4 on both axes for any mode other than 2 or 3.
            double xScale = 4;
            double yScale = 4;
            if (_megaMode == 2)//30fps mode
            {
                xScale = 6.0;
                yScale = 4.21875;
            }
            else if (_megaMode == 3)//query mode
            {
                xScale = 6.4;
                yScale = 6.0;
            }
            // Wide mode replaces only the vertical scale and adds a vertical offset; the
            // horizontal scale still comes from the mega mode. With top 20, the Y value becomes
            // (int)(20 × 2.8125) + 152 = 56 + 152 = 208.
            if (_iswide)
            {
                yScale = 2.8125;
                yOffset = 152;
            }


            for (int areanum = 0; areanum < 4; areanum++)
            {
                xmlstring.AppendLine("<ObjectArea" + areanum + ">");
                // NumPoint depends only on _IVandMDRectValid, but the points below are still
                // written from the rectangle when one exists. A null rectangle writes zeros for
                // every coordinate.
                if (!_IVandMDRectValid[areanum])
                    xmlstring.Append("<NumPoint>0</NumPoint>");
                else
                    xmlstring.Append("<NumPoint>2</NumPoint>");
                xmlstring.Append("<MDPoint0>");
                xmlstring.Append("<PosX>");
                if (_privacyRect[areanum] == null)
                    xmlstring.Append("0");
                else
                    xmlstring.Append((int)((double)_privacyRect[areanum].GetValue(Canvas.LeftProperty) * xScale));

                xmlstring.AppendLine("</PosX>");
                xmlstring.Append("<PosY>");
                if (_privacyRect[areanum] == null)
                    xmlstring.Append("0");
                else
                    xmlstring.Append((int)((double)_privacyRect[areanum].GetValue(Canvas.TopProperty) * yScale) + yOffset);

                xmlstring.AppendLine("</PosY>");
                xmlstring.Append("</MDPoint0>");
                xmlstring.Append("<MDPoint1>");
                xmlstring.Append("<PosX>");
                if (_privacyRect[areanum] == null)
                    xmlstring.Append("0");
                else
                    xmlstring.Append((int)(((double)_privacyRect[areanum].GetValue(Canvas.LeftProperty) + _privacyRect[areanum].Width) * xScale));

                xmlstring.AppendLine("</PosX>");
                xmlstring.Append("<PosY>");
                if (_privacyRect[areanum] == null)
                    xmlstring.Append("0");
                else
                    xmlstring.Append((int)(((double)_privacyRect[areanum].GetValue(Canvas.TopProperty) + _privacyRect[areanum].Height) * yScale) + yOffset);

                xmlstring.AppendLine("</PosY>");
                xmlstring.Append("</MDPoint1>");

                xmlstring.AppendLine("</ObjectArea" + areanum + ">");
            }

            // Any text equal to the full scaled control width is lowered by one; for example, a
            // width of 640 with xScale 4 turns "2560" into "2559".
            xmlstring.Replace((this.Width * xScale).ToString(), (this.Width * xScale - 1).ToString());
            _xmldata = xmlstring.ToString();
            Debug.WriteLine("SetMDArea() : " + _xmldata);
        }

        /// <summary>
        /// Any value other than 1 collapses the button; the same rule holds for the listen and
        /// full-screen setters below.
        /// </summary>
        [ScriptableMember]
        public void SetTalkButtonVisible(int visible)
        {
            TalkBtn.Visibility = (visible == 1 ? Visibility.Visible : Visibility.Collapsed);
        }

        [ScriptableMember]
        public void SetListenButtonVisible(int visible)
        {
            ListenBtn.Visibility = (visible == 1 ? Visibility.Visible : Visibility.Collapsed);
        }

        [ScriptableMember]
        public void SetFullScreenButtonVisible(int visible)
        {
            // The value is kept so that OnDisconnect can restore the full-screen button's
            // visibility after hiding it.
            _bIsFullScreenBtnVisible = visible;
            FullScreenBtn.Visibility = (visible == 1 ? Visibility.Visible : Visibility.Collapsed);
        }

        /// <summary>
        /// Stores the mode that SetCGIMDArea reads; only 2 and 3 change its scale factors.
        /// </summary>
        [ScriptableMember]
        public void SetMegaMode(int mode)
        {
            _megaMode = mode;
        }  


        /// <summary>
        /// Starts the background counter that forces a reconnect after a long live session.
        /// </summary>
        private void StartDisplayHandler()
        {
            Debug.WriteLine("[SNx-5200] StartDisplayHandler()");
            // Dropping the old reference does not stop a thread started earlier. A second call
            // leaves two counters running against the same _livePlayMinutes.
            _DisplayHandler = null;
            _DisplayHandler = new Thread(DisplayReconnect);
            _DisplayHandler.IsBackground = true;
            _DisplayHandler.Start();
            // The counter is set after the thread starts, but the thread sleeps a full minute
            // before its first check, so it sees this value.
            _livePlayMinutes = 1;
        }
        /// <summary>
        /// Counts minutes of live play. The counter holds k at the k-th check after startup, so the
        /// first forced disconnect comes after 180 one-minute sleeps. After it fires, the counter
        /// is reset to 1 and then incremented in the same pass.
        /// </summary>
        private void DisplayReconnect()
        {
            Debug.WriteLine("[SNx-5200] DisplayReconnect() _livePlayMinutes : " + _livePlayMinutes);
            while (true)
            {
                // A negative _livePlayMinutes is the only exit from this loop.
                if (_livePlayMinutes < 0)
                    break;
                else
                {
                    Thread.Sleep(60000);
                    if (_livePlayMinutes == 180)//3hour calculation OnError, not reconnect now. wait 1 minutes and reconnect~!
                    {
                        // Mode 1 takes OnDisconnect's general branch, which tears down on the UI
                        // thread and, in live-type page modes, starts a reconnect thread.
                        OnDisconnect(1);
                        Debug.WriteLine("[SNx-5200] The time is now. Reconnect !!!!");
                        _livePlayMinutes = 1;
                    }
                    _livePlayMinutes++;
                    Debug.WriteLine("[SNx-5200] DisplayReconnect()2 _livePlayMinutes : " + _livePlayMinutes);
                }
            }
        }
        /// <summary>
        /// Creates the live media sources for the current codec, wires a new VNPClient to them and
        /// to this page's handlers, and connects off the UI thread. Each branch ends by replacing
        /// _VNPMediaVideoSource, so the caller must already have closed the previous sources
        /// through StopPlay.
        /// </summary>
        private void StartLivePlay()
        {
            TemperatureDisplay.Visibility = Visibility.Collapsed;
            string modelname = Application.Current.Host.InitParams["model"];
            // An invalid video codec ends the attempt with a message and a full stop, before any
            // client is created.
            if (_videoCodecType == CodecType.CODEC_INVALID)
            {
                MessageBox.Show(WebViewer.Resources.Strings.FAILURE);
                Debug.WriteLine("StopPlay() : 5");
                StopPlay();
                return;
            }
            else if (_videoCodecType == CodecType.CODEC_QUAVILOR_H264)
            {
                // For H264 the last source argument differs by model list: 2000000, 1500000 or
                // 1000000 for the listed models, and 3000000 for all others.
                if (Application.Current.Host.InitParams["model"].Equals("SNP-3120V")
                    || Application.Current.Host.InitParams["model"].Equals("SNV-3120")
                    || Application.Current.Host.InitParams["model"].Equals("SNP-3120VH")
                    || Application.Current.Host.InitParams["model"].Equals("SNP-3120")
                    || Application.Current.Host.InitParams["model"].Equals("SPE-1600R")
                    || Application.Current.Host.InitParams["model"].Equals("SPE-400")
                    || Application.Current.Host.InitParams["model"].Equals("SPE-100"))
                {//SNP-3120V 2Mbps
                    _VNPMediaVideoSource = new VNPMediaVideoStreamSource(_width, _height, _videoCodecType, 100, 2000000);
                    if (!_isNoAudio)
                        _VNPMediaAudioSource = new VNPMediaAudioStreamSource(_audioCodecType, 100);
                }
                else if (Application.Current.Host.InitParams["model"].Equals("SNB-1000") || Application.Current.Host.InitParams["model"].Equals("SND-1010"))
                {
                    _VNPMediaVideoSource = new VNPMediaVideoStreamSource(_width, _height, _videoCodecType, 100, 1500000, true);
                }
                else if (Application.Current.Host.InitParams["model"].Equals("SNB-7000")
                    || Application.Current.Host.InitParams["model"].Equals("SNB-6000")
                    || Application.Current.Host.InitParams["model"].Equals("SNV-7080")
                    || Application.Current.Host.InitParams["model"].Equals("SNV-6080")
                    || Application.Current.Host.InitParams["model"].Equals("SND-7080")
                    || Application.Current.Host.InitParams["model"].Equals("SND-6080"))
                {//SNB-7000 1Mbps
                    _VNPMediaVideoSource = new VNPMediaVideoStreamSource(_width, _height, _videoCodecType, 100, 1000000);
                    if (!_isNoAudio)
                        _VNPMediaAudioSource = new VNPMediaAudioStreamSource(_audioCodecType, 100);
                }

                else
                {
                    _VNPMediaVideoSource = new VNPMediaVideoStreamSource(_width, _height, _videoCodecType, 100, 3000000);
                    if (!_isNoAudio)
                        _VNPMediaAudioSource = new VNPMediaAudioStreamSource(_audioCodecType, 100);
                }

                // Frame rates from 1 to 5 inclusive get a previous count of 30; a rate of 0 or
                // anything above 5 leaves the source's default.
                if ( _h264fps > 0 && _h264fps <= 5)
                {
                    _VNPMediaVideoSource.SetPrevCount(30); //add for 1fps
                }
            }
            else
            {
                _VNPMediaVideoSource = new VNPMediaVideoStreamSource(_width, _height, _videoCodecType, 100);
                if (!_isNoAudio)
                    _VNPMediaAudioSource = new VNPMediaAudioStreamSource(_audioCodecType, 100);
            }

            // The client's events are hooked before Start runs, so frames and events delivered
            // during connection already reach the sources and handlers.
            _VNPClient = new VNPClient();

            _VNPClient.MODELNAMESET(modelname);
            _VNPClient.OnVideoFrameCompleted += _VNPMediaVideoSource.OnVideo;
            if (!_isNoAudio)
                _VNPClient.OnAudioFrameCompleted += _VNPMediaAudioSource.OnAudio;
            _VNPClient.OnEventOccurred += OnEvent;
            _VNPClient.OnDisconnected += OnDisconnect;
            _VNPClient.OnFrameTimeDisplayed += OnFrameTimeDisplayed;
            _VNPClient.OnCommandResponsed += OnCommandResponsed;
            _VNPClient.OnPresetListReceived += OnPresetListReceived;
            _VNPClient.OnAreazoomPositionReceived += OnAreazoomPositionReceived;
            _VNPClient.OnTemperatureReceived += _VNPClient_OnTemperatureReceived;//add low temp alarm
            _VNPMediaVideoSource.OnError += VNPClient_OnError;
            // With the jpegfps thinning on, MJPEG frames go through its rate table; otherwise the
            // JPEG decode thread takes them.
            if (_isJpegFrameControl)
                _VNPMediaVideoSource.OnFrameTimeDisplayed += OnFrameTimeDisplayed;

            BackgroundWorker worker = new BackgroundWorker();
            // The blocking Start call runs on the worker thread, keeping the UI responsive while
            // the connection is made.
            worker.DoWork += (s, e) =>
            {
                // The video policy is always requested and the audio policy is added unless the
                // audio codec is invalid; with an invalid audio codec the mask is just the video
                // value.
                _VNPClient.Start((int)PolicyType.VNP_POLICY_VIDEO
                                        | (_audioCodecType == CodecType.CODEC_INVALID ? 0
                                                : (int)PolicyType.VNP_POLICY_AUDIO), _ipAddress, _devicePort, _profileID, _username, _password);
                Debug.WriteLine("CONNNECT OK.....");
            };
            worker.RunWorkerAsync();
            // The completion handler runs on the thread that created the worker, here the UI
            // thread, so it may touch the viewers directly.
            worker.RunWorkerCompleted += (s, e) =>
            {
                // The source can be gone by now if a stop ran while the connection was still being
                // made.
                if (_VNPMediaVideoSource == null)
                {
                    Debug.WriteLine("No VNP Video Source!");
                    Debug.WriteLine("StopPlay() : 6");
                    StopPlay();
                    _isFailedPlay = true;
                    return;
                }

                try
                {
                    VNPViewer.SetSource(_VNPMediaVideoSource);
                    VNPViewer.Play();
                    if (!_isNoAudio)
                    {
                        VNPSound.SetSource(_VNPMediaAudioSource);
                        VNPSound.Play();
                    }
                }
                catch
                {
                    Debug.WriteLine("StopPlay() : 7");
                    StopPlay();
                    _isFailedPlay = true;
                    System.Diagnostics.Debug.WriteLine("ERRoRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRR!");
                    // This blocks the UI thread for three seconds and then calls the host page's
                    // "Refresh" script function.
                    Thread.Sleep(3000);
                    HtmlPage.Window.Invoke("Refresh", "");
                    // StopPlay cleared the source, so no JPEG decode thread is started for it.
                    return;
                }
                // MJPEG frames are not played by the media element: they are pulled by a decode
                // thread and shown in the image control. Other codecs play in VNPViewer.
                if (_videoCodecType == CodecType.CODEC_QUAVILOR_MJPEG)
                {
                    VNPViewer.Visibility = Visibility.Collapsed;
                    VNPJpgViewer.Visibility = Visibility.Visible;
                    _isJpegDecodeError = false;
                    _isRunning = true;
                    _jpegDecoder = new Thread(DecodeAndRenderJPEGFrame);
                    _jpegDecoder.IsBackground = true;
                    _jpegDecoder.Start();
                }
                else
                {
                    VNPViewer.Visibility = Visibility.Visible;
                    VNPJpgViewer.Visibility = Visibility.Collapsed;
                }
                   
            };
        }
        private void PauseLivePlay()
        {
            Dispatcher.BeginInvoke(() =>
            {
            });
        }
        /// <summary>
        /// Hides the temperature readout; the dispatched action does nothing.
        /// </summary>
        private void ResumeLivePlay()
        {
            TemperatureDisplay.Visibility = Visibility.Collapsed;
            Dispatcher.BeginInvoke(() =>
            {
            });
        }
        /// <summary>
        /// Switches the existing client from live view to recorded playback: it builds playback
        /// sources, connects to the client's search engine and requests a list of recordings.
        /// </summary>
        private void StartSearch()
        {
            // The live sources take no more frames and are closed, which also ends a JPEG decode
            // thread waiting on them; the playback sources below take their place.
            _VNPClient.OnVideoFrameCompleted -= _VNPMediaVideoSource.OnVideo;
            if (!_isNoAudio)
                _VNPClient.OnAudioFrameCompleted -= _VNPMediaAudioSource.OnAudio;
            _VNPMediaVideoSource.OnFrameTimeDisplayed -= OnFrameTimeDisplayed;
            _VNPMediaVideoSource.Close();
            if (!_isNoAudio)
                _VNPMediaAudioSource.Close();
            if (_videoCodecType == CodecType.CODEC_INVALID)
            {
                MessageBox.Show(WebViewer.Resources.Strings.FAILURE);
                Debug.WriteLine("StopPlay() : 9");
                StopPlay();
                return;
            }
            else if (_videoCodecType == CodecType.CODEC_QUAVILOR_H264)
            {
                // The H264 playback source depends on the model name: names containing that number
                // get 3000000, all others get -210000 with the extra flag false. Audio always uses
                // G726 here, whatever codec live view had.
                if (Application.Current.Host.InitParams["model"].Contains("5200"))//for SNx-5200
                {
                    _VNPMediaVideoSource = new VNPMediaVideoStreamSource(_width, _height, _videoCodecType, 15, 3000000);
                }
                else
                {
                    _VNPMediaVideoSource = new VNPMediaVideoStreamSource(_width, _height, _videoCodecType, 15, -210000, false);
                }
                if (!_isNoAudio)
                    _VNPMediaAudioSource = new VNPMediaAudioStreamSource(CodecType.CODEC_G726, 100);
                _VNPMediaVideoSource.SetPrevCount(15);
            }
            else
            {
                _VNPMediaVideoSource = new VNPMediaVideoStreamSource(_width, _height, _videoCodecType, 15);
                if (!_isNoAudio)
                    _VNPMediaAudioSource = new VNPMediaAudioStreamSource(CodecType.CODEC_G726, 50);
            }

            // The client's frames go to the playback sources, and its frame times drive the clock
            // and the end of playback.
            _VNPClient.OnVideoFrameCompleted += _VNPMediaVideoSource.OnVideo;
            if (!_isNoAudio)
                _VNPClient.OnAudioFrameCompleted += _VNPMediaAudioSource.OnAudio;
            // OnFrameTime is added here, but the live handler OnFrameTimeDisplayed stays attached
            // to the client from StartLivePlay.
            _VNPClient.OnFrameTimeDisplayed += OnFrameTime;

            if (_videoCodecType == CodecType.CODEC_QUAVILOR_H264)
            {
                // For H264 only, the calling thread pauses one second before the search connection
                // is made.
                Thread.Sleep(1000);
            }

            // The model is read here on the calling thread so that the worker lambda does not
            // touch InitParams.
            string model = Application.Current.Host.InitParams["model"];
            BackgroundWorker worker = new BackgroundWorker();

            worker.DoWork += (s, e) =>
            {
                _VNPClient.ConnectToSearchEngine(_ipAddress, _vlID, _eventTypes, _dateIndex, _devicePort);

                // The requested count depends on _dateIndex and the model. For example, index 1
                // asks for 200 on the one listed model and 100 elsewhere, while index 3 or 4 asks
                // for 400 on both; unknown indexes ask for 500.
                int iCount = 0;
                if (model.Equals("SBB-5010"))
                {//current max count is 500 for BC cameras(base 7.00.00.0.0.17)
                    if (_dateIndex == 1)//start time is 20 hour ago
                    {//current max count is 500 for BC cameras
                        iCount = 200;
                    }
                    else if (_dateIndex == 2)//start time is 20 hour ago
                    {
                        iCount = 300;
                    }
                    else if (_dateIndex == 3)//start time is 7days ago
                    {//current max count is 500 for BC cameras
                        iCount = 400;
                    }
                    else if (_dateIndex == 4)//start time is 24 days ago
                    {//current max count is 500 for BC cameras
                        iCount = 400;
                    }
                    else
                    {
                        iCount = 500;
                    }
                }
                else 
                {
                    if (_dateIndex == 1)//start time is 20 hour ago
                    {
                        iCount = 100;

                    }
                    else if (_dateIndex == 2)//start time is 8 hour ago
                    {
                        iCount = 200;
                    }
                    else if (_dateIndex == 3)//start time is 7days ago
                    {
                        iCount = 400;
                    }
                    else if (_dateIndex == 4)//start time is 24 days ago
                    {
                        iCount = 400;
                    }
                    else
                    {
                        iCount = 500; //Default value is 500 
                    }
                }

                Debug.WriteLine("SSS1Value : (Argument 3) " + _eventTypes);
                Debug.WriteLine("SSS2Value : (Argument 6) " + _dateIndex);
                Debug.WriteLine("SSS3Value : " + iCount);


                // The list request goes out only after ConnectToSearchEngine has returned on this
                // same worker thread.
                _VNPClient.ReqFindPlaybackList(_startYear, _startMonth, _startDay, _dateIndex, iCount);

            };


            worker.RunWorkerAsync();
            // Runs on the UI thread: it attaches the new playback sources, forces full audio
            // volume and, for MJPEG, starts a new decode thread.
            worker.RunWorkerCompleted += (s, e) =>
            {
                VNPViewer.SetSource(_VNPMediaVideoSource);
                VNPViewer.Play();
                if (!_isNoAudio)
                {
                    VNPSound.Volume = 1;
                    VNPSound.SetSource(_VNPMediaAudioSource);
                    VNPSound.Play();
                }
                if (_videoCodecType == CodecType.CODEC_QUAVILOR_MJPEG)
                {
                    VNPViewer.Visibility = Visibility.Collapsed;
                    VNPJpgViewer.Visibility = Visibility.Visible;
                    _isRunning = true;
                    _jpegDecoder = new Thread(DecodeAndRenderJPEGFrame);
                    _jpegDecoder.IsBackground = true;
                    _jpegDecoder.Start();
                }
                else
                {
                    VNPViewer.Visibility = Visibility.Visible;
                    VNPJpgViewer.Visibility = Visibility.Collapsed;
                }
                
                // Holds the UI thread for half a second after playback is wired up.
                Thread.Sleep(500);
            };
        }
        /// <summary>
        /// Tears down the current connection and media, and is called before every restart. Frame
        /// delivery is unhooked before the client is stopped, so no new frames reach the sources
        /// during shutdown. The remaining handlers are detached and the client is dropped. With no
        /// client, only the media elements and sources are stopped.
        /// </summary>
        private void StopPlay()
        {
            if (_VNPClient != null)
            {
                _VNPClient.OnVideoFrameCompleted -= _VNPMediaVideoSource.OnVideo;
                if (!_isNoAudio)
                    _VNPClient.OnAudioFrameCompleted -= _VNPMediaAudioSource.OnAudio;
                Debug.WriteLine("Stop() : 7");
                _VNPClient.Stop();
                _VNPClient.OnEventOccurred -= OnEvent;
                _VNPClient.OnDisconnected -= OnDisconnect;
                _VNPClient.OnFrameTimeDisplayed -= OnFrameTimeDisplayed;
                _VNPClient.OnCommandResponsed -= OnCommandResponsed;
                _VNPClient.OnPresetListReceived -= OnPresetListReceived;
                _VNPClient.OnAreazoomPositionReceived -= OnAreazoomPositionReceived;
                _VNPClient.OnTemperatureReceived -= _VNPClient_OnTemperatureReceived;//low temp alarm
                _VNPMediaVideoSource.OnError -= VNPClient_OnError;
                _VNPMediaVideoSource.OnFrameTimeDisplayed -= OnFrameTimeDisplayed;
                _VNPClient = null;
            }
            Debug.WriteLine("Stop() : 8");
            VNPViewer.Stop();
            if (!_isNoAudio)
            {
                Debug.WriteLine("Stop() : 9");
                VNPSound.Stop();
            }
            // Clearing _isRunning lets the decode loop end at its next check. Closing the video
            // source below also releases a decode thread blocked waiting for a frame.
            _isRunning = false;
            _jpegDecoder = null;

            if (_VNPMediaVideoSource != null)
            {
                _VNPMediaVideoSource.Close();
                _VNPMediaVideoSource = null;
            }
            if (!_isNoAudio)
            {
                if (_VNPMediaAudioSource != null)
                {
                    _VNPMediaAudioSource.Close();
                    _VNPMediaAudioSource = null;
                }
            }
        }
        /// <summary>
        /// Handles a temperature report from the client. The readout colour and any low-temperature
        /// shutdown are applied on the UI thread, and a delayed restart thread is started for every
        /// report.
        /// </summary>
        private void _VNPClient_OnTemperatureReceived(int temperature)
        {
            _lowTemp = null;
            Dispatcher.BeginInvoke(() =>
                {
                    TemperatureDisplay.Text = temperature.ToString() + WebViewer.Resources.Strings.TEMP_WARNING_UNIT;
                    // The sign of _standed picks the rule. Negative warns below 10, positive warns
                    // above 20, and 0 matches neither branch, so the colour stays as it is. For
                    // example, with _standed -1 a reading of 5 turns a black readout red and a
                    // reading of 12 turns it black; red is set only when the current brush is
                    // solid black.
                    if (((temperature < 10&&_standed < 0)||(temperature > 20&&_standed >0))
                        && TemperatureDisplay.Foreground is SolidColorBrush
                        && ((SolidColorBrush)TemperatureDisplay.Foreground).Color == Colors.Black)
                        TemperatureDisplay.Foreground = new SolidColorBrush(Colors.Red);
                    else  if ((temperature >= 10 &&_standed < 0) || (temperature <= 20 && _standed > 0))
                        TemperatureDisplay.Foreground = new SolidColorBrush(Colors.Black);

                    // A reading of exactly 0 stops play and shows the main panel with the
                    // low-temperature status. The restart thread started below still runs
                    // StartLivePlay after 10 seconds.
                    if (temperature == 0)
                    {
                        _VNPClient.OnVideoFrameCompleted -= _VNPMediaVideoSource.OnVideo;
                        if (!_isNoAudio)
                            _VNPClient.OnAudioFrameCompleted -= _VNPMediaAudioSource.OnAudio;
                        StopPlay();
                        VNPViewer.Visibility = Visibility.Collapsed;
                        OPMain.Visibility = Visibility.Visible;
                        TalkBtn.Visibility = Visibility.Collapsed;
                        TalkPanel.Visibility = Visibility.Collapsed;
                        ListenBtn.Visibility = Visibility.Collapsed;
                        TemperatureDisplay.Visibility = Visibility.Collapsed;
                        FullScreenBtn.Visibility = Visibility.Collapsed;
                        FullScreenBtn.Visibility = Visibility.Visible;
                        StatusBlock.Text = WebViewer.Resources.Strings.LOW_TEMPERATURE;
                        _isDisconnect = true;
                    }
                });
            _lowTemp = new Thread(LowTempReconnect);
            _lowTemp.IsBackground = true;
            _lowTemp.Start();
        }

        private void LowTempReconnect()
        {
            // The reconnect is delayed 10 seconds, then live play starts again on the UI thread.
            // This happens after every temperature report, so a client that a reading above 0 left
            // running is stopped first.
            Thread.Sleep(10000);
            Dispatcher.BeginInvoke(() =>
            {
                StopPlay();
                StartLivePlay();
            });
        }

        /// <summary>
        /// Shows a frame's timestamp only in Playback page mode. The UI update is posted to the
        /// dispatcher because the client raises this event off the UI thread.
        /// </summary>
        private void OnFrameTimeDisplayed(int year, int month, int day, int hour, int minute, int second)
        {
            if (_pageMode == PageMode.Playback)
            {
                Dispatcher.BeginInvoke(() =>
                {
                    TextFrame.Visibility = Visibility.Visible;
                    // Year is padded to four digits and the other fields to two, so month 3 shows
                    // as "03".
                    TextFrame.Text = string.Format("{0:0000}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}",
                                                    year, month, day, hour, minute, second);
                });
            }
        }

        /// <summary>
        /// Ends recorded playback and returns to live view. It can be called from any thread,
        /// because all of its work is posted to the dispatcher.
        /// </summary>
        public void StopinPLAYBACK()
        {
            System.Diagnostics.Debug.WriteLine("[SNP-5200] StopinPLAYBACK Entered");
            Dispatcher.BeginInvoke(() =>
            {
                Debug.WriteLine("New : END PLAYBACK");
                BackgroundWorker stopThreadWorker = new BackgroundWorker();

                // The stopping flags are set from the worker thread, and the one-second sleep
                // there gives other code time to see them before the switch back.
                stopThreadWorker.DoWork += (s, e) => 
                {
                    _isPlaybackStopping = true;
                    _isSearchStart = false;
                    Thread.Sleep(1000);
                };
                stopThreadWorker.RunWorkerAsync();
                stopThreadWorker.RunWorkerCompleted += (s, e) =>
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        _isVlChanged = false;
                        _isPlaybackStopping = false;
                        _isDisconnect = false;
                        // Leaving playback always stops the playback connection, returns to live
                        // view and starts a new live connection.
                        _pageMode = PageMode.PlaybackCard;
                        ReqPlayback = false;

                        PlayBackPanel.Visibility = Visibility.Collapsed;
                        OPMain.Visibility = Visibility.Visible;
                        TalkBtn.Visibility = Visibility.Collapsed;
                        TalkPanel.Visibility = Visibility.Collapsed;
                        ListenBtn.Visibility = Visibility.Collapsed;
                        FullScreenBtn.Visibility = Visibility.Collapsed;
                        FullScreenBtn.Visibility = Visibility.Visible;
                        // Image settings are shown as three-digit numbers, so a brightness of 5
                        // shows as "005".
                        BrightnessBlock.Text = String.Format("{0:000}", _brightness);
                        ContrastBlock.Text = String.Format("{0:000}", _contrast);
                        SaturationBlock.Text = String.Format("{0:000}", _saturation);
                        Debug.WriteLine("START LIVE");
                        // StopPlay must run before StartLivePlay, since StartLivePlay replaces the
                        // source fields without closing the old ones.
                        StopPlay();
                        StartLivePlay();
                    });
                };
            });
        }

        /// <summary>
        /// Raised by the video source; restarts live play on the UI thread, with a one-second pause
        /// that blocks that thread between stop and start.
        /// </summary>
        private void VNPClient_OnError()
        {
            Dispatcher.BeginInvoke(() =>
            {
                StopPlay();
                Thread.Sleep(1000);
                StartLivePlay();
            });
        }


        /// <summary>
        /// Handles a disconnect reported by the client, or mode 1 from the periodic refresh. Mode 4
        /// leaves playback, mode 3 stops and reports an unavailable profile, and any other value
        /// shows the no-network state and, in live-type page modes, schedules a reconnect.
        /// </summary>
        private void OnDisconnect(int mode)
        {
            // Frame delivery is cut first, so no more frames reach the sources during the slower
            // teardown below. The 3-hour refresh can come when play was already stopped.
            if (_VNPClient != null)
            {
                _VNPClient.OnVideoFrameCompleted -= _VNPMediaVideoSource.OnVideo;
                if (!_isNoAudio)
                    _VNPClient.OnAudioFrameCompleted -= _VNPMediaAudioSource.OnAudio;
            }
            if (mode == 4)
            {
                System.Diagnostics.Debug.WriteLine("Enter the OnDisconnect");
                StopinPLAYBACK();
            }
            else if (mode == 3)
            {
                Dispatcher.BeginInvoke(() =>
                {
                    StopPlay();
                    MessageBox.Show(WebViewer.Resources.Strings.PROFILE_NOT_AVAILABLE);
                });
            }
            else
            {
                // The one-second pause blocks the calling thread, which is the client's or the
                // refresh counter's thread, not the UI thread.
                Thread.Sleep(1000);
                Dispatcher.BeginInvoke(() =>
                {
                    StopPlay();
                    StatusBlock.Text = WebViewer.Resources.Strings.NO_NETWORK;
                    VNPViewer.Visibility = Visibility.Collapsed;

                    if (_videoCodecType == CodecType.CODEC_QUAVILOR_MJPEG)
                        VNPJpgViewer.Visibility = Visibility.Collapsed;

                    OPMain.Visibility = Visibility.Visible;
                    StatusPanel.Visibility = Visibility.Visible;
                    TalkBtn.Visibility = Visibility.Collapsed;
                    TalkPanel.Visibility = Visibility.Collapsed;
                    ListenBtn.Visibility = Visibility.Collapsed;
                    TemperatureDisplay.Visibility = Visibility.Collapsed;
                    FullScreenBtn.Visibility = Visibility.Collapsed;
                    FullScreenBtn.Visibility = (_bIsFullScreenBtnVisible == 1 ? Visibility.Visible : Visibility.Collapsed);
                    _isDisconnect = true;

                });
                // Playback page modes are not in this list, so a disconnect during playback shows
                // the no-network state without reconnecting. _pageMode is read here on the calling
                // thread while the UI teardown above may still be pending.
                if (_pageMode == PageMode.Live
                    || _pageMode == PageMode.IVRule
                    || _pageMode == PageMode.IVandMDRule
                    || _pageMode == PageMode.PrivacyZone
                    || _pageMode == PageMode.MaskPolygon
                    || _pageMode == PageMode.VAMaskRect
                    || _pageMode == PageMode.PTZ
                    || _pageMode == PageMode.BackLightCompensation
                    || _pageMode == PageMode.ROIArea
                    || _pageMode == PageMode.Privacy7000)
                {

                    Thread reconnectThread = new Thread(ReconnectHandler);
                    reconnectThread.IsBackground = true;
                    reconnectThread.Name = "Reconnect Thread";
                    reconnectThread.Start();
                }
            }
        }
        /// <summary>
        /// Runs on its own thread and restarts live play once per reconnect attempt. While one
        /// restart is pending, _isreconnect is set, and further calls only log. The flag is cleared
        /// on the UI thread just before StartLivePlay runs.
        /// </summary>
        private void ReconnectHandler()
        {
            Debug.WriteLine("TRYING RECONNECT");

            if (!_isreconnect)
            {
                _isreconnect = true;
                Thread.Sleep(1000);
                Debug.WriteLine("RECONNNECT START.....");
                Dispatcher.BeginInvoke(() =>
                {
                    StopPlay();
                    Thread.Sleep(1000);
                    _isreconnect = false;
                    StartLivePlay();
                });
            }
            else
                Debug.WriteLine("RECONNECT FAILED - ALREADY TRYING RECONNECT...");
            Debug.WriteLine("RECONNECTING HANDLER ENDS!");
        }


        /// <summary>
        /// Serialises a WriteableBitmap into an uncompressed 32-bit BMP byte array: a 14-byte file
        /// header, a 40-byte info header, then the pixels. All multi-byte header fields are written
        /// low byte first.
        /// </summary>
        private byte[] MakeBitmap(WriteableBitmap bitmap)
        {
            int width =bitmap.PixelWidth;
            int height = bitmap.PixelHeight;

            MemoryStream output = new MemoryStream();
            output.WriteByte((byte)0x42);
            output.WriteByte((byte)0x4d);
            // Total file size is four bytes per pixel plus the 54 header bytes; a 640 × 480 image
            // gives 307200 × 4 + 54 = 1228854.
            long len = bitmap.Pixels.Length * 4 + 54;
            output.WriteByte((byte)len);
            output.WriteByte((byte)(len >> 8));
            output.WriteByte((byte)(len >> 16));
            output.WriteByte((byte)(len >> 24));
            output.WriteByte((byte)0);
            output.WriteByte((byte)0);
            output.WriteByte((byte)0);
            output.WriteByte((byte)0);
            // Pixel data starts at offset 54, directly after the two headers, and the info header
            // declares its own size as 40.
            output.WriteByte((byte)54);
            output.WriteByte((byte)0);
            output.WriteByte((byte)0);
            output.WriteByte((byte)0);
            output.WriteByte((byte)40);
            output.WriteByte((byte)0);
            output.WriteByte((byte)0);
            output.WriteByte((byte)0);
            output.WriteByte((byte)width);
            output.WriteByte((byte)(width >> 8));
            output.WriteByte((byte)(width >> 16));
            output.WriteByte((byte)(width >> 24));
            output.WriteByte((byte)height);
            output.WriteByte((byte)(height >> 8));
            output.WriteByte((byte)(height >> 16));
            output.WriteByte((byte)(height >> 24));
            // One colour plane and 32 bits per pixel; the 24 zero bytes that follow fill the rest
            // of the 40-byte info header.
            output.WriteByte((byte)1);
            output.WriteByte((byte)0);
            output.WriteByte((byte)32);
            output.WriteByte((byte)0);

            output.WriteByte((byte)0);
            output.WriteByte((byte)0);
            output.WriteByte((byte)0);
            output.WriteByte((byte)0);
            output.WriteByte((byte)0);
            output.WriteByte((byte)0);
            output.WriteByte((byte)0);
            output.WriteByte((byte)0);
            output.WriteByte((byte)0);
            output.WriteByte((byte)0);
            output.WriteByte((byte)0);
            output.WriteByte((byte)0);
            output.WriteByte((byte)0);
            output.WriteByte((byte)0);
            output.WriteByte((byte)0);
            output.WriteByte((byte)0);
            output.WriteByte((byte)0);
            output.WriteByte((byte)0);
            output.WriteByte((byte)0);
            output.WriteByte((byte)0);
            output.WriteByte((byte)0);
            output.WriteByte((byte)0);
            output.WriteByte((byte)0);
            output.WriteByte((byte)0);

            // A positive height in the header means rows are stored bottom-up, so the last bitmap
            // row is written first.
            for (int y = height - 1; y >= 0; y--)
                for (int x = 0; x < width; x++)
                {
                    // Each ARGB pixel is written as blue, green and red from its low bytes,
                    // followed by a zero in place of alpha.
                    int color = bitmap.Pixels[width * y + x];
                    output.WriteByte((byte)(color & 0x0ff));
                    output.WriteByte((byte)((color >> 8) & 0x0ff));
                    output.WriteByte((byte)((color >> 16) & 0x0ff));
                    output.WriteByte((byte)0);
                }

            return output.ToArray();
        }


        /// <summary>
        /// Body of the MJPEG display thread. It repeatedly takes the next frame from the video
        /// source and posts it to the image control on that control's dispatcher. It ends when
        /// _isRunning is cleared or the source returns no frame, which happens after the source is
        /// closed.
        /// </summary>
        private void DecodeAndRenderJPEGFrame()
        {
            while (_isRunning)
            {
                VNPMediaVideoFrameInfo fInfo = _VNPMediaVideoSource.GetNextVideoFrame();

                if (fInfo == null)
                {
                     return;
                }

                // fInfo is declared inside the loop, so each posted action captures its own frame
                // rather than the latest one.
                VNPJpgViewer.Dispatcher.BeginInvoke(() =>
                {
                    WriteableBitmap bitmap = fInfo.DisplayFrame;

                    // Frames without a display bitmap are skipped and leave the previous image
                    // shown.
                    if (bitmap == null)
                    {
                        return;
                    }
                    // While the flag is set, every displayed frame gets a ShortFramesCount of 3.
                    if (reduceJpegFrame)
                    {
                        fInfo.ShortFramesCount = 3;
                    }

                    VNPJpgViewer.Source = bitmap;
                });
            }


        }
        /// <summary>
        /// Script-callable switch that turns the frame-count setting on; nothing in this code turns
        /// it off again.
        /// </summary>
        [ScriptableMember]
        public void SetReduceJPEGFrame()
        {
            reduceJpegFrame = true;
        }

        /// <summary>
        /// Toggles two-way audio on each release. If StartTalk reports failure, the flag is flipped
        /// back and the stopped image stays, so the button state keeps matching the real talk
        /// state.
        /// </summary>
        private void TalkBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            _isTalkStarted = !_isTalkStarted;

            if (!_isTalkStarted)
            {
                StopTalk();

                TalkBtn.Source = _talkStopped;
            }
            else
            {
                if (!StartTalk())
                {
                    TalkBtn.Source = _talkStopped;
                    _isTalkStarted = !_isTalkStarted;
                }
                else
                {
                    TalkBtn.Source = _talkStarted;
                }
            }
        }

        /// <summary>
        /// Marks the press as handled so it does not bubble to parent elements; the toggle itself
        /// happens on release.
        /// </summary>
        private void TalkBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
    }
}
