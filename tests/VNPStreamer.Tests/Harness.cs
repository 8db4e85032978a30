/*
 * Sets up a CameraServer on loopback that serves three small media files from a fresh temp folder.
 * Every VNPClient event is wired into a concurrent queue, as text or bytes, so tests can poll
 * them: camera printouts go to Lines, frames to Video and AudioFrames, frame times to Times,
 * disconnect codes to Disconnects and command answers to Replies. Until is the polling loop behind
 * WaitLine, WaitLines and WaitReply. StartLive starts the client and waits for the camera to
 * report the pairing, and Dispose stops the client before the camera.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Camera;
using SELRELIA.DRAMEREL.VNPStreamer;

namespace VNPStreamer.Tests
{
    /// <summary>
    /// A camera stand-in on a free loopback port with a VNPClient that records its events.
    /// </summary>
    sealed class Harness : IDisposable
    {
        /// <summary>
        /// Each frame's generator is seeded with its length, so the frame has the same bytes on
        /// every run. The first two bytes are then set by hand; 0xFF 0xD8 is the JPEG
        /// start-of-image marker.
        /// </summary>
        public static readonly byte[] Jpeg = Frame(0xFF, 0xD8, 3000);
        public static readonly byte[] H264 = Frame(0x00, 0x00, 5000);
        public static readonly byte[] Audio = Frame(0x11, 0x22, 1000);

        public readonly CameraServer Camera;
        public readonly VNPClient Client = new VNPClient();
        public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();
        public readonly ConcurrentQueue<byte[]> Video = new ConcurrentQueue<byte[]>();
        public readonly ConcurrentQueue<byte[]> AudioFrames = new ConcurrentQueue<byte[]>();
        public readonly ConcurrentQueue<DateTime> Times = new ConcurrentQueue<DateTime>();
        public readonly ConcurrentQueue<int> Disconnects = new ConcurrentQueue<int>();
        public readonly ConcurrentQueue<string> Replies = new ConcurrentQueue<string>();

        public Harness(Action<CameraServer> setup = null)
        {
            // A folder named by a new GUID keeps two harnesses from writing into the same files.
            string dir = Path.Combine(Path.GetTempPath(), "vnp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, "a.jpg"), Jpeg);
            File.WriteAllBytes(Path.Combine(dir, "b.264"), H264);
            File.WriteAllBytes(Path.Combine(dir, "c.g726"), Audio);
            Camera = new CameraServer
            {
                User = "admin",
                Password = "4321",
                VideoFiles = new[] { Path.Combine(dir, "a.jpg"), Path.Combine(dir, "b.264") },
                AudioFile = Path.Combine(dir, "c.g726")
            };
            // The setup hook runs after the defaults are set and before Start, so a test can
            // change any setting before the camera listens.
            setup?.Invoke(Camera);
            Camera.Printed += Lines.Enqueue;
            Camera.Start();
            Client.OnVideoFrameCompleted += (h, f) => Video.Enqueue(f);
            Client.OnAudioFrameCompleted += (h, f) => AudioFrames.Enqueue(f);
            Client.OnFrameTimeDisplayed += (y, mo, d, h, mi, s) => Times.Enqueue(new DateTime(y, mo, d, h, mi, s));
            Client.OnDisconnected += Disconnects.Enqueue;
            // Replies collects several events as plain strings, such as a command answer as
            // "command code" or a firmware answer with its type as an int. WaitReply can then
            // match any of them by exact text.
            Client.OnCommandResponsed += (c, code) => Replies.Enqueue(c + " " + code);
            Client.OnPresetListReceived += s => Replies.Enqueue(s);
            Client.OnAreazoomPositionReceived += (m, x, y, z) => Replies.Enqueue(string.Join(" ", m, x, y, z));
            Client.OnTemperatureReceived += t => Replies.Enqueue("temperature " + t);
            Client.OnEventOccurred += (e, p) => Replies.Enqueue(e + " " + p);
            Client.OnDownloadProgressed += n => Replies.Enqueue("ack " + n);
            Client.OnFirmwareUpgradeResponse += (m, t) => Replies.Enqueue(m + " " + (int)t);
        }

        static byte[] Frame(byte first, byte second, int length)
        {
            byte[] frame = new byte[length];
            new Random(length).NextBytes(frame);
            frame[0] = first;
            frame[1] = second;
            return frame;
        }

        /// <summary>
        /// Live start; returns once the camera has paired the media socket.
        /// </summary>
        public Harness StartLive(int mode = 3)
        {
            // The user and password match the ones the camera was given in the constructor.
            Client.Start(mode, "127.0.0.1", Camera.Port, 1, "admin", "4321");
            // Waits for a camera line containing "pair 100", which the camera prints once the
            // media socket is paired.
            WaitLine("pair 100");
            return this;
        }

        /// <summary>
        /// Polls every 20 ms against the wall clock. The condition is checked before the deadline,
        /// so it is always tried at least once and a condition met on the last check still passes;
        /// otherwise a TimeoutException fails the test.
        /// </summary>
        public static void Until(Func<bool> condition, int ms = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    throw new TimeoutException("condition not met in " + ms + " ms");
                }
                Thread.Sleep(20);
            }
        }

        public void WaitLine(string text, int ms = 5000)
        {
            Until(() => Lines.Any(l => l.Contains(text)), ms);
        }

        /// <summary>
        /// Waits until the camera has printed lines containing each text, in this order.
        /// </summary>
        public void WaitLines(params string[] texts)
        {
            // Treats texts as a subsequence of Lines, where each line can advance at most one
            // step. For texts a, b and lines b, a, b: the first line matches nothing, the second
            // matches a and the third matches b, so the wait ends.
            Until(() =>
            {
                int i = 0;
                foreach (string line in Lines)
                {
                    if (i < texts.Length && line.Contains(texts[i]))
                    {
                        i++;
                    }
                }
                return i == texts.Length;
            });
        }

        public void WaitReply(string text, int ms = 5000)
        {
            // Unlike WaitLine, which accepts a substring, a reply must equal the text exactly.
            Until(() => Replies.Contains(text), ms);
        }

        public void Dispose()
        {
            Client.Stop();
            Camera.Stop();
        }
    }
}
