using System.Collections.Generic;

namespace SELRELIA.DRAMEREL.VNPStreamer
{
    // Singleton
    public sealed class DecodedPictureBuffer
    {
        /// <summary>
        /// Holds decoded pictures between decoding and playback; every queue operation locks the
        /// buffer, as a caller does to count and take together.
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
            lock (this)
            {
                return _frameQueue.Count;
            }
        }

        public void Clear()
        {
            lock (this)
            {
                _frameQueue.Clear();
            }
        }

        /// <summary>
        /// Never returns while the queue stays empty, waiting 10 ms per check with the lock let go.
        /// </summary>
        public FrameInfo PeekFrame()
        {
            lock (this)
            {
                while (_frameQueue.Count == 0)
                {
                    System.Threading.Monitor.Wait(this, 10);
                }

                return _frameQueue.Peek();
            }
        }

        public void PutFrame(FrameInfo frame)
        {
            lock (this)
            {
                _frameQueue.Enqueue(frame);
            }
        }

        /// <summary>
        /// Throws InvalidOperationException if called while the queue is empty.
        /// </summary>
        public FrameInfo GetFrame()
        {
            lock (this)
            {
                return _frameQueue.Dequeue();
            }
        }
    }
}
