using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Threading;

namespace Zalvavia.Data.Logging
{
    /// <summary>
    /// Writes log lines to a file as they are added in a background thread.
    /// </summary>
    internal class LogWriter
    {
        private readonly BlockingCollection<string> _buffer;
        private readonly string _logPath;
        private readonly Thread _writerThread;

        private const int MaxBufferSize = 1000;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="config">Determines file name and buffer size.</param>
        public LogWriter(LogConfiguration config)
        {
            // The directory must exist before the background thread starts appending.
            _logPath = config.LogPath;
            _buffer = new BlockingCollection<string>();

            try
            {
                string dir = Path.GetDirectoryName(_logPath);
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
            }
            catch
            {
                // probably dont have permission to create a directory.
                return;
            }

            // A background thread lets process exit proceed without waiting, so queued lines can
            // be lost.
            _writerThread = new Thread(Write) { IsBackground = true };
            _writerThread.Start();
        }

        public void Append(string text)
        {
            // When debugger is attached write immediately so that all lines are not lost when an exception is thrown.
            if (Debugger.IsAttached)
            {
                try 
                { 
                    // Write errors are ignored so logging never breaks the caller.
                    File.AppendAllText(_logPath, text); 
                }
                catch 
                { 
                }
            }
            else
            {
                // Lines are dropped when the buffer holds 1000 entries or the writer thread has
                // stopped.
                if (_writerThread != null && _writerThread.IsAlive && _buffer.Count < MaxBufferSize)
                    _buffer.Add(text);
            }
        }
        
        private void Write()
        {
            // Blocks until lines arrive, and the thread ends once a line cannot be written after
            // retries.
            foreach (string contents in _buffer.GetConsumingEnumerable())
            {
                if (!Write(contents))
                    break;
            }
        }
        
        private bool Write(string contents)
        {
            // Up to three attempts 100 ms apart cover the file being briefly locked.
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    File.AppendAllText(_logPath, contents);
                    return true;
                }
                catch
                {
                    Thread.Sleep(100);
                }
            }

            return false;
        }
    }
}
