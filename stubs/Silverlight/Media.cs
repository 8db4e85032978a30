// Stand-in for the Silverlight runtime: media elements and sources, bitmaps, colours. Nothing is drawn on a
// screen: a MediaElement pulls the samples of its source on a background thread and counts them.
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Media;
using StbImageSharp;

namespace System.Windows.Media
{
    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color Blue { get { return Color.FromArgb(255, 0, 0, 255); } }
        public static Color Cyan { get { return Color.FromArgb(255, 0, 255, 255); } }
        public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
        public static Color Green { get { return Color.FromArgb(255, 0, 128, 0); } }
        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
        public static Color Yellow { get { return Color.FromArgb(255, 255, 255, 0); } }
    }

    public enum MediaStreamType { Audio, Video }
    public enum MediaSourceAttributesKeys { CanSeek, Duration }
    public enum MediaStreamAttributeKeys { CodecPrivateData, VideoFourCC, Width, Height }
    public enum MediaSampleAttributeKeys { FrameWidth, FrameHeight }

    public class MediaStreamDescription
    {
        public MediaStreamDescription(MediaStreamType type, IDictionary<MediaStreamAttributeKeys, string> mediaStreamAttributes)
        {
            Type = type; MediaAttributes = mediaStreamAttributes;
        }
        public MediaStreamType Type { get; private set; }
        public IDictionary<MediaStreamAttributeKeys, string> MediaAttributes { get; private set; }
    }

    public class MediaStreamSample
    {
        public MediaStreamSample(MediaStreamDescription mediaStreamDescription, Stream stream, long offset, long count, long timestamp, IDictionary<MediaSampleAttributeKeys, string> attributes)
        {
            // Offset, timestamp and attributes are dropped, while Silverlight's MediaStreamSample
            // exposes them as Offset, Timestamp and Attributes.
            MediaStreamDescription = mediaStreamDescription; Stream = stream; Count = count;
        }
        public MediaStreamDescription MediaStreamDescription { get; private set; }
        public Stream Stream { get; private set; }
        public long Count { get; private set; }
    }

    /// <summary>The renderer calls OpenMediaAsync, SeekAsync(0), then GetSampleAsync per stream; the source answers with the Report methods.</summary>
    public abstract class MediaStreamSource
    {
        internal readonly List<MediaStreamDescription> Streams = new List<MediaStreamDescription>();
        internal readonly AutoResetEvent Reported = new AutoResetEvent(false);
        internal MediaStreamSample LastSample;

        protected abstract void OpenMediaAsync();
        protected abstract void SeekAsync(long seekToTime);
        protected abstract void GetSampleAsync(MediaStreamType mediaStreamType);
        protected abstract void CloseMedia();

        protected void ReportOpenMediaCompleted(IDictionary<MediaSourceAttributesKeys, string> mediaStreamAttributes, IEnumerable<MediaStreamDescription> availableMediaStreams)
        {
            // The source attributes, such as Duration and CanSeek, are ignored here, whereas
            // Silverlight uses them.
            Streams.AddRange(availableMediaStreams);
            Reported.Set();
        }

        protected void ReportSeekCompleted(long timeSeekedTo) { Reported.Set(); }

        protected void ReportGetSampleCompleted(MediaStreamSample mediaStreamSample)
        {
            LastSample = mediaStreamSample;
            Reported.Set();
        }

        internal void Open() { OpenMediaAsync(); }
        internal void Seek(long time) { SeekAsync(time); }
        internal void GetSample(MediaStreamType type) { GetSampleAsync(type); }
        internal void Close() { CloseMedia(); }
    }
}

namespace System.Windows.Controls
{
    public class MediaElement : FrameworkElement
    {
        MediaStreamSource _source;
        volatile bool _playing;
        int _samplesDrawn;

        /// <summary>
        /// Setting Source opens nothing here, and only SetSource gives the element media, whereas
        /// Silverlight loads media from the Uri.
        /// </summary>
        public Uri Source { get; set; }
        public double Volume { get; set; } = 0.5;

        /// <summary>Samples the stand-in renderer has taken from the source (printed by the host's show).</summary>
        internal int SamplesDrawn { get { return _samplesDrawn; } }

        public void SetSource(MediaStreamSource mediaStreamSource)
        {
            Stop();
            _source = mediaStreamSource;
        }

        public void Play()
        {
            if (_source == null || _playing) return;
            _playing = true;
            MediaStreamSource source = _source;
            Thread renderer = new Thread(() => Render(source));
            renderer.IsBackground = true;
            renderer.Name = "MediaElement";
            renderer.Start();
        }

        public void Stop()
        {
            if (!_playing) return;
            _playing = false;
            _source.Close();
        }

        void Render(MediaStreamSource source)
        {
            source.Open();
            if (!Wait(source)) return;
            source.Seek(0);
            if (!Wait(source)) return;
            while (_playing)
            {
                foreach (MediaStreamDescription stream in source.Streams)
                {
                    source.GetSample(stream.Type);
                    if (!Wait(source)) return;
                    if (source.LastSample != null && source.LastSample.Stream != null) Interlocked.Increment(ref _samplesDrawn);
                }
            }
        }

        bool Wait(MediaStreamSource source)
        {
            while (_playing)
            {
                if (source.Reported.WaitOne(100)) return true;
            }
            return false;
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }
    }

    /// <summary>Decodes the picture it is given (a served decoder stands in for the plug-in's); bad data throws.</summary>
    public class BitmapImage : BitmapSource
    {
        public BitmapImage() { }
        /// <summary>
        /// The Uri is only stored, so PixelWidth and PixelHeight stay 0 until SetSource, while
        /// Silverlight downloads and decodes the image.
        /// </summary>
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }

        public void SetSource(Stream streamSource)
        {
            ImageResult image = ImageResult.FromStream(streamSource, ColorComponents.RedGreenBlueAlpha);
            PixelWidth = image.Width;
            PixelHeight = image.Height;
        }
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Pixels = new int[pixelWidth * pixelHeight];
        }
        public int[] Pixels { get; private set; }
    }
}
