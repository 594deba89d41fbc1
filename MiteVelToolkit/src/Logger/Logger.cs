using System;
using System.ComponentModel.Composition;
using System.IO;
using MiteVelToolkit.Logger.Constants;

namespace MiteVelToolkit.Logger
{
    /// <summary>
    /// The process's log: each entry is one line, with its time, category and priority, appended
    /// to the process's log file. A failure to write never reaches the caller.
    /// </summary>
    [Export(typeof(ILogger))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class Logger : ILogger
    {
        private readonly object _lock = new object();
        private string _logName = LogFile.DefaultName;

        private string LogPath
        {
            get { return Path.Combine(LogFile.Folder, _logName); }
        }

        public void SetLogName(string logName)
        {
            if (!string.IsNullOrEmpty(logName))
            {
                _logName = logName;
            }
        }

        public void Log(string message, Category category, Priority priority)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] [{2}] {3}", DateTime.Now, category, priority, message);
            lock (_lock)
            {
                try
                {
                    Directory.CreateDirectory(LogFile.Folder);
                    File.AppendAllText(LogPath, line + Environment.NewLine);
                }
                catch (Exception)
                {
                    // Logging must not break the caller: a log that can't be written is skipped.
                }
            }
        }
    }
}
