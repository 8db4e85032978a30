using System.Collections.Generic;

namespace SELRELIA.DRAMEREL.VNPStreamer
{
    // Singleton
    public sealed class StreamAudioBuffer
    {
        /// <summary>
        /// Receive-thread puts and playback-thread takes share it, so every queue operation locks
        /// the buffer, as a caller does to count and take together.
        /// </summary>
        private Queue<FrameInfo> _frameQueue = new Queue<FrameInfo>();

        private static StreamAudioBuffer instance = null;
        private static readonly object padlock = new object();

        private StreamAudioBuffer()
        {
        }

        public static StreamAudioBuffer Instance
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new StreamAudioBuffer();
                    }
                    return instance;
                }
            }
        }

        ~StreamAudioBuffer()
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
        /// Blocks the calling thread, polling every 10 ms with the lock let go, until a frame is
        /// queued; it never returns on an empty queue.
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
        /// Throws InvalidOperationException when the queue is empty, so callers should check
        /// GetCount or PeekFrame first.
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
