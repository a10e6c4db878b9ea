using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace Microsoft.Shell
{
    /// <summary>
    /// Keeps one instance of the application per user: the first instance owns a named mutex and listens on a named pipe;
    /// a later instance sends its command line through the pipe to the first one, which hands it to
    /// <see cref="ISingleInstanceApp.SignalExternalCommandLineArgs"/> on its UI thread.
    /// </summary>
    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex _singleInstanceMutex;
        private static string _pipeName;
        private static volatile bool _listening;

        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            // The user name is part of the identifier, so each user gets one instance. Backslashes
            // are replaced because a mutex name reads a backslash as a namespace prefix separator.
            var applicationIdentifier = (uniqueName + Environment.UserName).Replace('\\', '_');
            _pipeName = applicationIdentifier + "-SingleInstanceIPCChannel";

            // The static field keeps the mutex alive for the process lifetime. If it were
            // collected, its handle would be released and a second instance could start.
            _singleInstanceMutex = new Mutex(true, applicationIdentifier, out var firstInstance);
            if (firstInstance)
            {
                _listening = true;
                // This is a background thread so that it never keeps the process alive after the
                // application exits.
                new Thread(ListenForOtherInstances) { IsBackground = true, Name = "SingleInstance" }.Start();
            }
            else
            {
                // A later instance only forwards its arguments and then reports false.
                SignalFirstInstance(Environment.GetCommandLineArgs());
            }

            return firstInstance;
        }

        public static void Cleanup()
        {
            // The listener checks this flag only between connections. It stays blocked in
            // WaitForConnection until another client connects or the process ends.
            _listening = false;
            if (_singleInstanceMutex == null)
                return;

            _singleInstanceMutex.Close();
            _singleInstanceMutex = null;
        }

        private static void SignalFirstInstance(IList<string> args)
        {
            try
            {
                using (var pipe = new NamedPipeClientStream(".", _pipeName, PipeDirection.Out))
                {
                    // This waits at most 5 seconds for the first instance's pipe.
                    pipe.Connect(5000);
                    using (var writer = new StreamWriter(pipe))
                    {
                        // Arguments go one per line, so an argument containing a line break
                        // arrives as two arguments. The first is the executable path, as
                        // GetCommandLineArgs returns it.
                        foreach (var arg in args)
                            writer.WriteLine(arg);
                    }
                }
            }
            catch (Exception e) when (e is TimeoutException || e is IOException)
            {
                // The first instance is not listening (it is starting or closing): nothing to hand over.
            }
        }

        private static void ListenForOtherInstances()
        {
            while (_listening)
            {
                var args = new List<string>();
                // Each loop creates a new server stream because each one takes a single client.
                using (var pipe = new NamedPipeServerStream(_pipeName, PipeDirection.In))
                {
                    pipe.WaitForConnection();
                    using (var reader = new StreamReader(pipe))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                            args.Add(line);
                    }
                }

                // Application.Current can be null during shutdown. The received arguments are then
                // dropped.
                var application = Application.Current;
                application?.Dispatcher.BeginInvoke(new Action(() =>
                    ((TApplication)application).SignalExternalCommandLineArgs(args)));
            }
        }
    }
}
