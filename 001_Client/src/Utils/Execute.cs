using System;
using System.Threading;
using System.Threading.Tasks;

namespace CyviNor.Client.Utils
{
    /// <summary>
    /// Runs work on the UI thread. The UI thread is the one that called <see cref="InitializeWithCurrentContext"/>
    /// (App.OnStartup); until then every thread counts as the UI thread. Work is posted to its context, as
    /// <see cref="SynchronizationContext.Post"/> does, also from the UI thread; it runs at once only before then.
    /// </summary>
    public static class Execute
    {
        private static SynchronizationContext _context;
        private static int _uiThreadId;

        public static void InitializeWithCurrentContext()
        {
            // A thread without a context gets a plain SynchronizationContext, whose Post queues
            // work on the thread pool rather than on this thread.
            _context = SynchronizationContext.Current ?? new SynchronizationContext();
            _uiThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        public static bool IsOnUiThread => _context == null || Thread.CurrentThread.ManagedThreadId == _uiThreadId;

        public static void PostToUIThread(Action action)
        {
            if (_context == null)
                action();
            else
                _context.Post(_ => action(), null);
        }

        public static Task PostToUIThreadAsync(Action action)
        {
            var completion = new TaskCompletionSource<object>();
            // The task completes only after the action has run on the UI thread, and an exception
            // from the action faults the task instead of escaping on that thread.
            PostToUIThread(() =>
            {
                try
                {
                    action();
                    completion.SetResult(null);
                }
                catch (Exception e)
                {
                    completion.SetException(e);
                }
            });
            return completion.Task;
        }
    }
}
