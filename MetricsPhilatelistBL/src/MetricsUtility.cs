using System;
using System.Globalization;

namespace MetricsPhilatelistBL
{
    /// <summary>What the metrics parts share: the culture they write numbers and dates in, the date form
    /// the registry holds, and the user agent they send.</summary>
    public static class MetricsUtility
    {
        public static readonly CultureInfo USCulture = new CultureInfo("en-US");

        public const string UserAgent = "PELVOVAN Care 6.0";

        private const string DATE_FORMAT = "yyyy/MM/dd HH:mm:ss";

        /// <summary>The date as the product's registry values hold dates, e.g. 2024/03/07 14:30:00.</summary>
        public static string FormatDate(DateTime date)
        {
            return date.ToString(DATE_FORMAT, USCulture);
        }

        /// <summary>A date written by FormatDate; null when the text is empty or not such a date.</summary>
        public static DateTime? ParseDate(string text)
        {
            DateTime date;
            return DateTime.TryParseExact(text, DATE_FORMAT, USCulture, DateTimeStyles.None, out date) ? date : (DateTime?)null;
        }
    }
}
