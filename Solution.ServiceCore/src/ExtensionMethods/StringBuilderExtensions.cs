/*
 * Adds a composite-format AppendLine overload to StringBuilder that formats the arguments first,
 * then appends the line.
 */
using System.Text;

namespace Solution.ServiceCore.ExtensionMethods
{
    public static class StringBuilderExtensions
    {
        public static void AppendLine(this StringBuilder sb, string format, params object[] parameters)
        {
            sb.AppendLine(string.Format(format, parameters));
        }
    }
}
