/*
 * Gives the solution engine one shared logger. Each level maps to a category and priority pair,
 * and every call goes through Write. Write formats the message and adds a tag for any filter other
 * than Default. It then hands the text to the process's composed ILogger when one can be fetched,
 * or to a private fallback logger otherwise. The composed logger is looked up again on every
 * write, so entries switch to it as soon as the application service can supply one.
 */
using System;
using MiteVelToolkit.Logger;

namespace Solution.Types.Logger
{
    /// <summary>
    /// The solution engine's log, written through the process's ILogger (so it goes to the file
    /// the program named), or to the default log before the program has composed one. Messages
    /// are format strings.
    /// </summary>
    public class LoggerEx
    {
        /// <summary>A tag the callers give an entry; it is written with the entry.</summary>
        public enum LoggingFilter
        {
            Default,
            None,
            Info
        }

        private static readonly LoggerEx _instance = new LoggerEx();
        /// <summary>
        /// Created once with the singleton and used only for writes made while ProcessLogger
        /// returns null.
        /// </summary>
        private readonly ILogger _fallback = new MiteVelToolkit.Logger.Logger();

        public static LoggerEx Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Trace and Debug share the Debug category and differ only in priority, Low against
        /// Medium.
        /// </summary>
        public void Trace(string message, params object[] args)
        {
            Write(Category.Debug, Priority.Low, LoggingFilter.Default, message, args);
        }

        public void Trace(string message, LoggingFilter filter, params object[] args)
        {
            Write(Category.Debug, Priority.Low, filter, message, args);
        }

        public void Debug(string message, params object[] args)
        {
            Write(Category.Debug, Priority.Medium, LoggingFilter.Default, message, args);
        }

        public void Debug(string message, LoggingFilter filter, params object[] args)
        {
            Write(Category.Debug, Priority.Medium, filter, message, args);
        }

        public void Info(string message, params object[] args)
        {
            Write(Category.Information, Priority.Medium, LoggingFilter.Default, message, args);
        }

        public void Error(string message, params object[] args)
        {
            Write(Category.Error, Priority.High, LoggingFilter.Default, message, args);
        }

        public void ErrorException(string message, Exception exception)
        {
            ErrorException(message, exception, LoggingFilter.Default);
        }

        public void ErrorException(string message, Exception exception, LoggingFilter filter)
        {
            // The exception is passed as a format argument and not concatenated. Its ToString text
            // follows the message after a space, and braces in the message are not parsed as
            // format items.
            Write(Category.Exception, Priority.High, filter, "{0} {1}", new object[] { message, exception });
        }

        private void Write(Category category, Priority priority, LoggingFilter filter, string message, object[] args)
        {
            // Formats only when arguments are given, so a message with literal braces and no
            // arguments is written as is instead of raising FormatException.
            string text = args != null && args.Length > 0 ? string.Format(message, args) : message;
            // Default adds no tag; any other filter becomes a prefix, so Info with "disk full" is
            // written as "[Info] disk full".
            if (filter != LoggingFilter.Default)
            {
                text = string.Format("[{0}] {1}", filter, text);
            }
            (ProcessLogger() ?? _fallback).Log(text, category, priority);
        }

        private static ILogger ProcessLogger()
        {
            // Yields null when there is no application service or when the lookup throws, and
            // Write then uses _fallback.
            try
            {
                var service = MiteVelToolkit.App.AppCore.AppCore.ApplicationService;
                return service != null ? service.GetInstanceOf<ILogger>() : null;
            }
            catch (Exception)
            {
                // The program has not composed its parts yet.
                return null;
            }
        }
    }
}
