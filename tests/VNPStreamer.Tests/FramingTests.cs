/*
 * Checks how the streamer's sessions cut a TCP byte stream into packets. A loopback listener plays
 * the device: it accepts the session's connection and writes prepared packets in pieces, split at
 * offsets the test chooses. ConnectMedia opens a media session and routes its frame and disconnect
 * events into the two queues. Media builds one media packet, and WriteInPieces sends bytes with a
 * pause after each piece. Each test then polls with Harness.Until until the expected frames have
 * arrived and compares them, in order, with what was written.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SELRELIA.DRAMEREL.VNPStreamer;
using Xunit;

namespace VNPStreamer.Tests
{
    /// <summary>
    /// The framing rules the jobs rest on, with a raw socket as the device that writes the
    /// packets in pieces of its choosing.
    /// </summary>
    public class FramingTests
    {
        /// <summary>
        /// The media session ID. Media stamps it on every packet unless given another, and the last
        /// test expects a packet with a different ID to end the session.
        /// </summary>
        const int ID = 77;

        static readonly byte[] Pair = new VNPHeader(2, CommandID.CMD_MOTION_RESET, new byte[10], new byte[2], 100, 0).ToByte();

        /// <summary>
        /// The session's event handlers fill these queues while the test thread polls them, so they
        /// are concurrent queues. xUnit builds a new instance for each test, so every test starts
        /// with both empty.
        /// </summary>
        readonly ConcurrentQueue<string> _received = new ConcurrentQueue<string>();
        readonly ConcurrentQueue<int> _disconnects = new ConcurrentQueue<int>();

        /// <summary>
        /// Connects a media session to a listener and returns the device side after the pairing
        /// packet. Frames arrive in _received as "TYPE header-size frame-text".
        /// </summary>
        NetworkStream ConnectMedia(bool extensionMode)
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint for
            // Connect.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            VNPMediaSession session = new VNPMediaSession { FrameExtensionMode = extensionMode, MediaSessionID = ID };
            session.OnResponseReceived += (t, h, f) => _received.Enqueue(t + " " + h.Length + " " + Encoding.ASCII.GetString(f));
            session.OnDisconnected += _disconnects.Enqueue;
            session.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, new byte[2]);
            NetworkStream device = listener.AcceptTcpClient().GetStream();
            // Only this one connection is needed, so the listener is stopped as soon as it is
            // accepted.
            listener.Stop();
            // On connect the session sends a pairing packet the size of one VNPHeader. Reading it
            // off here leaves the stream holding only the test's own writes.
            device.ReadExactly(new byte[VNPHeader.GetSize()]);
            return device;
        }

        /// <summary>
        /// Returns a media header carrying the payload length, followed by the payload. An audio
        /// header precedes the ASCII text for any non-video type, while video gets a video header
        /// only when FIRST_PACKET is set. Later fragments of a video frame therefore carry bare
        /// text, and the extension-mode test expects them to be joined onto the first fragment's
        /// header.
        /// </summary>
        static byte[] Media(MediaType type, int flags, string text, int id = ID)
        {
            byte[] av = type != MediaType.MEDIA_VIDEO ? new MediaAudioHeader(CodecType.CODEC_G726, text.Length).ToByte()
                : (flags & VNPMediaHeader.FIRST_PACKET) != 0 ? new MediaVideoHeader(CodecType.CODEC_QUAVILOR_H264, text.Length, DateTime.Now).ToByte()
                : new byte[0];
            byte[] payload = av.Concat(Encoding.ASCII.GetBytes(text)).ToArray();
            return new VNPMediaHeader(id, (int)type, flags, payload.Length).ToByte().Concat(payload).ToArray();
        }

        /// <summary>
        /// Cuts are ascending, absolute offsets into data, and data.Length is appended to give the
        /// last piece. Cuts 20, 50, 95 send bytes 0–19, 20–49, 50–94 and then 95 to the end; no
        /// cuts sends everything in one write. The 50 ms pause after each write gives the reader
        /// time to take each piece on its own, so packets reach the session cut where the test
        /// chose.
        /// </summary>
        static void WriteInPieces(NetworkStream device, byte[] data, params int[] cuts)
        {
            int from = 0;
            foreach (int cut in cuts.Append(data.Length))
            {
                device.Write(data, from, cut - from);
                device.Flush();
                Thread.Sleep(50);
                from = cut;
            }
        }

        [Fact]
        public void DeviceAndMediaSessions_JoinSplitPackets_AndSplitMergedOnes()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            VNPDeviceSession deviceSession = new VNPDeviceSession();
            ConcurrentQueue<byte[]> packets = new ConcurrentQueue<byte[]>();
            deviceSession.OnResponseReceived += packets.Enqueue;
            deviceSession.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            NetworkStream device = listener.AcceptTcpClient().GetStream();
            // Three PTZ packets with 7, 14 and 21 body bytes, so each one has a different length.
            byte[][] sent = Enumerable.Range(1, 3).Select(i =>
                new VNPHeader(2, CommandID.CMD_PTZ, new byte[10], new byte[2], 0, 0).ToByte(new byte[i * 7])).ToArray();
            // The packets are sent joined end to end and cut at 20, 50 and 95. The session must
            // still hand back each packet whole, in order, and equal byte for byte to what was
            // built.
            WriteInPieces(device, sent.SelectMany(p => p).ToArray(), 20, 50, 95);
            Harness.Until(() => packets.Count == 3);
            Assert.Equal(sent, packets.ToArray());
            deviceSession.Close();

            NetworkStream media = ConnectMedia(false);
            byte[] stream = Media(MediaType.MEDIA_VIDEO, 3, "frame-one").Concat(Media(MediaType.MEDIA_AUDIO, 3, "sound"))
                .Concat(Media(MediaType.MEDIA_VIDEO, 3, "frame-two")).ToArray();
            // The cut at stream.Length - 3 leaves only the last three letters of "frame-two" for
            // the final write, so the last frame is complete only then.
            WriteInPieces(media, stream, 5, 30, stream.Length - 3);
            Harness.Until(() => _received.Count == 3);
            // 16 and 8 are the header lengths the event reports with each video and each audio
            // frame.
            Assert.Equal(new[] { "MEDIA_VIDEO 16 frame-one", "MEDIA_AUDIO 8 sound", "MEDIA_VIDEO 16 frame-two" }, _received);
            Assert.Empty(_disconnects);
        }

        [Fact]
        public void ExtensionMode_ReassemblesFragmentsInOrder_AmongAudioPackets()
        {
            NetworkStream media = ConnectMedia(true);
            // Audio passes straight through while a video frame is still in fragments: AAA carries
            // FIRST_PACKET, BBB no flag and CCC LAST_PACKET. The joined frame is therefore
            // expected only after sound2, followed by the one-packet frame "whole".
            byte[] stream = Media(MediaType.MEDIA_AUDIO, 0, "sound1")
                .Concat(Media(MediaType.MEDIA_VIDEO, VNPMediaHeader.FIRST_PACKET, "AAA"))
                .Concat(Media(MediaType.MEDIA_VIDEO, 0, "BBB"))
                .Concat(Media(MediaType.MEDIA_AUDIO, 0, "sound2"))
                .Concat(Media(MediaType.MEDIA_VIDEO, VNPMediaHeader.LAST_PACKET, "CCC"))
                .Concat(Media(MediaType.MEDIA_VIDEO, 3, "whole")).ToArray();

            WriteInPieces(media, stream, 40, 100);

            Harness.Until(() => _received.Count == 4);
            Assert.Equal(new[] { "MEDIA_AUDIO 8 sound1", "MEDIA_AUDIO 8 sound2", "MEDIA_VIDEO 16 AAABBBCCC", "MEDIA_VIDEO 16 whole" }, _received);
            Assert.Empty(_disconnects);
        }

        [Fact]
        public void InvalidMediaPacket_EndsTheSession()
        {
            NetworkStream media = ConnectMedia(false);

            // The second packet carries ID - 1, that is 76 instead of 77. The frame before it is
            // still delivered, and the session is expected to report disconnect code 1 with no
            // frame after it.
            WriteInPieces(media, Media(MediaType.MEDIA_VIDEO, 3, "ok").Concat(Media(MediaType.MEDIA_VIDEO, 3, "stale", ID - 1)).ToArray());

            Harness.Until(() => _disconnects.Contains(1));
            Assert.Equal(new[] { "MEDIA_VIDEO 16 ok" }, _received);
        }
    }
}
