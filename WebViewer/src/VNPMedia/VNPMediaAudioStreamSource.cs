using System.Collections.Generic;
using System.Windows.Media;
using SELRELIA.DRAMEREL.VNPStreamer;

namespace SELRELIA.DRAMEREL.VNPMedia
{
    /// <summary>
    /// Audio source fed by VNPClient.OnAudioFrameCompleted through StreamAudioBuffer. G.726 frames are
    /// decoded to 16-bit PCM at 8 kHz, mono, and handed to the MediaElement as samples.
    /// </summary>
    public class VNPMediaAudioStreamSource : VNPMediaStreamSource
    {
        // WAVEFORMATEX of the PCM samples: PCM, 1 channel, 8000 Hz, 16000 bytes/s, block 2, 16 bits
        const string PCM_FORMAT = "01000100401F0000803E000002001000";

        CodecType _codecType;
        G726Decoder _decoder = new G726Decoder();
        long _timestamp;

        public VNPMediaAudioStreamSource(CodecType codecType, int maxFrames)
            : base(maxFrames, StreamAudioBuffer.Instance.GetCount, StreamAudioBuffer.Instance.GetFrame, StreamAudioBuffer.Instance.PutFrame)
        {
            _codecType = codecType;
        }

        public void OnAudio(byte[] abytAVHeader, byte[] abytFrame)
        {
            if (!_isClosed)
                PutFrame(MediaType.MEDIA_AUDIO, abytAVHeader, abytFrame);
        }

        protected override void OpenMediaAsync()
        {
            Dictionary<MediaStreamAttributeKeys, string> streamAttributes = new Dictionary<MediaStreamAttributeKeys, string>();
            streamAttributes[MediaStreamAttributeKeys.CodecPrivateData] = PCM_FORMAT;
            ReportOpened(MediaStreamType.Audio, streamAttributes, _codecType == CodecType.CODEC_G726);
        }

        /// <summary>
        /// Waits for the next audio frame and decodes it.
        /// </summary>
        protected override void GetSampleAsync(MediaStreamType mediaStreamType)
        {
            FrameInfo fInfo = NextFrame();
            if (fInfo == null)
            {
                ReportSample(null, 0);
                return;
            }
            byte[] pcm = _decoder.Decode(fInfo.Frame, 0, fInfo.Frame.Length);
            ReportSample(pcm, _timestamp);
            // 16000 bytes of PCM per second, in 100 ns units
            _timestamp += pcm.Length * 10000000L / 16000;
        }
    }
}
