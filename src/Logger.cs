using System;
using System.IO;

namespace FensaTro
{
    /// <summary>
    /// The one logger of the program: appends timestamped lines to FensaTro.log beside the
    /// program. The transfers log from their own thread, so writes are serialized.
    /// </summary>
    class Logger
    {
        private static readonly Logger theLogger = new Logger();

        private readonly string logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FensaTro.log");
        private readonly object writeLock = new object();

        public static Logger instance()
        {
            return theLogger;
        }

        public void LogMessageToFile(string msg)
        {
            lock (writeLock)
            {
                File.AppendAllText(logPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + msg + Environment.NewLine);
            }
        }

        public void LogError(string msg, Exception e)
        {
            LogMessageToFile("ERROR " + msg + ": " + e);
        }
    }
}
