using System;
using System.IO;

namespace MetricsLogging
{
    /// <summary>
    /// The purpose of the class Log is logging
    /// </summary>
    internal static class Log
    {
        private static string s_path;

        /// <summary>
        /// Any failure here leaves s_path null, after which every Append fails inside its own catch
        /// and nothing is logged.
        /// </summary>
        static Log()
        {
            try
            {
                string sPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                // Creates the two folders one level at a time; Directory.CreateDirectory would
                // also create both in one call.
                string sParent1 = Path.Combine(sPath, "Sony Corporation");
                if (!Directory.Exists(sParent1))
                {
                    Directory.CreateDirectory(sParent1);
                }

                string sParent2 = Path.Combine(sParent1, "PELVOVAN Improvement Validation");
                if (!Directory.Exists(sParent2))
                {
                    Directory.CreateDirectory(sParent2);
                }

                s_path = Path.Combine(sParent2, "Log.txt");
            }
            catch
            { }
        }

        /// <summary>
        /// Logging an exception
        /// </summary>
        /// <param name="ex">The Exception</param>
        public static void Append(Exception ex)
        {
            // The message and stack trace are written on separate lines under a timestamp line.
            Append(ex.Message + "\n" + ex.StackTrace);
        }

        /// <summary>
        /// Logging a custom text. There is no error if fail.
        /// </summary>
        /// <param name="text">The text</param>
        public static void Append(string text)
        {
            try
            {
                // Two separate appends, so another writer can interleave between the timestamp and
                // the text.
                File.AppendAllText(s_path, DateTime.Now + "\n");
                File.AppendAllText(s_path, text + "\n");
            }
            catch
            { }
        }
    }
}
