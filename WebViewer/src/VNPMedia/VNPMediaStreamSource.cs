using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Media;
using SELRELIA.DRAMEREL.VNPStreamer;

namespace SELRELIA.DRAMEREL.VNPMedia
{
    /// <summary>
    /// What the video and audio sources share: one stream, frames queued in one of VNPClient's stream
    /// buffers, at most maxFrames of them, and the end of the media once the source is closed.
    /// </summary>
    public abstract class VNPMediaStreamSource : MediaStreamSource
    {
        protected volatile bool _isClosed = false;
        int _maxFrames;
        Func<int> _getCount;
        Func<FrameInfo> _getFrame;
        Action<FrameInfo> _putFrame;
        MediaStreamDescription _streamDescription;

        protected VNPMediaStreamSource(int maxFrames, Func<int> getCount, Func<FrameInfo> getFrame, Action<FrameInfo> putFrame)
        {
            _maxFrames = maxFrames;
            _getCount = getCount;
            _getFrame = getFrame;
            _putFrame = putFrame;
        }

        public void Close()
        {
            _isClosed = true;
        }

        /// <summary>
        /// Queues a frame, dropping the oldest beyond maxFrames.
        /// </summary>
        protected void PutFrame(MediaType mediaType, byte[] abytAVHeader, byte[] abytFrame)
        {
            FrameInfo fInfo = new FrameInfo();
            fInfo.AVMediaType = mediaType;
            fInfo.AVHeader = abytAVHeader;
            fInfo.Frame = abytFrame;
            fInfo.FrameTime = DateTime.Now.Ticks;
            lock (_getCount.Target)
            {
                while (_getCount() >= _maxFrames)
                {
                    _getFrame();
                }
                _putFrame(fInfo);
            }
        }

        /// <summary>
        /// Waits for the next frame; null once the source is closed.
        /// </summary>
        protected FrameInfo NextFrame()
        {
            while (!_isClosed)
            {
                try
                {
                    lock (_getCount.Target)
                    {
                        if (_getCount() > 0)
                            return _getFrame();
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

        /// <summary>
        /// Describes the stream to the MediaElement; a source it cannot play reports no stream.
        /// </summary>
        protected void ReportOpened(MediaStreamType type, Dictionary<MediaStreamAttributeKeys, string> streamAttributes, bool isPlayable)
        {
            _streamDescription = new MediaStreamDescription(type, streamAttributes);
            Dictionary<MediaSourceAttributesKeys, string> sourceAttributes = new Dictionary<MediaSourceAttributesKeys, string>();
            sourceAttributes[MediaSourceAttributesKeys.CanSeek] = "False";
            sourceAttributes[MediaSourceAttributesKeys.Duration] = "0";
            List<MediaStreamDescription> streams = new List<MediaStreamDescription>();
            if (isPlayable)
                streams.Add(_streamDescription);
            ReportOpenMediaCompleted(sourceAttributes, streams);
        }

        /// <summary>
        /// Hands a sample to the MediaElement; no data ends the media.
        /// </summary>
        protected void ReportSample(byte[] data, long timestamp)
        {
            ReportGetSampleCompleted(new MediaStreamSample(_streamDescription, data == null ? null : new MemoryStream(data), 0,
                data == null ? 0 : data.Length, timestamp, new Dictionary<MediaSampleAttributeKeys, string>()));
        }

        protected override void SeekAsync(long seekToTime)
        {
            ReportSeekCompleted(seekToTime);
        }

        protected override void CloseMedia()
        {
            Close();
        }
    }
}
