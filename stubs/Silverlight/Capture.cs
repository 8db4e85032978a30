// Stand-in for the Silverlight runtime's microphone capture (a device) and local messaging. The microphone
// yields 16-bit mono 8 kHz PCM read from the file named by the MICROPHONE_PCM environment setting.
using System.IO;
using System.Threading;
using SilverlightStandIn;

namespace System.Windows.Media
{
    public class AudioCaptureDevice { }

    public class AudioFormat { }

    public static class CaptureDeviceConfiguration
    {
        public static bool AllowedDeviceAccess { get; private set; }

        /// <summary>The user of the stand-in always allows the device.</summary>
        public static bool RequestDeviceAccess()
        {
            AllowedDeviceAccess = true;
            return true;
        }

        public static AudioCaptureDevice GetDefaultAudioCaptureDevice() { return new AudioCaptureDevice(); }
    }

    public class CaptureSource
    {
        volatile bool _running;
        internal AudioSink Sink;

        public AudioCaptureDevice AudioCaptureDevice { get; set; }

        public void Start()
        {
            string file = Environment.GetEnvironmentVariable("MICROPHONE_PCM");
            if (AudioCaptureDevice == null || Sink == null || _running) return;
            _running = true;
            Thread capture = new Thread(() =>
            {
                Sink.Started();
                byte[] pcm = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
                // 20 ms of 8 kHz 16-bit PCM a chunk, in real time
                for (int offset = 0; _running && offset < pcm.Length; offset += 320)
                {
                    byte[] chunk = new byte[Math.Min(320, pcm.Length - offset)];
                    Array.Copy(pcm, offset, chunk, 0, chunk.Length);
                    Sink.Samples(offset / 16 * 10000L, chunk.Length / 16 * 10000L, chunk);
                    Thread.Sleep(20);
                }
                Sink.Stopped();
            });
            capture.IsBackground = true;
            capture.Start();
        }

        public void Stop() { _running = false; }
    }

    public abstract class AudioSink
    {
        CaptureSource _captureSource;

        public CaptureSource CaptureSource
        {
            get { return _captureSource; }
            set { _captureSource = value; value.Sink = this; }
        }

        protected abstract void OnCaptureStarted();
        protected abstract void OnCaptureStopped();
        protected abstract void OnFormatChange(AudioFormat audioFormat);
        protected abstract void OnSamples(long sampleTimeInHundredNanoseconds, long sampleDurationInHundredNanoseconds, byte[] sampleData);

        internal void Started() { OnFormatChange(new AudioFormat()); OnCaptureStarted(); }
        internal void Samples(long time, long duration, byte[] data) { OnSamples(time, duration, data); }
        internal void Stopped() { OnCaptureStopped(); }
    }
}

namespace System.Windows.Messaging
{
    /// <summary>Local messaging to another plug-in on the page: the host prints what it would receive.</summary>
    public class LocalMessageSender
    {
        readonly string _receiverName;
        public LocalMessageSender(string receiverName) { _receiverName = receiverName; }
        public void SendAsync(string message) { PluginHost.Print("message: " + _receiverName + " " + message); }
    }
}
