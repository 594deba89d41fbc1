/*
 * Turns a count and a time unit into a TimeSpan, such as 90 Minutes into one hour thirty minutes,
 * since the TimeSpan constructor carries overflowing parts upward.
 */
using System;
using Solution.Types.InferenceEngine.Enums;

namespace Solution.ServiceCore.Helpers
{
    public class ScheduleHelper
    {
        public static TimeSpan CalculateTimespanDuration(int value, TimeUnit unit)
        {
            int seconds = 0, minutes = 0, hours = 0, days = 0;

            switch (unit)
            {
                case TimeUnit.Seconds:
                    seconds = value;
                    break;
                case TimeUnit.Minutes:
                    minutes = value;
                    break;
                case TimeUnit.Hours:
                    hours = value;
                    break;
                case TimeUnit.Days:
                    days = value;
                    break;
            }

            // Any other unit leaves every part zero and yields TimeSpan.Zero; a total beyond
            // TimeSpan's range throws ArgumentOutOfRangeException.
            return new TimeSpan(days, hours, minutes, seconds);
        }
    }
}
