using System;

namespace Analyzer
{
    //
    // a time interval with a start and an end time
    //
    public struct SampleTime
    {
        public DateTime StartTime;
        public DateTime EndTime;
        internal string pathname;
        internal bool file_is_summary;

        // set start and end time; the start must not be after the end.
        internal void SetSampleTime(DateTime s, DateTime e)
        {
            // Equal start and end are allowed, giving a zero-length interval.
            if (s.CompareTo(e) > 0)
            {
                throw new Exception("SampleTime starts before it ends");
            }
            StartTime = s;
            EndTime = e;
        }

        // return true if other lies completely within this interval
        internal bool Contains(SampleTime other)
        {
            // Inclusive at both ends: an interval with identical start and end contains itself.
            return StartTime.CompareTo(other.StartTime) <= 0 &&
                   !(EndTime.CompareTo(other.EndTime) < 0);
        }

        // return true if the intervals do not overlap
        internal bool Disjoint(SampleTime other)
        {
            // Intervals that only touch at one instant count as overlapping, not disjoint.
            return EndTime.CompareTo(other.StartTime) < 0 ||
                   StartTime.CompareTo(other.EndTime) > 0;
        }

        // return true if this interval starts before other and ends within it
        internal bool OverlapBefore(SampleTime other)
        {
            // Requires a strictly earlier start; an interval that also ends after other returns
            // false here.
            return StartTime.CompareTo(other.StartTime) < 0 &&
                   EndTime.CompareTo(other.StartTime) >= 0 &&
                   !(EndTime.CompareTo(other.EndTime) > 0);
        }
    }
}
