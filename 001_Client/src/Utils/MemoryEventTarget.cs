using System;
using System.Collections.Generic;
using NLog;
using NLog.Targets;

namespace CyviNor.Client.Utils
{
    /// <summary>
    /// Keeps log events in memory for the Logs view: events are handed to the <see cref="EventReceived"/> listeners, and
    /// kept in <see cref="UnhandledLogs"/> while nobody listens.
    /// </summary>
    [Target("Memory")]
    public class MemoryEventTarget : Target
    {
        public static List<LogEventInfo> UnhandledLogs { get; } = new List<LogEventInfo>();

        public event Action<LogEventInfo> EventReceived;

        protected override void Write(LogEventInfo logEvent)
        {
            // Read once, so a listener removed between the check and the call cannot lead to a
            // call on null.
            var received = EventReceived;
            if (received != null)
            {
                received(logEvent);
                return;
            }

            // The list is static and shared, so adds happen under its lock. Events handed to a
            // listener are not stored.
            lock (UnhandledLogs)
            {
                UnhandledLogs.Add(logEvent);
            }
        }
    }
}
