/*
 * Builds a log line prefix from the local time and the current managed thread ID.
 */
using System;
using System.Linq;
using System.Text;

using Solution.Types.Logger;

namespace Solution.ServiceCore.Helpers
{
    public class LogHelper
    {
        public static string Header
        {
            get
            {
                var headerBuilder = new StringBuilder();
                // Month/day/two-digit year, an unpadded 24-hour hour and milliseconds; '/' and ':'
                // take the current culture's separators.
                headerBuilder.Append(DateTime.Now.ToString("MM/dd/yy H:mm:ss.fff"));
                headerBuilder.Append(" [");
                headerBuilder.Append(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString());
                // With thread ID 12 the prefix ends "[12] :".
                headerBuilder.Append("] :");

                return headerBuilder.ToString();
            }
        }
    }
}
