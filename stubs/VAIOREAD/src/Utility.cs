// Stand-in for the recovery engine's log switch (VAIOREAD.Utility): the engine writes its log to
// VAIOREAD.log in the temporary folder, from the level given on.
using System;
using System.IO;

namespace VAIOREAD
{
    /// <summary>Off writes nothing; LogAll writes every line, Error only errors.</summary>
    public enum LoggingLevel
    {
        Off,
        LogAll,
        Info,
        Warning,
        Error
    }

    public static class Utility
    {
        private static LoggingLevel _level = LoggingLevel.Off;
        private static readonly object _sync = new object();

        public static void EnableLog(LoggingLevel level)
        {
            _level = level;
        }

        internal static void Log(LoggingLevel level, string format, params object[] args)
        {
            if (_level == LoggingLevel.Off || level < _level)
                return;
            lock (_sync)
            {
                File.AppendAllText(Path.Combine(Path.GetTempPath(), "VAIOREAD.log"),
                    string.Format("{0:s} {1} {2}{3}", DateTime.Now, level, string.Format(format, args), Environment.NewLine));
            }
        }
    }
}
