namespace MetricsLogging
{
    /// <summary>
    /// The Report class is to create the report format before sending to server.
    /// </summary>
    static class Report
    {
        /// <summary>
        /// Gets the common part of the report.
        /// Format
        /// (Telemetry)(\t)(TestMonitor)(\t)(0)(\t)(MachineEuid)(\t)(SID)(\t)
        /// </summary>
        /// <returns>string</returns>
        private static string GetCommonPart()
        {
            // The machine id and SID are looked up on every call, and a failed SID lookup throws
            // out of GetReport and Send.
            string strResult = "Telemetry\tTestMonitor\t0\t" + Machine.GetGuid() + "\t" + User.getSid() + "\t";
            return strResult;
        }

        /// <summary>
        /// Gets the Before report format.
        /// Format
        /// (Telemetry)(\t)(TestMonitor)(\t)(0)(\t)(MachineEuid)(\t)(SID)(\t)(Before)(\t)#(\t)#(\t)
        /// </summary>
        /// <param name="random1">The first random number</param>
        /// <param name="random2">The second random number</param>
        /// <returns>string</returns>
        public static string GetReport(int random1, int random2)
        {
            // Example: random1 7 and random2 42 append "Before\t7\t42\t".
            string strResult = "Before" + "\t" + random1 + "\t" + random2 + "\t";
            return GetCommonPart() + strResult;
        }

        /// <summary>
        /// Gets the After report format.
        /// Format
        /// (Telemetry)(\t)(TestMonitor)(\t)(0)(\t)(MachineEuid)(\t)(SID)(\t)(After)(\t)#(\t)#(\t)...
        /// </summary>
        /// <param name="result">The result array</param>
        /// <returns>string</returns>
        public static string GetReport(int[] result)
        {
            // Every field, including the last, ends with a tab; an empty array gives just
            // "After\t".
            string strResult = "After" + "\t";
            for (int i = 0; i < result.Length; ++i)
            {
                // Repeated string concatenation, so cost grows quadratically with the array
                // length.
                strResult += result[i] + "\t";
            }

            return GetCommonPart() + strResult;
        }

        /// <summary>
        /// Sends the Before report.
        /// </summary>
        /// <param name="domain">The domain.</param>
        /// <param name="encryptionKey">The encryption key.</param>
        /// <param name="random1">The first random number</param>
        /// <param name="random2">The second random number</param>
        /// <returns></returns>
        internal static bool Send(string domain, string encryptionKey, int random1, int random2)
        {
            string report = GetReport(random1, random2);

            string getResult;
            // The server's reply text is discarded; only the success flag is returned.
            return CollectionServer.SendReport(domain, report, encryptionKey, out getResult);
        }

        /// <summary>
        /// Sends the After report.
        /// </summary>
        /// <param name="domain">The domain.</param>
        /// <param name="encryptionKey">The encryption key.</param>
        /// <param name="result">The result array</param>
        /// <returns></returns>
        internal static bool Send(string domain, string encryptionKey, int[] result)
        {
            string report = GetReport(result);

            string getResult;
            return CollectionServer.SendReport(domain, report, encryptionKey, out getResult);
        }
    }
}
