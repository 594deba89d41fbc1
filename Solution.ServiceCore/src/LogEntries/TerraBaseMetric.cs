/*
 * Base for metric log entries: each subclass supplies its event ID and validity test, and its
 * conversion builds a generic entry with CreateTerraMetricEntry, fills its own fields, then passes
 * it through Setup.
 */
using System;

namespace Solution.ServiceCore.LogEntries
{
    public abstract class TerraBaseMetricEntry
    {
        public abstract EventTypeID EventID { get; }

        public abstract bool IsValid();

        public bool ValidEnum<TEnum>(Object value)
        {
            // Enum.IsDefined throws ArgumentException when value is an enum of another type.
            return Enum.IsDefined(typeof(TEnum), value);
        }

        public static TerraIMetricEntry CreateTerraMetricEntry(TerraBaseMetricEntry logEntry)
        {
            // Area carries the numeric event ID; for example, SolutionFeedback becomes "10".
            var newEntry = new TerraIMetricEntry
                {
                    Area = GetString((int)logEntry.EventID),
                    AggregationType = MiteVelToolkit.APIs.AggregationType.Undefined
                };

            return newEntry;
        }

        public static string GetString(int value)
        {
            return value.ToString();
        }

        public static string GetString(DateTime value)
        {
            // In a custom format "/" and ":" are the current culture's date and time separators,
            // so output can vary with culture.
            return value.ToString("MM/dd/yyyy HH:mm:ss");
        }

        public static TerraIMetricEntry Setup(TerraIMetricEntry newEntry)
        {
            if (string.IsNullOrWhiteSpace(newEntry.Action))
                newEntry.Action = "-";
            if (string.IsNullOrWhiteSpace(newEntry.Function))
                newEntry.Function = "-";
            if (string.IsNullOrWhiteSpace(newEntry.Result))
                newEntry.Result = "-";

            return newEntry;
        }
    }
}
