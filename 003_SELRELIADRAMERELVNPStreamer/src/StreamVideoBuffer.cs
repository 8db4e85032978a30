using System.Collections.Generic;

namespace SELRELIA.DRAMEREL.VNPStreamer
{
    // Singleton
    public sealed class StreamVideoBuffer
    {
        /// <summary>
        /// Only Instance is locked; the queue operations themselves take no lock.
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
            return _frameQueue.Count;
        }

        public void Clear()
        {
            // Also called from the media session's receive error path to drop every pending video
            // frame.
            _frameQueue.Clear();
        }

        /// <summary>
        /// Waits in 10 ms sleeps until the queue is non-empty, then returns the head without
        /// removing it.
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
        /// Dequeue throws InvalidOperationException on an empty queue.
        /// </summary>
        public FrameInfo GetFrame()
        {
            return _frameQueue.Dequeue();
        }
    }
}
