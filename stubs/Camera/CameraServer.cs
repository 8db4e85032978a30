// Stand-in for the camera (a device): a VNP server on 127.0.0.1 that builds and parses every
// packet with 003's header classes. Each reply is computed from the request and its state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SELRELIA.DRAMEREL.VNPStreamer;

namespace Camera
{
    /// <summary>
    /// Set the properties, Start(), then read Port. Printed gets one line per request handled.
    /// </summary>
    public class CameraServer
    {
        /// <summary>
        /// Below this the heater is still warming up: viewers are refused and the temperature is reported.
        /// </summary>
        public const int BASE_TEMPERATURE = 10;
        const int AUDIO_CHUNK = 160;
        const int FRAME_MS = 40;
        /// <summary>The zoom position of the widest view.</summary>
        const int ZOOM_WIDE = 32768;

        /// <summary>
        /// 0 picks a free port; after Start, the port listened on.
        /// </summary>
        public int Port { get; set; }
        /// <summary>
        /// When null, any user name and password log in.
        /// </summary>
        public string User { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// One frame a file, sent in a loop: JPEG files as MJPEG, others as H.264.
        /// </summary>
        public string[] VideoFiles { get; set; } = new string[0];
        /// <summary>
        /// Sent in 160-byte G.726 frames, in a loop.
        /// </summary>
        public string AudioFile { get; set; }
        public int Temperature { get; set; } = 25;
        /// <summary>
        /// Logins beyond this many open sessions are refused as full; 0 is no limit.
        /// </summary>
        public int MaxUsers { get; set; }
        /// <summary>
        /// The A-law talk audio received is appended to this file, if set.
        /// </summary>
        public string TalkFile { get; set; }

        public event Action<string> Printed;

        TcpListener _listener;
        byte[][] _videoFrames;
        bool[] _isJpeg;
        byte[] _audio;
        readonly List<Session> _sessions = new List<Session>();
        readonly List<TcpClient> _connections = new List<TcpClient>();
        readonly string[] _presets = new string[VNPPresetUnit.LIST_COUNT];
        int[] _position = { 0, 0, ZOOM_WIDE };
        int _lastID;

        /// <summary>
        /// A logged-in device connection and the sockets paired with it.
        /// </summary>
        class Session
        {
            public int ID;
            public byte[] ObjectID = new byte[10];
            public byte[] DeviceSessionID;
            public Stream Device;
            public Dictionary<int, Pair> Pairs = new Dictionary<int, Pair>();
            public Thread StreamThread;
            public volatile int StreamID;
            public volatile bool Playing;
            public DateTime PlayTime;
        }

        class Pair
        {
            public Stream Stream;
            public int MediaSessionID;
            public int Mode;
        }

        public void Start()
        {
            _videoFrames = VideoFiles.Select(File.ReadAllBytes).ToArray();
            _isJpeg = VideoFiles.Select((f, i) => _videoFrames[i].Length > 1 && _videoFrames[i][0] == 0xFF && _videoFrames[i][1] == 0xD8
                || f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase)).ToArray();
            _audio = AudioFile != null ? File.ReadAllBytes(AudioFile) : new byte[0];
            _listener = new TcpListener(IPAddress.Loopback, Port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            TcpListener listener = _listener;
            StartThread(() => AcceptLoop(listener));
        }

        /// <summary>
        /// Stops listening and drops every connection, as a camera that goes away.
        /// </summary>
        public void Stop()
        {
            _listener.Stop();
            lock (_connections)
            {
                _connections.ForEach(c => c.Close());
            }
        }

        /// <summary>
        /// Sends a device event to every logged-in session.
        /// </summary>
        public void SendEvent(EventType eventType, int alarmPort)
        {
            Session[] sessions;
            lock (_sessions)
            {
                sessions = _sessions.ToArray();
            }
            foreach (Session session in sessions)
            {
                Send(session, CommandID.CMD_DEVICE_EVENT, 0, 0, 0, new VNPDeviceEvent(eventType, alarmPort).ToByte());
            }
            Print("event {0} port {1} to {2} session(s)", eventType, alarmPort, sessions.Length);
        }

        void Print(string format, params object[] args)
        {
            Printed?.Invoke("camera: " + string.Format(format, args));
        }

        static void StartThread(ThreadStart start)
        {
            new Thread(start) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Serves one listener until it stops; a camera that comes back gets its own loop.
        /// </summary>
        void AcceptLoop(TcpListener listener)
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    client.NoDelay = true;
                    lock (_connections)
                    {
                        _connections.Add(client);
                    }
                    StartThread(() => Serve(client));
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
                // stopped before the loop began to wait
            }
        }

        /// <summary>
        /// The first packet tells a device connection (CMD_LOGIN) from a paired one.
        /// </summary>
        void Serve(TcpClient client)
        {
            Session session = null;
            try
            {
                Stream stream = client.GetStream();
                byte[] packet;
                while ((packet = ReadPacket(stream)) != null)
                {
                    CommandID command = VNPHeader.GetCommandID(packet);
                    if (command == CommandID.CMD_MOTION_RESET && session == null)
                    {
                        ServePair(stream, packet);
                        break;
                    }
                    if (command == CommandID.CMD_LOGIN)
                    {
                        session = Login(stream, packet);
                    }
                    else if (session == null)
                    {
                        Print("{0} refused: not logged in", command);
                        stream.Write(new VNPHeader(2, command, new byte[10], new byte[2], 0, (int)ResponseCode.FAILURE_AUTHENTICATION_).ToByte());
                    }
                    else
                    {
                        Handle(session, packet, command, VNPHeader.GetSubCommand(packet), packet[VNPHeader.GetSize()..]);
                    }
                }
            }
            catch (Exception e)
            {
                if (!(e is IOException || e is ObjectDisposedException))
                {
                    Print("connection dropped: {0}", e.Message);
                }
            }
            client.Close();
            lock (_connections)
            {
                _connections.Remove(client);
            }
            if (session != null)
            {
                Close(session);
            }
        }

        static byte[] ReadPacket(Stream stream)
        {
            byte[] header = new byte[VNPHeader.GetSize()];
            if (stream.ReadAtLeast(header, header.Length, false) < header.Length || !VNPHeader.CheckValid(header, 0))
            {
                return null;
            }
            byte[] packet = new byte[header.Length + VNPHeader.GetPayloadLength(header, 0)];
            header.CopyTo(packet, 0);
            stream.ReadExactly(packet, header.Length, packet.Length - header.Length);
            return packet;
        }

        Session Login(Stream stream, byte[] packet)
        {
            string user = VNPHeader.GetLoginText(packet, 0);
            bool ok = User == null || (user == User && VNPHeader.GetLoginText(packet, 1) == Password);
            bool full;
            lock (_sessions)
            {
                full = MaxUsers > 0 && _sessions.Count >= MaxUsers;
            }
            Print("login {0}: {1}", user, !ok ? "refused" : full ? "full" : "ok");
            if (!ok || full)
            {
                stream.Write(new VNPHeader(2, CommandID.CMD_LOGIN, new byte[10], new byte[2], 0,
                    (int)(ok ? ResponseCode.FAILURE_CURRENT_USER_FULL_ : ResponseCode.FAILURE_AUTHENTICATION_)).ToByte());
                return null;
            }
            Session session = new Session { ID = Interlocked.Increment(ref _lastID), Device = stream };
            session.DeviceSessionID = BitConverter.GetBytes((ushort)session.ID);
            Random.Shared.NextBytes(session.ObjectID);
            lock (_sessions)
            {
                _sessions.Add(session);
            }
            Send(session, CommandID.CMD_LOGIN, 0, 0, 0, new byte[0]);
            return session;
        }

        void Close(Session session)
        {
            session.StreamID = 0;
            lock (_sessions)
            {
                _sessions.Remove(session);
            }
            lock (session)
            {
                foreach (Pair pair in session.Pairs.Values)
                {
                    pair.Stream.Close();
                }
            }
            Print("session {0} closed", session.ID);
        }

        void Send(Session session, CommandID command, int subCommand, int pairID, int responseCode, byte[] payload)
        {
            VNPHeader header = new VNPHeader(2, command, session.ObjectID, session.DeviceSessionID, pairID, responseCode);
            header.SubCommand = subCommand;
            lock (session.Device)
            {
                session.Device.Write(header.ToByte(payload));
            }
        }

        #region Paired sockets
        /// <summary>
        /// Pairs a socket with the session of the device session ID it names, answers on the
        /// device socket, then reads talk packets or a firmware upload from it.
        /// </summary>
        void ServePair(Stream stream, byte[] packet)
        {
            int pairID = VNPHeader.GetPairID(packet);
            Session session;
            lock (_sessions)
            {
                session = _sessions.FirstOrDefault(s => s.ID == VNPHeader.GetDeviceSessionID(packet));
            }
            if (session == null)
            {
                Print("pair {0} refused: no session {1}", pairID, VNPHeader.GetDeviceSessionID(packet));
                return;
            }
            Pair pair = new Pair { Stream = stream };
            lock (session)
            {
                session.Pairs[pairID] = pair;
            }
            Print("pair {0} with session {1}", pairID, session.ID);
            Send(session, CommandID.CMD_MOTION_RESET, 0, pairID, 0, new byte[0]);

            byte[] header = new byte[VNPMediaHeader.GetSize()];
            int received = 0;
            while (stream.ReadAtLeast(header, header.Length, false) == header.Length)
            {
                if (!VNPMediaHeader.CheckValid(header, 0, pair.MediaSessionID))
                {
                    Print("pair {0}: invalid packet", pairID);
                    return;
                }
                int length = VNPMediaHeader.GetPayloadLength(header, 0);
                if (pair.Mode == (int)MediaRequestMode.UPGRADE)
                {
                    ReceiveFirmware(session, stream);
                    continue;
                }
                byte[] talk = new byte[length];
                stream.ReadExactly(talk);
                if (TalkFile != null)
                {
                    File.AppendAllBytes(TalkFile, talk);
                }
                received += length;
                Print("talk: {0} bytes ({1} in all)", length, received);
            }
            Print("pair {0} closed", pairID);
        }

        /// <summary>
        /// Reads the upload and file headers and the file, acknowledging the bytes received on
        /// the device socket, then reports the update.
        /// </summary>
        void ReceiveFirmware(Session session, Stream stream)
        {
            byte[] headers = new byte[VNPFirmwareUploadHeader.GetSize() + VNPFileDataHeader.GetSize()];
            stream.ReadExactly(headers);
            int fileLength = VNPFileDataHeader.GetFileLength(headers[VNPFirmwareUploadHeader.GetSize()..]);
            byte[] buffer = new byte[65536];
            int received = 0;
            while (received < fileLength)
            {
                int count = stream.Read(buffer, 0, Math.Min(buffer.Length, fileLength - received));
                if (count == 0)
                {
                    break;
                }
                received += count;
                SendMessage(session, UpgradeMessage.DOWNLOAD_ACK, received, 0);
            }
            Print("firmware: {0} of {1} bytes received", received, fileLength);
            for (int percent = 50; percent <= 100 && received == fileLength; percent += 50)
            {
                SendMessage(session, UpgradeMessage.FWUPGRADE_UPDATING_ISP, percent, 0);
            }
        }

        void SendMessage(Session session, UpgradeMessage messageID, int message, int message2)
        {
            Send(session, CommandID.CMD_PTZ_MOVE, 0, 0, 0, new VNPProprietaryMsg(messageID, message, message2).ToByte());
        }
        #endregion

        #region Media
        /// <summary>
        /// Stops the stream of the session, if any, then answers and starts a new one on the
        /// requested pair. Talk and upgrade requests only get their media session ID.
        /// </summary>
        void MediaRequest(Session session, byte[] payload)
        {
            VNPMediaRequest request = new VNPMediaRequest(payload, 0);
            Pair pair;
            lock (session)
            {
                session.Pairs.TryGetValue(request.ConnPairID, out pair);
            }
            Print("media request mode {0} pair {1} profile {2}{3}", request.Mode, request.ConnPairID, request.ProfileID,
                request.Mode == (int)MediaRequestMode.SEARCH ? string.Format(" event {0} from {1:s} to {2:s}", request.EventType,
                    VNPMediaRequest.GetTime(request.StartTime, 0), VNPMediaRequest.GetTime(request.EndTime, 0)) : "");
            if (pair == null)
            {
                Print("media request ignored: pair {0} not connected", request.ConnPairID);
                return;
            }
            bool isStream = request.Mode != (int)MediaRequestMode.TALK && request.Mode != (int)MediaRequestMode.UPGRADE;
            if (isStream && Temperature < BASE_TEMPERATURE)
            {
                Print("media request refused: warming up at {0}", Temperature);
                Send(session, CommandID.CMD_MEDIA_REQUEST, 0, 0, (int)ResponseCode.FAILURE_EXCEED_USER_, request.ToByte());
                return;
            }
            request.MediaSessionID = Interlocked.Increment(ref _lastID);
            pair.Mode = request.Mode;
            pair.MediaSessionID = request.MediaSessionID;
            if (isStream && session.StreamThread != null)
            {
                // The old stream ends and the client reads what was sent of it before the reply
                // gives it the new media session ID.
                session.StreamID = 0;
                session.StreamThread.Join();
                Thread.Sleep(300);
            }
            Send(session, CommandID.CMD_MEDIA_REQUEST, 0, 0, 0, request.ToByte());
            if (isStream)
            {
                session.Playing = false;
                session.StreamID = request.MediaSessionID;
                session.StreamThread = new Thread(() => StreamMedia(session, pair.Stream, request.MediaSessionID, request.Mode)) { IsBackground = true };
                session.StreamThread.Start();
            }
        }

        /// <summary>
        /// Sends a video frame and an audio frame every 40 ms; in playback only while playing,
        /// with the play time as frame time.
        /// </summary>
        void StreamMedia(Session session, Stream stream, int mediaSessionID, int mode)
        {
            bool search = mode == (int)MediaRequestMode.SEARCH;
            bool video = search || (mode & (int)PolicyType.VNP_POLICY_VIDEO) != 0;
            bool audio = (search || (mode & (int)PolicyType.VNP_POLICY_AUDIO) != 0) && _audio.Length > 0;
            int frame = 0;
            int audioOffset = 0;
            Thread.Sleep(200);
            try
            {
                while (session.StreamID == mediaSessionID)
                {
                    if (!search || session.Playing)
                    {
                        DateTime time = search ? session.PlayTime : DateTime.Now;
                        if (video && _videoFrames.Length > 0)
                        {
                            int i = frame++ % _videoFrames.Length;
                            MediaVideoHeader header = new MediaVideoHeader(_isJpeg[i] ? CodecType.CODEC_QUAVILOR_MJPEG : CodecType.CODEC_QUAVILOR_H264,
                                _videoFrames[i].Length, time);
                            SendMedia(stream, mediaSessionID, MediaType.MEDIA_VIDEO, header.ToByte(), _videoFrames[i]);
                        }
                        if (audio)
                        {
                            byte[] chunk = _audio.Skip(audioOffset).Take(AUDIO_CHUNK).ToArray();
                            audioOffset = (audioOffset + chunk.Length) % _audio.Length;
                            SendMedia(stream, mediaSessionID, MediaType.MEDIA_AUDIO, new MediaAudioHeader(CodecType.CODEC_G726, chunk.Length).ToByte(), chunk);
                        }
                        session.PlayTime = time.AddMilliseconds(FRAME_MS);
                    }
                    Thread.Sleep(FRAME_MS);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                Print("media session {0}: connection closed", mediaSessionID);
            }
        }

        static void SendMedia(Stream stream, int mediaSessionID, MediaType mediaType, byte[] avHeader, byte[] frame)
        {
            VNPMediaHeader header = new VNPMediaHeader(mediaSessionID, (int)mediaType, VNPMediaHeader.FIRST_PACKET | VNPMediaHeader.LAST_PACKET,
                avHeader.Length + frame.Length);
            stream.Write(header.ToByte().Concat(avHeader).Concat(frame).ToArray());
        }
        #endregion

        /// <summary>
        /// One request on the device socket of a logged-in session.
        /// </summary>
        void Handle(Session session, byte[] packet, CommandID command, int sub, byte[] payload)
        {
            byte[] reply = new byte[0];
            switch (command)
            {
                case CommandID.CMD_HEARTBEAT:
                    Print("heartbeat session {0}", session.ID);
                    break;
                case CommandID.CMD_MEDIA_REQUEST:
                    MediaRequest(session, payload);
                    return;
                case CommandID.CMD_MEDIA_CLOSE:
                    int mediaSessionID = new VNPMediaRequest(payload, 0).MediaSessionID;
                    if (session.StreamID == mediaSessionID)
                    {
                        session.StreamID = 0;
                    }
                    Print("media close {0}", mediaSessionID);
                    break;
                case CommandID.CMD_SEARCH_CONTROL:
                    SearchControlCommandID control = VNPSearchControl.GetCommandID(payload, 0);
                    session.PlayTime = VNPSearchControl.GetTime(payload, 0);
                    session.Playing = control == SearchControlCommandID.PLAY;
                    Print("search {0} media session {1} from {2:s}", control, VNPSearchControl.GetMediaSessionID(payload, 0), session.PlayTime);
                    reply = payload;
                    break;
                case CommandID.CMD_PTZ:
                    Print("ptz {0} {1}", (PTZCommand)sub, VNPHeader.GetValue(packet, 0));
                    break;
                case CommandID.CMD_PRESET:
                    reply = Preset((PresetCommand)sub, VNPPresetUnit.GetIndex(payload, 0), VNPPresetUnit.GetName(payload, 0));
                    break;
                case CommandID.CMD_AUTO_PAN:
                case CommandID.CMD_SCAN:
                case CommandID.CMD_PATTERN:
                    Print("{0} {1}", command, (AutoPanCommand)sub);
                    break;
                case CommandID.CMD_AREA_ZOOM:
                    reply = AreaZoom(packet, ref sub);
                    break;
                case CommandID.CMD_PTZ_MOVE:
                    UpgradeMessage messageID = VNPProprietaryMsg.GetMessageID(payload);
                    Print("proprietary {0}: temperature {1}, base {2}", messageID, Temperature, BASE_TEMPERATURE);
                    if (messageID != UpgradeMessage.CAMERA_TEMPERATURE)
                    {
                        return;
                    }
                    reply = new VNPProprietaryMsg(messageID, Temperature, BASE_TEMPERATURE).ToByte();
                    break;
                default:
                    Print("unknown command {0}", command);
                    return;
            }
            Send(session, command, sub, 0, 0, reply);
        }

        byte[] Preset(PresetCommand command, int index, string name)
        {
            Print("preset {0} {1} {2}", command, index, name);
            bool inList = index >= 1 && index <= _presets.Length;
            lock (_presets)
            {
                switch (command)
                {
                    case PresetCommand.ADD:
                        if (inList)
                        {
                            _presets[index - 1] = name;
                        }
                        break;
                    case PresetCommand.DELETE:
                        if (inList)
                        {
                            _presets[index - 1] = null;
                        }
                        break;
                    case PresetCommand.DELETE_ALL:
                        Array.Clear(_presets);
                        break;
                    case PresetCommand.GETLIST:
                        return VNPPresetUnit.ListToByte(_presets);
                }
            }
            return new byte[0];
        }

        /// <summary>
        /// MOVE_POSITION goes to x, y and a zoom given as the step past the wide end ZOOM_WIDE
        /// (reply mode 1); MOVE_AREA goes to the centre of a source rectangle, zoomed to fill the
        /// width in percent, or at the same zoom for a point (reply mode 1, as MOVE_POSITION);
        /// GET_POSITION tells where it is (mode 0).
        /// </summary>
        byte[] AreaZoom(byte[] packet, ref int sub)
        {
            AreazoomCommand command = (AreazoomCommand)sub;
            int mode = 0;
            if (command == AreazoomCommand.MOVE_POSITION)
            {
                _position = new[] { VNPHeader.GetValue(packet, 0), VNPHeader.GetValue(packet, 1), ZOOM_WIDE + VNPHeader.GetValue(packet, 2) };
                mode = 1;
            }
            else if (command == AreazoomCommand.MOVE_AREA)
            {
                int left = VNPHeader.GetValue(packet, 0), top = VNPHeader.GetValue(packet, 1);
                int right = VNPHeader.GetValue(packet, 2), bottom = VNPHeader.GetValue(packet, 3);
                _position = new[] { (left + right) / 2, (top + bottom) / 2, right > left ? VNPHeader.GetValue(packet, 4) * 100 / (right - left) : _position[2] };
                sub = (int)AreazoomCommand.MOVE_POSITION;
                mode = 1;
            }
            Print("area zoom {0}: x {1} y {2} zoom {3}", command, _position[0], _position[1], _position[2]);
            return VNPHeader.ValuesToByte(mode, _position[0], _position[1], _position[2]);
        }
    }
}
