/*
 * Plain holder for one queued media unit (media type, header bytes, frame bytes and a time
 * defaulting to 0) that the buffer singletons pass between putting and taking threads.
 */
namespace SELRELIA.DRAMEREL.VNPStreamer
{
    public class FrameInfo
    {
        MediaType _mediaType;
        byte[] _abytAVHeader;
        byte[] _abytFrame;
        long _frameTime = 0;

        public long FrameTime
        {
            get { return _frameTime; }
            set { _frameTime = value; }
        }

        public MediaType AVMediaType
        {
            set { _mediaType = value; }
            get { return _mediaType; }
        }

        public byte[] AVHeader
        {
            set { _abytAVHeader = value; }
            get { return _abytAVHeader; }
        }

        /// <summary>
        /// The getter returns the stored array itself, so edits through it show in every queued
        /// reference to this frame.
        /// </summary>
        public byte[] Frame
        {
            set { _abytFrame = value; }
            get { return _abytFrame; }
        }
    }
}
