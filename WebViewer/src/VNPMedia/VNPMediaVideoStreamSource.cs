using System;
using System.Collections.Generic;
using System.Diagnostics;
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
    public class VNPMediaVideoStreamSource : VNPMediaStreamSource
    {
        public delegate void OnErrorEventHandler();
        public event OnErrorEventHandler OnError;

        public delegate void OnFrameTimeDisplayedEventHandler(FrameInfo fInfo);
        public event OnFrameTimeDisplayedEventHandler OnFrameTimeDisplayed;

        int _width;
        int _height;
        CodecType _codecType;
        int _prevCount = 1;
        Queue<long> _arrivals = new Queue<long>();
        long _timestamp;
        VNPMediaVideoFrameInfo _lastFrame;

        public VNPMediaVideoStreamSource(int width, int height, CodecType codecType, int maxFrames)
            : this(width, height, codecType, maxFrames, 0, false)
        {
        }

        public VNPMediaVideoStreamSource(int width, int height, CodecType codecType, int maxFrames, int bitrate)
            : this(width, height, codecType, maxFrames, bitrate, false)
        {
        }

        public VNPMediaVideoStreamSource(int width, int height, CodecType codecType, int maxFrames, int bitrate, bool isLowBitrate)
            : base(maxFrames, StreamVideoBuffer.Instance.GetCount, StreamVideoBuffer.Instance.GetFrame, StreamVideoBuffer.Instance.PutFrame)
        {
            _width = width;
            _height = height;
            _codecType = codecType;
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

            OnFrameTimeDisplayedEventHandler handler = OnFrameTimeDisplayed;
            if (_codecType == CodecType.CODEC_QUAVILOR_MJPEG && handler != null)
            {
                FrameInfo fInfo = new FrameInfo();
                fInfo.AVMediaType = MediaType.MEDIA_VIDEO;
                fInfo.AVHeader = abytAVHeader;
                fInfo.Frame = abytFrame;
                handler(fInfo);
                return;
            }
            PutFrame(MediaType.MEDIA_VIDEO, abytAVHeader, abytFrame);
        }

        /// <summary>
        /// Waits for the next MJPEG frame and decodes it; null once the source is closed.
        /// </summary>
        public VNPMediaVideoFrameInfo GetNextVideoFrame()
        {
            FrameInfo fInfo = NextFrame();
            // The viewer sets the skip count on the last frame once it has shown it, so it is read
            // after the next frame has arrived.
            int skip = (_lastFrame == null) ? 0 : _lastFrame.ShortFramesCount;
            while (fInfo != null && skip-- > 0)
                fInfo = NextFrame();
            if (fInfo == null)
                return null;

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

        protected override void OpenMediaAsync()
        {
            Dictionary<MediaStreamAttributeKeys, string> streamAttributes = new Dictionary<MediaStreamAttributeKeys, string>();
            streamAttributes[MediaStreamAttributeKeys.VideoFourCC] = "H264";
            streamAttributes[MediaStreamAttributeKeys.Width] = _width.ToString();
            streamAttributes[MediaStreamAttributeKeys.Height] = _height.ToString();
            // MJPEG is not played by the MediaElement: the viewer draws it from GetNextVideoFrame.
            ReportOpened(MediaStreamType.Video, streamAttributes, _codecType == CodecType.CODEC_QUAVILOR_H264);
        }

        /// <summary>
        /// Waits for the next H.264 frame.
        /// </summary>
        protected override void GetSampleAsync(MediaStreamType mediaStreamType)
        {
            FrameInfo fInfo = NextFrame();
            if (fInfo == null)
            {
                ReportSample(null, 0);
                return;
            }
            _arrivals.Enqueue(fInfo.FrameTime);
            while (_arrivals.Count > _prevCount + 1)
                _arrivals.Dequeue();
            _timestamp += (fInfo.FrameTime - _arrivals.Peek()) / Math.Max(_arrivals.Count - 1, 1);
            ReportSample(fInfo.Frame, _timestamp);
        }
    }
}
