using System;
using System.Windows.Media;
using SELRELIA.DRAMEREL.VNPStreamer;

namespace WebViewer
{
    /// <summary>
    /// Takes the microphone's 16-bit PCM, encodes it with G.711 A-law and sends it on the talk session.
    /// </summary>
    public class TalkAudioSink : AudioSink
    {
        VNPClient _client;

        public TalkAudioSink(VNPClient client)
        {
            _client = client;
        }

        protected override void OnCaptureStarted()
        {
        }

        protected override void OnCaptureStopped()
        {
        }

        protected override void OnFormatChange(AudioFormat audioFormat)
        {
        }

        protected override void OnSamples(long sampleTimeInHundredNanoseconds, long sampleDurationInHundredNanoseconds, byte[] sampleData)
        {
            _client.SendTalkPacket(G711aEncoder.ALawEncode(sampleData));
        }
    }
}
