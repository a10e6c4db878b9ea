using System;

namespace CyviNor.Client
{
    /// <summary>
    /// Carries the reachability result. It is fixed at construction, and the same holds for
    /// ExceptionEventArgs.Error.
    /// </summary>
    public class ConnectivityEventArgs : EventArgs
    {
        public bool Connected { get; }

        public ConnectivityEventArgs(bool connected)
        {
            Connected = connected;
        }
    }

    public class ExceptionEventArgs : EventArgs
    {
        public Exception Error { get; }

        public ExceptionEventArgs(Exception error)
        {
            Error = error;
        }
    }
}
