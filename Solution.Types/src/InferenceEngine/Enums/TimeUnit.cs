/*
 * Units of time from seconds to days, one of the types the fix-execution payload binder admits.
 */
namespace Solution.Types.InferenceEngine.Enums
{
    public enum TimeUnit
    {
        /// <summary>
        /// Seconds is value 0, so an unset TimeUnit reads as Seconds.
        /// </summary>
        Seconds,
        Minutes,
        Hours,
        Days
    }
}
