using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Media;
using SELRELIA.DRAMEREL.VNPStreamer;

namespace SELRELIA.DRAMEREL.VNPMedia
{
    /// <summary>
    /// Audio source fed by VNPClient.OnAudioFrameCompleted through StreamAudioBuffer. G.726 frames are
    /// decoded to 16-bit PCM at 8 kHz, mono, and handed to the MediaElement as samples.
    /// </summary>
    public class VNPMediaAudioStreamSource : MediaStreamSource
    {
        // WAVEFORMATEX of the PCM samples: PCM, 1 channel, 8000 Hz, 16000 bytes/s, block 2, 16 bits
        const string PCM_FORMAT = "01000100401F0000803E000002001000";

        CodecType _codecType;
        int _maxFrames;
        volatile bool _isClosed = false;
        G726Decoder _decoder = new G726Decoder();
        long _timestamp;
        MediaStreamDescription _streamDescription;

        public VNPMediaAudioStreamSource(CodecType codecType, int maxFrames)
        {
            _codecType = codecType;
            _maxFrames = maxFrames;
        }

        public void OnAudio(byte[] abytAVHeader, byte[] abytFrame)
        {
            if (_isClosed)
                return;

            FrameInfo fInfo = new FrameInfo();
            fInfo.AVMediaType = MediaType.MEDIA_AUDIO;
            fInfo.AVHeader = abytAVHeader;
            fInfo.Frame = abytFrame;
            lock (StreamAudioBuffer.Instance)
            {
                while (StreamAudioBuffer.Instance.GetCount() >= _maxFrames)
                {
                    StreamAudioBuffer.Instance.GetFrame();
                }
                StreamAudioBuffer.Instance.PutFrame(fInfo);
            }
        }

        public void Close()
        {
            _isClosed = true;
        }

        protected override void OpenMediaAsync()
        {
            Dictionary<MediaStreamAttributeKeys, string> streamAttributes = new Dictionary<MediaStreamAttributeKeys, string>();
            streamAttributes[MediaStreamAttributeKeys.CodecPrivateData] = PCM_FORMAT;
            _streamDescription = new MediaStreamDescription(MediaStreamType.Audio, streamAttributes);

            Dictionary<MediaSourceAttributesKeys, string> sourceAttributes = new Dictionary<MediaSourceAttributesKeys, string>();
            sourceAttributes[MediaSourceAttributesKeys.CanSeek] = "False";
            sourceAttributes[MediaSourceAttributesKeys.Duration] = "0";
            List<MediaStreamDescription> streams = new List<MediaStreamDescription>();
            if (_codecType == CodecType.CODEC_G726)
                streams.Add(_streamDescription);
            ReportOpenMediaCompleted(sourceAttributes, streams);
        }

        protected override void SeekAsync(long seekToTime)
        {
            ReportSeekCompleted(seekToTime);
        }

        /// <summary>
        /// Waits for the next audio frame and decodes it; a sample with no stream ends the media once closed.
        /// </summary>
        protected override void GetSampleAsync(MediaStreamType mediaStreamType)
        {
            FrameInfo fInfo = null;
            while (!_isClosed && fInfo == null)
            {
                try
                {
                    lock (StreamAudioBuffer.Instance)
                    {
                        if (StreamAudioBuffer.Instance.GetCount() > 0)
                            fInfo = StreamAudioBuffer.Instance.GetFrame();
                    }
                }
                catch (System.InvalidOperationException)
                {
                    // VNPClient cleared the buffer in between
                }
                if (fInfo == null)
                    Thread.Sleep(10);
            }
            if (fInfo == null)
            {
                ReportGetSampleCompleted(new MediaStreamSample(_streamDescription, null, 0, 0, 0, new Dictionary<MediaSampleAttributeKeys, string>()));
                return;
            }

            byte[] pcm = _decoder.Decode(fInfo.Frame, 0, fInfo.Frame.Length);
            ReportGetSampleCompleted(new MediaStreamSample(_streamDescription, new MemoryStream(pcm), 0, pcm.Length, _timestamp,
                new Dictionary<MediaSampleAttributeKeys, string>()));
            // 16000 bytes of PCM per second, in 100 ns units
            _timestamp += pcm.Length * 10000000L / 16000;
        }

        protected override void CloseMedia()
        {
            Close();
        }
    }
}
