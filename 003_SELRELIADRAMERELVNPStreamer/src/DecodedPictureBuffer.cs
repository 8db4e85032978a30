using System.Collections.Generic;

namespace SELRELIA.DRAMEREL.VNPStreamer
{
    // Singleton
    public sealed class DecodedPictureBuffer
    {
        /// <summary>
        /// Holds decoded pictures between decoding and playback; access to the queue is not locked.
        /// </summary>
        private Queue<FrameInfo> _frameQueue = new Queue<FrameInfo>();

        private static DecodedPictureBuffer instance = null;
        private static readonly object padlock = new object();

        private DecodedPictureBuffer()
        {
        }

        /// <summary>
        /// Creation is locked so that concurrent first callers all receive the same instance.
        /// </summary>
        public static DecodedPictureBuffer Instance
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new DecodedPictureBuffer();
                    }
                    return instance;
                }
            }
        }

        ~DecodedPictureBuffer()
        {
            _frameQueue.Clear();
        }

        public int GetCount()
        {
            return _frameQueue.Count;
        }

        public void Clear()
        {
            _frameQueue.Clear();
        }

        /// <summary>
        /// Never returns while the queue stays empty, sleeping 10 ms per check.
        /// </summary>
        public FrameInfo PeekFrame()
        {
            while (_frameQueue.Count == 0)
            {
                System.Threading.Thread.Sleep(10);
            }

            return _frameQueue.Peek();
        }

        public void PutFrame(FrameInfo frame)
        {
            _frameQueue.Enqueue(frame);
        }

        /// <summary>
        /// Throws InvalidOperationException if called while the queue is empty.
        /// </summary>
        public FrameInfo GetFrame()
        {
            return _frameQueue.Dequeue();
        }
    }
}
