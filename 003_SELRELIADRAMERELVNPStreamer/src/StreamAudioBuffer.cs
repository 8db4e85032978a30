using System.Collections.Generic;

namespace SELRELIA.DRAMEREL.VNPStreamer
{
    // Singleton
    public sealed class StreamAudioBuffer
    {
        /// <summary>
        /// A plain Queue with no lock, so receive-thread puts and playback-thread takes share it
        /// unsynchronised.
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
            return _frameQueue.Count;
        }

        public void Clear()
        {
            _frameQueue.Clear();
        }

        /// <summary>
        /// Blocks the calling thread, polling every 10 ms, until a frame is queued; it never
        /// returns on an empty queue.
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
        /// Throws InvalidOperationException when the queue is empty, so callers should check
        /// GetCount or PeekFrame first.
        /// </summary>
        public FrameInfo GetFrame()
        {
            return _frameQueue.Dequeue();
        }
    }
}
