/*
 * Runs VNPClient against a local camera server owned by a Harness, one scenario per test class or
 * method. Each test builds harnesses in using blocks and starts the client with a mode, address,
 * port and credentials. It then polls Harness.Until on what the client reported (Video,
 * AudioFrames, Times, Disconnects) or waits for camera log lines with WaitLine and client callback
 * text with WaitReply. StreamBufferTests instead works directly on the singleton frame buffers and
 * so runs in its own non-parallel collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SELRELIA.DRAMEREL.VNPStreamer;
using Xunit;

namespace VNPStreamer.Tests
{
    // Each job against the camera stand-in through VNPClient. The slow jobs have classes of their
    // own so that xunit runs them side by side.

    public class LiveTests
    {
        [Fact]
        public void Live_FramesArriveIntact_HeartbeatsOutlastWatchdog_ChangeProfileAndStop()
        {
            using Harness h = new Harness();
            DateTime started = DateTime.Now;
            h.StartLive();

            // Four video frames and two audio frames give both sample video kinds time to arrive
            // before the checks below.
            Harness.Until(() => h.Video.Count >= 4 && h.AudioFrames.Count >= 2 && h.Times.Count >= 1);
            Assert.Contains(h.Video, f => f.SequenceEqual(Harness.Jpeg));
            Assert.Contains(h.Video, f => f.SequenceEqual(Harness.H264));
            // The first audio frame must be exactly the first 160 bytes of the sample audio.
            Assert.Equal(Harness.Audio.Take(160), h.AudioFrames.First());
            // The first reported time must fall between two seconds before the start and now.
            Assert.InRange(h.Times.First(), started.AddSeconds(-2), DateTime.Now);

            // The watchdog clears its flag every 7 s; without heartbeat replies the session ends
            // and frames stop.
            Harness.Until(() => DateTime.Now > started.AddSeconds(8), 10000);
            // A new frame after the 8 s mark shows that the session outlived a watchdog cycle.
            int count = h.Video.Count;
            Harness.Until(() => h.Video.Count > count);
            h.WaitLine("heartbeat");

            h.Client.ChangeProfile(3, 2);
            h.WaitLine("profile 2");
            // Lets the profile switch settle, then requires more than two further frames.
            Thread.Sleep(800);
            count = h.Video.Count;
            Harness.Until(() => h.Video.Count > count + 2);

            h.Client.Stop();
            h.WaitLine("session 1 closed");
            // A short grace period for frames already in flight, then the count must hold steady
            // for 300 ms after Stop.
            Thread.Sleep(100);
            count = h.Video.Count;
            Thread.Sleep(300);
            Assert.Equal(count, h.Video.Count);
            Assert.Empty(h.Disconnects);
            // Every JPEG frame carries one time stamp, so the two counts match.
            Assert.Equal(h.Video.Count(f => f.SequenceEqual(Harness.Jpeg)), h.Times.Count);
        }
    }

    public class DisconnectTests
    {
        [Fact]
        public void CameraGoingAway_RaisesOnDisconnected_AfterAndBeforePairing()
        {
            using Harness paired = new Harness();
            using Harness unpaired = new Harness();
            paired.StartLive();
            Harness.Until(() => paired.Video.Count > 0);
            // The wrong password is refused, so this client never pairs.
            unpaired.Client.Start(3, "127.0.0.1", unpaired.Camera.Port, 1, "admin", "wrong");
            unpaired.WaitLine("login admin: refused");

            paired.Camera.Stop();
            unpaired.Camera.Stop();

            // Unpaired, the heartbeat thread still waits for a pairing and ends with the run at once.
            Harness.Until(() => unpaired.Disconnects.Count > 0, 3000);
            // The paired client is allowed up to 10 s to report the loss.
            Harness.Until(() => paired.Disconnects.Count > 0, 10000);
        }
    }

    public class RestartTests
    {
        [Fact]
        public void StopAndStartAgain_SameClient_KeepsTheNewConnection()
        {
            using Harness h = new Harness().StartLive();
            DateTime restarted = DateTime.Now;
            int count = 0;
            // Each Stop while frames flow also makes the camera drop the media socket.
            for (int i = 1; i <= 10; i++)
            {
                // Waiting for a new frame each round makes Stop land while media is flowing.
                Harness.Until(() => h.Video.Count > count);
                h.Client.Stop();
                restarted = DateTime.Now;
                h.Client.Start(3, "127.0.0.1", h.Camera.Port, 1, "admin", "4321");
                // Waits until the camera has logged i session lines, so each Start has reached it
                // before the next Stop.
                Harness.Until(() => h.Lines.Count(l => l.StartsWith("camera: session")) == i);
                count = h.Video.Count;
            }
            Harness.Until(() => h.Video.Count > count + 2);

            // Past the first run's watchdog waking and the new one's first check
            Harness.Until(() => DateTime.Now > restarted.AddSeconds(9), 10000);
            count = h.Video.Count;
            Harness.Until(() => h.Video.Count > count);
            // Ten restarts and a watchdog period later, no disconnect may have been raised.
            Assert.Empty(h.Disconnects);
        }
    }

    public class PlaybackTests
    {
        [Fact]
        public void Playback_PlaysFromStartTime_PausesAndResumes()
        {
            using Harness h = new Harness();
            DateTime start = new DateTime(2024, 5, 6, 7, 8, 9);

            // TimeToByte encodes the start and end of a one-hour range for the request; the 2 is
            // logged by the camera as the event value.
            h.Client.Start(48, "127.0.0.1", h.Camera.Port, VNPMediaRequest.TimeToByte(start),
                VNPMediaRequest.TimeToByte(start.AddHours(1)), 2, "admin", "4321");

            // The camera echoes the mode, pair 100, profile 0, the event and the exact range it
            // received.
            h.WaitLine("media request mode 48 pair 100 profile 0 event 2 from 2024-05-06T07:08:09 to 2024-05-06T08:08:09");
            Harness.Until(() => h.Times.Count > 0);
            // The first reported time equals the requested start, so playback begins there.
            Assert.Equal(start, h.Times.First());

            h.Client.SearchPause();
            h.WaitLine("search PAUSE");
            // Lets frames already in flight land before the count is taken and then checked over
            // another 300 ms.
            Thread.Sleep(300);
            int count = h.Video.Count;
            Thread.Sleep(300);
            Assert.Equal(count, h.Video.Count);

            h.Client.SearchPlay();
            Harness.Until(() => h.Video.Count > count);
        }
    }

    public class TemperatureTests
    {
        [Fact]
        public void ProprietaryRequest_ReportsColdTemperature_OrDisconnectsWhenWarm()
        {
            using Harness cold = new Harness(c => c.Temperature = -7);
            using Harness warm = new Harness(c => c.Temperature = 30);
            cold.StartLive(1);
            warm.StartLive(1);

            cold.Client.SendProprietaryMsgRequest();
            warm.Client.SendProprietaryMsgRequest();

            cold.WaitReply("temperature -7");
            // The warm camera gives no temperature reply; instead the client reports disconnect
            // code 3.
            Harness.Until(() => warm.Disconnects.Contains(3), 10000);
        }
    }

    public class FirmwareTests
    {
        [Fact]
        public void FirmwareUpgrade_CameraReceivesWholeFile_AndReportsProgress_OrUploadEndsWhenCameraGoesAway()
        {
            using Harness h = new Harness();
            using Harness gone = new Harness();
            string file = Path.GetTempFileName();
            // 20000 zero bytes form the upload payload.
            File.WriteAllBytes(file, new byte[20000]);

            foreach (Harness x in new[] { h, gone })
            {
                x.Client.Start((int)MediaRequestMode.UPGRADE, "127.0.0.1", x.Camera.Port, "admin", "4321");
                // Both clients must report a ready upgrade session before any bytes are sent.
                Harness.Until(() => x.Client.IsFirmwareUpgradeSessionReady());
            }
            // This camera stops only after its session is ready, so that upload starts against a
            // server that has gone.
            gone.Camera.Stop();
            using (FileStream fs = File.OpenRead(file))
            using (FileStream goneFs = File.OpenRead(file))
            {
                // Runs on its own task and stream; the Wait bound checks that it ends rather than
                // hangs.
                Task goneUpload = Task.Run(() => gone.Client.SendFirmwareFile(goneFs));
                h.Client.SendFirmwareFile(fs);
                Assert.True(goneUpload.Wait(20000));
            }

            // The camera logs all 20000 bytes, acknowledges them and reports progress 100.
            h.WaitLine("firmware: 20000 of 20000 bytes received");
            h.WaitReply("ack 20000");
            h.WaitReply("FWUPGRADE_UPDATING_ISP 100");
        }
    }

    public class CommandTests
    {
        [Fact]
        public void Login_WithWrongPassword_ReportsNonZeroCode()
        {
            using Harness h = new Harness();

            h.Client.Start(3, "127.0.0.1", h.Camera.Port, 1, "admin", "wrong");

            // The callback carries the numeric authentication failure code.
            h.WaitReply("CMD_LOGIN " + (int)ResponseCode.FAILURE_AUTHENTICATION_);
            h.WaitLine("login admin: refused");
        }

        [Fact]
        public void PtzPresetAndTours_ReachTheCamera_AndPresetListComesBack()
        {
            using Harness h = new Harness(c => c.VideoFiles = new string[0]).StartLive();
            VNPClient c = h.Client;

            c.PtzUp(1); c.PtzDown(2); c.PtzLeft(3); c.PtzRight(4); c.PtzUpLeft(5); c.PtzUpRight(6);
            c.PtzDownLeft(7); c.PtzDownRight(8); c.ZoomIn(9); c.ZoomOut(10); c.PtzStop(0);
            c.SetFocusNear(11); c.SetFocusFar(12);
            // The camera logs each command with its direction name and the number passed.
            h.WaitLines("ptz UP 1", "ptz DOWN 2", "ptz LEFT 3", "ptz RIGHT 4", "ptz UP_LEFT 5", "ptz UP_RIGHT 6",
                "ptz DOWN_LEFT 7", "ptz DOWN_RIGHT 8", "ptz ZOOM_IN 9", "ptz ZOOM_OUT 10", "ptz STOP 0",
                "ptz FOCUS_NEAR 11", "ptz FOCUS_FAR 12");

            c.AddPreset(1, "Door"); c.AddPreset(2, "Gate"); c.AddPreset(3, "Yard");
            c.DeletePreset(3, "Yard"); c.MovePreset(2, "Gate"); c.GetPresetList();
            // The list has 20 slots: after adding 1 to 3 and deleting 3, it reads 1:Door,2:Gate,
            // then 3: to 20: empty, since Range(3, 18) covers 3 to 20.
            h.WaitReply("1:Door,2:Gate," + string.Concat(Enumerable.Range(3, 18).Select(i => i + ":,")));
            c.DeleteAllPreset(); c.GetPresetList();
            // After DeleteAllPreset all 20 slots are empty.
            h.WaitReply(string.Concat(Enumerable.Range(1, 20).Select(i => i + ":,")));
            h.WaitLines("preset ADD 1 Door", "preset DELETE 3", "preset MOVE 2 Gate", "preset DELETE_ALL");

            c.StartAutoPan(); c.StopAutoPan(); c.StartScan(); c.StopScan(); c.StartPattern(); c.StopPattern();
            h.WaitLines("CMD_AUTO_PAN START", "CMD_AUTO_PAN STOP", "CMD_SCAN START", "CMD_SCAN STOP",
                "CMD_PATTERN START", "CMD_PATTERN STOP");
        }

        [Fact]
        public void AreaZoom_MovesByPointAndRectangle_AndReportsPosition()
        {
            using Harness h = new Harness(c => c.VideoFiles = new string[0]).StartLive();

            // The third value, 32768 + 100, comes back unchanged as 32868.
            h.Client.SetAreaZoom(90, 40, 32768 + 100, 0);
            h.WaitReply("4 9600 4000 32868");
            h.Client.SetAreaZoom2(100, 50, 300, 150, 400, 300, 800, 600);
            h.WaitReply("4 400 200 200");
            h.Client.SendGetAreaZoomPositionRequest();
            // The position query returns the same three values the rectangle zoom set, led by 0
            // instead of 4.
            h.WaitReply("0 400 200 200");
        }

        [Fact]
        public void DeviceEvent_RaisesOnEventOccurred()
        {
            using Harness h = new Harness(c => c.VideoFiles = new string[0]).StartLive();

            // The camera pushes the events; the client reports each type name with its value.
            h.Camera.SendEvent(EventType.ALARM_IN1, 3);
            h.Camera.SendEvent(EventType.CLEAR, 1);

            h.WaitReply("ALARM_IN1 3");
            h.WaitReply("CLEAR 1");
        }

        [Fact]
        public void Talk_CameraReceivesPackets_UntilReleased()
        {
            using Harness h = new Harness(c => c.VideoFiles = new string[0]).StartLive();

            h.Client.CreateTalkSession();
            h.WaitLine("media request mode 4 pair 200");
            // Gives the talk channel time to open before packets are sent.
            Thread.Sleep(500);
            h.Client.SendTalkPacket(new byte[100]);
            h.Client.SendTalkPacket(new byte[60]);
            // The camera logs each packet and a running total: 100, then 100 + 60 = 160.
            h.WaitLines("talk: 100 bytes (100 in all)", "talk: 60 bytes (160 in all)");

            h.Client.ReleaseTalkSession();
            h.WaitLine("pair 200 closed");
        }
    }

    /// <summary>
    /// An empty marker class; the attribute keeps this collection from running alongside the other
    /// tests.
    /// </summary>
    [CollectionDefinition("Stream buffers", DisableParallelization = true)]
    public class StreamBufferCollection
    {
    }

    /// <summary>
    /// The buffers that hand frames from the receive thread to playback, run apart from the other
    /// tests, whose clients clear them.
    /// </summary>
    [Collection("Stream buffers")]
    public class StreamBufferTests
    {
        [Fact]
        public void Buffers_PutOnOneThread_TakenAndPeekedOnAnother()
        {
            // The three singletons are checked against the same contract by passing their
            // operations as delegates.
            Check(StreamVideoBuffer.Instance.GetCount, StreamVideoBuffer.Instance.PeekFrame, StreamVideoBuffer.Instance.GetFrame,
                StreamVideoBuffer.Instance.PutFrame, StreamVideoBuffer.Instance.Clear);
            Check(StreamAudioBuffer.Instance.GetCount, StreamAudioBuffer.Instance.PeekFrame, StreamAudioBuffer.Instance.GetFrame,
                StreamAudioBuffer.Instance.PutFrame, StreamAudioBuffer.Instance.Clear);
            Check(DecodedPictureBuffer.Instance.GetCount, DecodedPictureBuffer.Instance.PeekFrame, DecodedPictureBuffer.Instance.GetFrame,
                DecodedPictureBuffer.Instance.PutFrame, DecodedPictureBuffer.Instance.Clear);
        }

        /// <summary>
        /// The buffer must start empty, or the taken list would not match frames.
        /// </summary>
        static void Check(Func<int> count, Func<FrameInfo> peek, Func<FrameInfo> get, Action<FrameInfo> put, Action clear)
        {
            // Put on another thread, a few ahead of the takes here: each frame comes out once, in order.
            FrameInfo[] frames = Enumerable.Range(0, 20000).Select(i => new FrameInfo { FrameTime = i }).ToArray();
            Task putter = Task.Run(() =>
            {
                foreach (FrameInfo frame in frames)
                {
                    // Spins while more than 50 frames are queued, so the putter stays only a few
                    // frames ahead of the taker.
                    while (count() > 50)
                    {
                    }
                    put(frame);
                }
            });
            List<FrameInfo> taken = new List<FrameInfo>();
            // Reading IsCompleted before the count means frames put just before completion are
            // still drained.
            while (!putter.IsCompleted || count() > 0)
            {
                if (count() > 0)
                {
                    taken.Add(get());
                }
            }
            putter.Wait();
            Assert.Equal(frames, taken);

            // Put twice, take one and clear, over and over: each peek here still returns the frame.
            bool done = false;
            // Every put uses frames[0], so any frame a peek returns must be that same instance.
            Task changer = Task.Run(() =>
            {
                while (!Volatile.Read(ref done))
                {
                    put(frames[0]);
                    put(frames[0]);
                    get();
                    clear();
                }
            });
            try
            {
                for (int i = 0; i < 300; i++)
                {
                    Assert.Same(frames[0], peek());
                }
            }
            finally
            {
                // Runs even when an assert fails, so the changer task stops before the next buffer
                // is checked.
                Volatile.Write(ref done, true);
                changer.Wait();
            }
        }
    }
}
