using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Media;
using SELRELIA.DRAMEREL.VNPStreamer;
using StbImageSharp;

namespace SELRELIA.DRAMEREL.VNPMedia
{
    /// <summary>
    /// Video source fed by VNPClient.OnVideoFrameCompleted through StreamVideoBuffer. H.264 frames are
    /// handed to the MediaElement as samples. MJPEG frames go to the OnFrameTimeDisplayed subscriber
    /// when there is one, otherwise they are decoded for GetNextVideoFrame.
    /// </summary>
    public class VNPMediaVideoStreamSource : MediaStreamSource
    {
        public delegate void OnErrorEventHandler();
        public event OnErrorEventHandler OnError;

        public delegate void OnFrameTimeDisplayedEventHandler(FrameInfo fInfo);
        public event OnFrameTimeDisplayedEventHandler OnFrameTimeDisplayed;

        int _width;
        int _height;
        CodecType _codecType;
        // most frames kept waiting; older ones are dropped beyond it
        int _maxFrames;
        int _prevCount = 1;
        volatile bool _isClosed = false;
        Queue<long> _arrivals = new Queue<long>();
        long _timestamp;
        VNPMediaVideoFrameInfo _lastFrame;
        MediaStreamDescription _streamDescription;

        public VNPMediaVideoStreamSource(int width, int height, CodecType codecType, int maxFrames)
            : this(width, height, codecType, maxFrames, 0, false)
        {
        }

        public VNPMediaVideoStreamSource(int width, int height, CodecType codecType, int maxFrames, int bitrate)
            : this(width, height, codecType, maxFrames, bitrate, false)
        {
        }

        public VNPMediaVideoStreamSource(int width, int height, CodecType codecType, int maxFrames, int bitrate, bool isLowBitrate)
        {
            _width = width;
            _height = height;
            _codecType = codecType;
            _maxFrames = maxFrames;
            Debug.WriteLine("VNPMediaVideoStreamSource " + width + "x" + height + " " + codecType + " bitrate " + bitrate + " low " + isLowBitrate);
        }

        /// <summary>
        /// How many of the last frame intervals are averaged to time each H.264 sample.
        /// </summary>
        public void SetPrevCount(int count)
        {
            _prevCount = count;
        }

        public void OnVideo(byte[] abytAVHeader, byte[] abytFrame)
        {
            if (_isClosed)
                return;

            FrameInfo fInfo = new FrameInfo();
            fInfo.AVMediaType = MediaType.MEDIA_VIDEO;
            fInfo.AVHeader = abytAVHeader;
            fInfo.Frame = abytFrame;
            fInfo.FrameTime = DateTime.Now.Ticks;

            OnFrameTimeDisplayedEventHandler handler = OnFrameTimeDisplayed;
            if (_codecType == CodecType.CODEC_QUAVILOR_MJPEG && handler != null)
            {
                handler(fInfo);
                return;
            }

            lock (StreamVideoBuffer.Instance)
            {
                while (StreamVideoBuffer.Instance.GetCount() >= _maxFrames)
                {
                    StreamVideoBuffer.Instance.GetFrame();
                }
                StreamVideoBuffer.Instance.PutFrame(fInfo);
            }
        }

        /// <summary>
        /// Waits for the next MJPEG frame and decodes it; null once the source is closed.
        /// </summary>
        public VNPMediaVideoFrameInfo GetNextVideoFrame()
        {
            int skip = (_lastFrame == null) ? 0 : _lastFrame.ShortFramesCount;
            FrameInfo fInfo;
            do
            {
                fInfo = NextFrame();
                if (fInfo == null)
                    return null;
            }
            while (skip-- > 0);

            try
            {
                ImageResult image = ImageResult.FromMemory(fInfo.Frame, ColorComponents.RedGreenBlueAlpha);
                int[] pixels = new int[image.Width * image.Height];
                for (int i = 0; i < pixels.Length; i++)
                {
                    byte[] d = image.Data;
                    pixels[i] = (d[i * 4 + 3] << 24) | (d[i * 4] << 16) | (d[i * 4 + 1] << 8) | d[i * 4 + 2];
                }
                _lastFrame = new VNPMediaVideoFrameInfo(image.Width, image.Height, pixels);
                return _lastFrame;
            }
            catch (Exception ex)
            {
                Debug.WriteLine("JPEG decode error : " + ex.Message);
                if (OnError != null)
                    OnError();
                return null;
            }
        }

        FrameInfo NextFrame()
        {
            while (!_isClosed)
            {
                try
                {
                    lock (StreamVideoBuffer.Instance)
                    {
                        if (StreamVideoBuffer.Instance.GetCount() > 0)
                            return StreamVideoBuffer.Instance.GetFrame();
                    }
                }
                catch (InvalidOperationException)
                {
                    // VNPClient cleared the buffer in between
                }
                Thread.Sleep(10);
            }
            return null;
        }

        public void Close()
        {
            _isClosed = true;
        }

        protected override void OpenMediaAsync()
        {
            Dictionary<MediaStreamAttributeKeys, string> streamAttributes = new Dictionary<MediaStreamAttributeKeys, string>();
            streamAttributes[MediaStreamAttributeKeys.VideoFourCC] = "H264";
            streamAttributes[MediaStreamAttributeKeys.Width] = _width.ToString();
            streamAttributes[MediaStreamAttributeKeys.Height] = _height.ToString();
            _streamDescription = new MediaStreamDescription(MediaStreamType.Video, streamAttributes);

            Dictionary<MediaSourceAttributesKeys, string> sourceAttributes = new Dictionary<MediaSourceAttributesKeys, string>();
            sourceAttributes[MediaSourceAttributesKeys.CanSeek] = "False";
            sourceAttributes[MediaSourceAttributesKeys.Duration] = "0";
            // MJPEG is not played by the MediaElement: the viewer draws it from GetNextVideoFrame.
            List<MediaStreamDescription> streams = new List<MediaStreamDescription>();
            if (_codecType == CodecType.CODEC_QUAVILOR_H264)
                streams.Add(_streamDescription);
            ReportOpenMediaCompleted(sourceAttributes, streams);
        }

        protected override void SeekAsync(long seekToTime)
        {
            ReportSeekCompleted(seekToTime);
        }

        /// <summary>
        /// Waits for the next H.264 frame; a sample with no stream ends the media once the source is closed.
        /// </summary>
        protected override void GetSampleAsync(MediaStreamType mediaStreamType)
        {
            FrameInfo fInfo = NextFrame();
            if (fInfo == null)
            {
                ReportGetSampleCompleted(new MediaStreamSample(_streamDescription, null, 0, 0, 0, new Dictionary<MediaSampleAttributeKeys, string>()));
                return;
            }
            _arrivals.Enqueue(fInfo.FrameTime);
            while (_arrivals.Count > _prevCount + 1)
                _arrivals.Dequeue();
            _timestamp += (fInfo.FrameTime - _arrivals.Peek()) / Math.Max(_arrivals.Count - 1, 1);
            ReportGetSampleCompleted(new MediaStreamSample(_streamDescription, new MemoryStream(fInfo.Frame), 0, fInfo.Frame.Length,
                _timestamp, new Dictionary<MediaSampleAttributeKeys, string>()));
        }

        protected override void CloseMedia()
        {
            Close();
        }
    }
}
