using System;

namespace Solution.Types.Time
{
    /// <summary>The clock the solution engine stamps its entries with.</summary>
    public static class TestableTime
    {
        public static DateTime UtcNow
        {
            get { return DateTime.UtcNow; }
        }
    }
}
