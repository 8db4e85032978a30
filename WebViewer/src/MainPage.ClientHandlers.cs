/*
 * Callbacks from the streaming client and viewer; each handler does its UI work inside
 * Dispatcher.BeginInvoke, which queues it on the UI thread. Command responses become alerts,
 * playback stops and the _isFailedPlay flag. Decoded frames pass through an optional rate-thinning
 * step before display, and a decode failure stops play and starts a single reconnect thread. Event
 * and preset changes go to JavaScript functions on the host page. Area-zoom replies update the
 * current pan, tilt and zoom state, and playback frame times drive the time display and the stop
 * at the end time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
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
        #region MouseControlMode ENUM

        /// <summary>
        /// Values start at 1, so a default of 0 matches none of the modes.
        /// </summary>
        private enum MouseControlMode : int
        {
            DIGIZOOM = 1,
            OVERLAY,
            MONITORING,
        }

        #endregion MouseControlMode ENUM

        #region VNPClient Handler

        public void OnCommandResponsed(CommandID commandID, int resCode)
        {
            Dispatcher.BeginInvoke(() =>
            {
                Debug.WriteLine("VNP COMMANDID = " + commandID.ToString() + ", RESCODE = " + ((ResponseCode)resCode).ToString());

                // The checks run in order. During playback any error stops play and alerts, so the
                // user-full cases below apply only outside playback. A successful response only
                // logs.
                if (resCode != (int)ResponseCode.NONE_ERROR && _pageMode == PageMode.Playback)
                {
                    StopPlay();
                    HtmlPage.Window.Alert(WebViewer.Resources.Strings.FAILURE_PLAYBACK);
                }
                else if (resCode == (int)ResponseCode.FAILURE_EXCEED_USER_)
                {
                    // An exceeded user count raises no alert; the play is marked failed and the
                    // proprietary message request is sent to the client.
                    _isFailedPlay = true;
                    _VNPClient.SendProprietaryMsgRequest();
                }
                else if (resCode == (int)ResponseCode.FAILURE_CURRENT_USER_FULL_)
                {
                    StopPlay();
                    HtmlPage.Window.Alert(WebViewer.Resources.Strings.USER_FULL);
                    _isFailedPlay = true;
                }
                else if (resCode == (int)ResponseCode.FAILURE_CMD_USER_FULL_)
                {
                    StopPlay();
                    HtmlPage.Window.Alert(WebViewer.Resources.Strings.USER_FULL);
                    _isFailedPlay = true;
                }
                else if (resCode != (int)ResponseCode.NONE_ERROR)
                {
                    // When _isFailStatus is set, it suppresses one generic alert and is then
                    // cleared. Otherwise the user is alerted and the host page's Refresh function
                    // is invoked.
                    if (_isFailStatus == false)
                    {
                        HtmlPage.Window.Alert(WebViewer.Resources.Strings.FAILURE);
                        ScriptObject refreshbutton = HtmlPage.Window.GetProperty("Refresh") as ScriptObject;
                        refreshbutton.InvokeSelf();
                    }
                    else
                        _isFailStatus = false;

                    // Every generic error marks the play failed, whether it was alerted or not.
                    _isFailedPlay = true;
                }
            });
        }

        #endregion VNPClient Handler

        #region VNPViewer Handler

        /// <summary>
        /// Drops frames to thin the JPEG rate over a 30-frame cycle counted in _jpegCycleCount. When
        /// reduceJpegFrame is set, every even frame is dropped before the per-rate table is
        /// consulted.
        /// </summary>
        public void OnFrameTimeDisplayed(FrameInfo fInfo)
        {
            Dispatcher.BeginInvoke(() =>
            {
                if (_isJpegFrameControl == true)
                {
                    // The counter runs 1, 2, … and is reset to 0 only at the cycle-end check
                    // below.
                    _jpegCycleCount += 1;

                    if (reduceJpegFrame == true && _jpegCycleCount % 2 == 0)
                    {
                        fInfo = null;
                        return;
                    }

                    // Each rate drops fixed positions in the cycle: at 30 the counts 4, 8, … 28,
                    // at 29 four listed counts, and so on down to one count at 26. Any other rate
                    // drops nothing here.
                    switch (_jpegfps)
                    {
                        case 30:
                            if (_jpegCycleCount % 4 == 0 && _jpegCycleCount >= 4)
                            {
                                fInfo = null;
                                return;
                            }
                            break;
                        case 29:
                            if (_jpegCycleCount == 7 || _jpegCycleCount == 12 || _jpegCycleCount == 18 || _jpegCycleCount == 25)
                            {
                                fInfo = null;
                                return;
                            }
                            break;
                        case 28:
                            if (_jpegCycleCount == 5 || _jpegCycleCount == 16 || _jpegCycleCount == 27)
                            {
                                fInfo = null;
                                return;
                            }
                            break;
                        case 27:
                            if (_jpegCycleCount == 10 || _jpegCycleCount == 21)
                            {
                                fInfo = null;
                                return;
                            }
                            break;
                        case 26:
                            if (_jpegCycleCount == 14)
                            {
                                fInfo = null;
                                return;
                            }
                            break;
                    }
                    // The frame that reaches a count of 30 or more is also dropped and starts a
                    // new cycle. For example, at 28 fps frames 5, 16, 27 and 30 are dropped,
                    // leaving 26 of 30 shown; at 30 fps eight of every 30 are dropped.
                    if (_jpegCycleCount >= 30)
                    {
                        fInfo = null;
                        _jpegCycleCount = 0;
                        return;
                    }
                }
                // Dropped frames return before this block, so GC.Collect in the finally runs only
                // for frames that were decoded or failed to decode.
                try
                {
                    try
                    {
                        BitmapImage bImg = new BitmapImage();
                        MemoryStream ms = new MemoryStream(fInfo.Frame);
                        bImg.SetSource(ms);
                        VNPJpgViewer.Source = bImg;
                        bImg = null;
                    }
                    catch (Exception ex)
                    {
                        // Logs the first four bytes of the frame, or as many as it holds.
                        Debug.WriteLine("Invalid JPEG Header " + string.Join(", ", System.Linq.Enumerable.Take(fInfo.Frame, 4)));
                        Debug.WriteLine("***Error log : " + ex.Message);
                        _isreconnect = false;
                        _isRunning = false;
                        Debug.WriteLine("StopPlay() : 1");
                        StopPlay();
                        // _isJpegDecodeError allows only one reconnect thread. This method never
                        // clears the flag, so later decode errors only stop play.
                        if (!_isJpegDecodeError)
                        {
                            _isJpegDecodeError = true;
                            // ReconnectHandler runs on a background thread, which keeps the UI
                            // thread free and does not keep the process alive.
                            Thread RTreconnectThread = new Thread(ReconnectHandler);
                            RTreconnectThread.IsBackground = true;
                            RTreconnectThread.Name = "Reconnect Thread";
                            RTreconnectThread.Start();
                        }
                    }
                }
                finally
                {
                    System.GC.Collect();
                }
            });
        }

        public void OnPresetListReceived(string presetList)
        {
            Dispatcher.BeginInvoke(() =>
            {
                // The list is passed unchanged to the page's SetPresetList function; if the page
                // defines no such function, the list is ignored.
                ScriptObject setpresetlistbutton = HtmlPage.Window.GetProperty("SetPresetList") as ScriptObject;
                if (setpresetlistbutton != null)
                    setpresetlistbutton.InvokeSelf(presetList);
            });
        }

        public void OnEvent(EventType evtType, int alarmPort)
        {
            Dispatcher.BeginInvoke(() =>
            {
                // Move Eventrect No Alarm State.
                if (evtType != EventType.CLEAR)
                {
                    // Any non-clear event first removes the previous highlight through
                    // SetEventClear. It then adds a yellow 5-pixel border, sized to this control,
                    // at the top-left of LayoutRoot. The border ignores hit testing, so mouse
                    // input still reaches the video.
                    SetEventClear();
                    _eventrect = new Rectangle();
                    _eventrect.IsHitTestVisible = false;
                    _eventrect.Fill = new SolidColorBrush(Colors.Transparent);
                    _eventrect.Stroke = new SolidColorBrush(Colors.Yellow);
                    _eventrect.StrokeThickness = 5;
                    _eventrect.SetValue(Canvas.TopProperty, 0.0);
                    _eventrect.SetValue(Canvas.LeftProperty, 0.0);
                    _eventrect.Width = this.Width;
                    _eventrect.Height = this.Height;
                    LayoutRoot.Children.Add(_eventrect);
                }

                if (evtType == EventType.ALARM_IN1)
                {
                    // An alarm input switches its relay on. Ports at or above _relayCount map to the
                    // single aux output, index 0. When _relayCount is 0 the port number is passed
                    // straight to RelayOnOff.
                    if (_relayCount > 0 && alarmPort >= _relayCount)
                    {
                        ScriptObject relaybutton = HtmlPage.Window.GetProperty("AuxOnOff") as ScriptObject;
                        relaybutton.InvokeSelf("On", 0);
                    }
                    else
                    {
                        ScriptObject relaybutton = HtmlPage.Window.GetProperty("RelayOnOff") as ScriptObject;
                        relaybutton.InvokeSelf("On", alarmPort);
                    }
                }

                if (evtType == EventType.CLEAR)
                {
                    // A clear uses the same port mapping as the alarm case to switch the relay or
                    // aux output off.
                    if (_relayCount > 0 && alarmPort >= _relayCount)
                    {
                        ScriptObject relaybutton = HtmlPage.Window.GetProperty("AuxOnOff") as ScriptObject;
                        relaybutton.InvokeSelf("Off", 0);
                    }
                    else
                    {
                        ScriptObject relaybutton = HtmlPage.Window.GetProperty("RelayOnOff") as ScriptObject;
                        relaybutton.InvokeSelf("Off", alarmPort);
                    }
                }
            });
        }

        public void OnTemperature(int temperature)
        {
            // Only readings below -10 do anything. The check runs on the caller's thread and only
            // the UI work is queued; for example, -12 stops play, blanks the image and shows the
            // low-temperature text with -12°C.
            if (temperature < -10)
            {
                Dispatcher.BeginInvoke(() =>
                {
                    StopPlay();
                    VNPJpgViewer.Source = null;

                    System.Diagnostics.Debug.WriteLine("### Low Temperature.. RECONNECT!!! ###");

                    TemperatureDisplay.Text = WebViewer.Resources.Strings.TEMPERATURE_TOO_LOW + " : " + temperature.ToString() + "°C";
                    TemperatureDisplay.Text += System.Environment.NewLine + WebViewer.Resources.Strings.TEMPERATURE_WAIT + System.Environment.NewLine + System.Environment.NewLine + WebViewer.Resources.Strings.TRYING_RECONNECT;
                    TemperatureDisplay.Visibility = Visibility.Visible;
                });
            }
        }

        #endregion VNPViewer Handler

        #region AreaZoomPosition

        private void OnAreazoomPositionReceived(int mode, int x, int y, int zoom)
        {
            Dispatcher.BeginInvoke(() =>
            {
                // The wait handle is set before any mode check, so a waiting thread is released by
                // every reply, including modes 2 and 4.
                _areazoomPositionReceivedEvent.Set();
                System.Diagnostics.Debug.WriteLine("[Areazoom] AZ Pos Received! {0:X}, {1:X}, {2:X}, mode={3}", x, y, zoom, mode);
                if (mode == 2) //remove area zoom region(red box)
                {
                    if (TransformCanvas.Children.Contains(_rect))
                        TransformCanvas.Children.Remove(_rect);
                    DisableAreaZoomMove(true);
                    return;
                }
                else if (mode == 4) //confirmation responseon area zoom position (red box) request
                {
                    _VNPClient.SendGetAreaZoomPositionRequest();
                    return;
                }

                if (_AZMode == 1) //Digital
                {
                    // In digital mode the received values are stored unchanged.
                    _curPan = x;
                    _curTilt = y;
                    _curZoom = zoom;

                    // A history entry is added when a new request was flagged, or for every reply
                    // when the model init parameter contains 5190 or 5200. No entry is added while
                    // stepping through history (_isPrevNext).
                    if ((_isNewAreazoomRequestSent || System.Windows.Application.Current.Host.InitParams["model"].Contains("5190") || System.Windows.Application.Current.Host.InitParams["model"].Contains("5200")) && !_isPrevNext)
                    {
                        AddAreazoomHistory(_curPan, _curTilt, (int)_curZoom);
                        _isNewAreazoomRequestSent = false;
                    }
                }
                else //Optical
                {
                    // Optical pan and tilt are scaled from raw units, and tilt is shifted down by
                    // 5. For example, x = 3200 gives a pan of 30, and y = 800 gives a tilt of 9 -
                    // 5 = 4.
                    _curPan = x * 0.009375;
                    _curTilt = y * 0.01125;
                    _curTilt = _curTilt - 5;

                    // The thresholds map the raw zoom to a step from 1 to 12, and _curZoom_diff
                    // keeps the distance past that step's threshold. For example, 35500 gives step
                    // 7 with a diff of 24.
                    if (zoom >= 35952)
                    {
                        _curZoom_diff = zoom - 35952;
                        _curZoom = 12;
                    }
                    else if (zoom >= 35900)
                    {
                        _curZoom_diff = zoom - 35900;
                        _curZoom = 11;
                    }
                    else if (zoom >= 35818)
                    {
                        _curZoom_diff = zoom - 35818;
                        _curZoom = 10;
                    }
                    else if (zoom >= 35720)
                    {
                        _curZoom_diff = zoom - 35720;
                        _curZoom = 9;
                    }
                    else if (zoom >= 35608)
                    {
                        _curZoom_diff = zoom - 35608;
                        _curZoom = 8;
                    }
                    else if (zoom >= 35476)
                    {
                        _curZoom_diff = zoom - 35476;
                        _curZoom = 7;
                    }
                    else if (zoom >= 35322)
                    {
                        _curZoom_diff = zoom - 35322;
                        _curZoom = 6;
                    }
                    else if (zoom >= 35134)
                    {
                        _curZoom_diff = zoom - 35134;
                        _curZoom = 5;
                    }
                    else if (zoom >= 34894)
                    {
                        _curZoom_diff = zoom - 34894;
                        _curZoom = 4;
                    }
                    else if (zoom >= 34558)
                    {
                        _curZoom_diff = zoom - 34558;
                        _curZoom = 3;
                    }
                    else if (zoom >= 34010)
                    {
                        _curZoom_diff = zoom - 34010;
                        _curZoom = 2;
                    }
                    else
                    {
                        // Below the lowest threshold the diff is measured from 32772. For example,
                        // 33000 gives step 1 with a diff of 228, and a raw value under 32772 gives
                        // a negative diff.
                        _curZoom_diff = zoom - 32772;
                        _curZoom = 1;
                    }

                    // The raw zoom value is kept alongside the derived step and diff.
                    _curZoom_org = zoom;
                }

                // Both branches end by re-enabling area-zoom moves and clearing _isPrevNext, so a
                // later reply can add history again.
                DisableAreaZoomMove(false);
                _isPrevNext = false;

                System.Diagnostics.Debug.WriteLine("[Areazoom] AZ Pos Converted! {0}, {1}, {2}, mode={3}", _curPan, _curTilt, _curZoom, mode);
            });
        }

        #endregion AreaZoomPosition

        #region Playback Methods

        public void OnFrameTime(int year, int month, int day, int hour, int minute, int second)
        {
            Dispatcher.BeginInvoke(() =>
            {
                // While playback is stopping, frame times neither update the display nor set
                // _isSearchStart.
                if (!_isPlaybackStopping)
                {
                    _isSearchStart = true;
                    TimeDisplay.Text = String.Format("{0:0000}/{1:00}/{2:00} {3:00}:{4:00}:{5:00}", year, month, day, hour, minute, second);
                }

                // The end is detected only when a frame time matches the stored end time exactly
                // to the second, so if that second is skipped no stop happens. When the model
                // contains 5200, this automatic stop is skipped.
                if (year == _endyear && month == _endmonth && day == _endday && hour == _endhour && minute == _endminute && second == _endsecond && !_isPlaybackStopping)
                {
                    if (!System.Windows.Application.Current.Host.InitParams["model"].Contains("5200"))
                    {
                        Debug.WriteLine("old : END PLAYBACK");
                        if (System.Windows.Application.Current.Host.InitParams["model"].Contains("5080R"))
                        {
                            HtmlPage.Window.Invoke("DisabledPlayBtn", 0);
                            Debug.WriteLine("DisabledPlayBtn : false");
                        }
                        // The worker raises _isPlaybackStopping and clears _isSearchStart off the
                        // UI thread, then waits one second before the completion handler clears
                        // the display.
                        BackgroundWorker bw = new BackgroundWorker();
                        bw.DoWork += new DoWorkEventHandler((object s, DoWorkEventArgs e) =>
                        {
                            _isPlaybackStopping = true;
                            _isSearchStart = false;
                            Thread.Sleep(1000);
                        });
                        bw.RunWorkerAsync();
                        bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                        (object s, RunWorkerCompletedEventArgs e) =>
                        {
                            VNPJpgViewer.Source = null;
                            VNPViewer.Source = null;
                            TimeDisplay.Text = "";

                            // StopPlay is skipped if _isSearchStart has been set true again since
                            // the worker cleared it.
                            if (!_isSearchStart) StopPlay();

                            // Frame times the client queued before StopPlay are still ignored: the
                            // flag is cleared after them.
                            Dispatcher.BeginInvoke(() => _isPlaybackStopping = false);

                            bw = null;
                        });
                    }
                }
            });
        }

        #endregion Playback Methods
    }
}
