/*
 * Wraps a native logging library behind one lazily created instance. The constructor caches the
 * native log level, Write forwards severity and text to the native writer unless that cached level
 * is zero, and StartLog and EndLog pass straight through to the native start and end calls.
 */
using System;
using System.Runtime.InteropServices;

namespace Tracer
{
    public enum TLogSeverity
    {
        /// <summary>
        /// Each severity has its own distinct bit value.
        /// </summary>
        severityDebugString = 8, severityInformation = 4, severityWarning = 2, severityError = 1
    }
    public class Logger
    {
        static Logger _logger;
        long _logLevel;

        public long LogLevel
        {
            get { return _logLevel; }
            set { _logLevel = value; }
        }

        [DllImport("Logging.dll", CallingConvention = CallingConvention.Cdecl,
        CharSet = CharSet.Auto)]
        public static extern bool SetLogLevel(Int32 Level);

        [DllImport("Logging.dll", CharSet = CharSet.Auto)]
        static extern void StartLogger();

        [DllImport("Logging.dll", CharSet = CharSet.Auto)]
        static extern void EndLogger();
        [DllImport("Logging.dll", CharSet = CharSet.Auto)]
        static extern int GetLogLevel();

        [DllImport("Logging.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        static extern void WriteLog(int serverity, [MarshalAs(UnmanagedType.LPWStr)] String val);

        private Logger()
        {
            _logLevel = GetLogLevel();
        }

        public static Logger GetInstance()
        {
            // The instance is created on the first call, and later calls return that same one.
            if (_logger == null)
            {
                _logger = new Logger();
            }
            
            return _logger;
        }

        public void Write(TLogSeverity serverity, String val)
        {
            // A level of zero turns off all writes. The check uses the cached value, not the
            // native level.
            if (_logLevel == 0)
                return;
            // Null text is reported on the console and dropped instead of being passed to native
            // code.
            if (val == null)
            {
                Console.Write("Logger.Write - Null reference exception.");
                return;
            }
            WriteLog((int)serverity, val);
        }

        public void StartLog()
        {
            StartLogger();
        }

        public void EndLog()
        {
            EndLogger();
        }

    }


}
