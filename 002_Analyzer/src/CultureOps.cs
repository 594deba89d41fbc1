using System;
using System.Globalization;
using System.Threading;

namespace Analyzer
{
    // set and restore the thread's current culture to the invariant culture.
    // This is needed for parsing dates (e.g. DateTime.Parse()) from strings.
    public struct CultureOps
    {
        // remembers the true local thread's culture
        public static CultureInfo LocalCulture;

        /// <summary>
        /// Only the first call records the thread's culture, so repeated switches never overwrite
        /// the saved local culture with the invariant one.
        /// </summary>
        public static void SwitchToInvariantCulture()
        {
            if (LocalCulture == null)
            {
                LocalCulture = Thread.CurrentThread.CurrentCulture;
            }
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }
        public static void SwitchToLocalCulture()
        {
            // Does nothing if SwitchToInvariantCulture was never called; LocalCulture stays set,
            // so later switches reuse it.
            if (LocalCulture != null)
                Thread.CurrentThread.CurrentCulture = LocalCulture;
        }
    }
}
