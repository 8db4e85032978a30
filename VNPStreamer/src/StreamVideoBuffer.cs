using System.Collections.Generic;

namespace SELRELIA.DRAMEREL.VNPStreamer
{
    // Singleton
    public sealed class StreamVideoBuffer
    {
        /// <summary>
        /// Every queue operation locks the buffer, as a caller does to count and take together.
        /// </summary>
        private Queue<FrameInfo> _frameQueue = new Queue<FrameInfo>();

        private static StreamVideoBuffer instance = null;
        private static readonly object padlock = new object();

        private StreamVideoBuffer()
        {
        }

        public static StreamVideoBuffer Instance
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new StreamVideoBuffer();
                    }
                    return instance;
                }
            }
        }

        ~StreamVideoBuffer()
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
            // Also called from the media session's receive error path to drop every pending video
            // frame.
            lock (this)
            {
                _frameQueue.Clear();
            }
        }

        /// <summary>
        /// Waits in 10 ms steps, the lock let go, until the queue is non-empty, then returns the
        /// head without removing it.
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
        /// Dequeue throws InvalidOperationException on an empty queue.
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
