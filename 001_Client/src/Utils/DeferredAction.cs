using System;
using System.Threading;
using CyviNor.Client.Resources;

namespace CyviNor.Client.Utils
{
    /// <summary>
    /// Runs an action on the UI thread once no further <see cref="Defer"/> call came within the delay.
    /// </summary>
    public class DeferredAction : IDisposable
    {
        private readonly Timer _timer;

        private DeferredAction(Action action)
        {
            // No due time is given, so the timer stays idle until Defer is called. The action is
            // posted from the timer thread to the UI thread.
            _timer = new Timer(_ => Execute.PostToUIThread(action));
        }

        public static DeferredAction Create(Action action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action), Strings.EXCEPTION_DEFER_ARG_NULL);

            return new DeferredAction(action);
        }

        public void Defer(TimeSpan delay)
        {
            // Each call restarts the one-shot timer, so only the last delay counts.
            _timer.Change(delay, Timeout.InfiniteTimeSpan);
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
