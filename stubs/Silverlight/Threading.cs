// Stand-in for the Silverlight runtime: the one UI thread and its dispatcher.
using System.Collections.Concurrent;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        readonly Thread _thread;

        internal Dispatcher(Action<Exception> onException)
        {
            _thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
                foreach (Action action in _queue.GetConsumingEnumerable())
                {
                    try { action(); }
                    catch (Exception ex) { onException(ex); }
                }
            });
            _thread.IsBackground = true;
            _thread.Name = "UI";
            _thread.Start();
        }

        public bool CheckAccess() { return Thread.CurrentThread == _thread; }

        public void BeginInvoke(Action a)
        {
            // After Shutdown an action is dropped without error, and nothing is returned, while
            // Silverlight's BeginInvoke returns a DispatcherOperation.
            if (!_queue.IsAddingCompleted) _queue.Add(a);
        }

        internal void Shutdown()
        {
            _queue.CompleteAdding();
            if (!CheckAccess()) _thread.Join();
        }
    }

    /// <summary>Posts continuations (BackgroundWorker completion and the like) to the UI thread.</summary>
    class DispatcherSynchronizationContext : SynchronizationContext
    {
        readonly Dispatcher _dispatcher;
        public DispatcherSynchronizationContext(Dispatcher dispatcher) { _dispatcher = dispatcher; }
        public override void Post(SendOrPostCallback d, object state) { _dispatcher.BeginInvoke(() => d(state)); }
        public override SynchronizationContext CreateCopy() { return this; }
    }
}
