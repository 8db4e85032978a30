/*
 * Sets up each test. It writes small media files to a fresh temp directory and starts a camera
 * server on them. It then starts the App through the plugin host with merged init parameters.
 * Camera lines, page lines and `Debug.WriteLine` output are each gathered into concurrent queues
 * the tests poll. `Start` must follow construction, and `Dispose` exits the host, stops the camera
 * and removes the trace listener.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Camera;
using SilverlightStandIn;
using StbImageWriteSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WebViewer.Tests
{
    /// <summary>
    /// A camera stand-in on a free loopback port and the viewer App started against it through the host.
    /// </summary>
    sealed class Viewer : IDisposable
    {
        public readonly CameraServer Camera;
        public readonly ConcurrentQueue<string> CameraLines = new ConcurrentQueue<string>();
        public readonly LineWriter Page = new LineWriter();
        /// <summary>The lines the code writes with Debug.WriteLine while the viewer runs.</summary>
        public readonly DebugLines Debug = new DebugLines();
        public PluginHost Host;

        public Viewer(string codec, Action<CameraServer> setup = null)
        {
            string dir = Path.Combine(Path.GetTempPath(), "viewer-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, "a.jpg"), Jpeg());
            File.WriteAllBytes(Path.Combine(dir, "b.264"), Enumerable.Range(0, 4000).Select(i => (byte)(i * 7)).ToArray());
            File.WriteAllBytes(Path.Combine(dir, "c.g726"), Enumerable.Range(0, 800).Select(i => (byte)(i * 13)).ToArray());
            Camera = new CameraServer
            {
                User = "admin",
                Password = "4321",
                VideoFiles = codec == "MJPEG" ? new[] { Path.Combine(dir, "a.jpg") } : codec == "H264" ? new[] { Path.Combine(dir, "b.264") } : new string[0],
                AudioFile = Path.Combine(dir, "c.g726")
            };
            // Registered per viewer and removed in `Dispose`; with tests run one at a time, each
            // viewer gets only its own run's lines.
            Trace.Listeners.Add(Debug);
            // Runs before `Printed` is subscribed and before the server starts, so setup can
            // change limits or temperature and attach its own handlers first.
            setup?.Invoke(Camera);
            Camera.Printed += CameraLines.Enqueue;
            Camera.Start();
        }

        public static byte[] Jpeg()
        {
            byte[] rgb = new byte[16 * 16 * 3];
            for (int i = 0; i < rgb.Length; i++) rgb[i] = (byte)(i * 5);
            using MemoryStream stream = new MemoryStream();
            new ImageWriter().WriteJpg(rgb, 16, 16, ColorComponents.RedGreenBlue, stream, 90);
            return stream.ToArray();
        }

        public Viewer Start(params string[] initParams)
        {
            string[] defaults = { "culture=en-US", "model=SNB-5004", "ip=127.0.0.1", "port=" + Camera.Port, "user=admin", "password=4321" };
            // A default is dropped when an init parameter has the same key, and the init
            // parameters are appended. For example, "culture=fr-FR" replaces "culture=en-US" while
            // the other defaults stay.
            Host = PluginHost.Start(() => new App(), Page, defaults.Where(d => !initParams.Any(p => p.Split('=')[0] == d.Split('=')[0])).Concat(initParams).ToArray());
            return this;
        }

        /// <summary>Runs "show NAME" and returns the value of one property it printed.</summary>
        public string Show(string name, string property)
        {
            Host.Run("show " + name);
            string line = Page.Lines.Last(l => l.StartsWith(name + ": "));
            // Expects a line such as "NAME: a=1; b=2": the pairs are split on "; " and each pair
            // on its first '='. It takes the last line for the name, so it reads the line that was
            // just printed.
            return line.Substring(name.Length + 2).Split("; ").Select(p => p.Split('=', 2)).First(p => p[0] == property)[1];
        }

        /// <summary>Drags the mouse on the drawing surface from one point to another.</summary>
        public void Drag(int x1, int y1, int x2, int y2)
        {
            Host.Run($"down TransformCanvas {x1} {y1}");
            Host.Run($"move TransformCanvas {x2} {y2}");
            Host.Run($"up TransformCanvas {x2} {y2}");
        }

        /// <summary>
        /// Polls every 50 ms. The condition is checked before the deadline, so one already true
        /// returns at once, and a false one past the deadline fails the test with "timed out".
        /// </summary>
        public static void Until(Func<bool> condition, int ms = 8000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            // `Host` is null when a test has already exited it, or when `Start` was never called.
            if (Host != null) Host.Exit();
            Camera.Stop();
            Trace.Listeners.Remove(Debug);
        }
    }

    /// <summary>Collects the lines the code writes with Debug.WriteLine.</summary>
    sealed class DebugLines : TraceListener
    {
        public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();
        public override void Write(string message) { }
        /// <summary>
        /// Only whole lines are kept; partial `Write` calls are dropped.
        /// </summary>
        public override void WriteLine(string message) { Lines.Enqueue(message); }
    }

    /// <summary>Collects the lines the host prints, from any thread, and apart those printed off the UI thread.</summary>
    sealed class LineWriter : TextWriter
    {
        readonly ConcurrentQueue<string> _lines = new ConcurrentQueue<string>();
        public readonly ConcurrentQueue<string> OffUIThread = new ConcurrentQueue<string>();
        public override Encoding Encoding { get { return Encoding.UTF8; } }
        public override void WriteLine(string value)
        {
            _lines.Enqueue(value);
            // `CheckAccess` is false when writing from a thread other than the UI dispatcher's, so
            // those lines are also kept apart.
            if (!System.Windows.Deployment.Current.Dispatcher.CheckAccess()) OffUIThread.Enqueue(value);
        }
        public string[] Lines { get { return _lines.ToArray(); } }
    }
}
