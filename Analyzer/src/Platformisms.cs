using System;

namespace Analyzer
{
    /// <summary>
    /// The units a collector platform reports a scanned access point in. WifiSummary picks one from
    /// the first letter of the first sample file's name. The base reads a frequency in MHz and a
    /// level in dBm.
    /// </summary>
    public class Platformisms
    {
        /// <summary>
        /// Channel of a frequency in MHz: 2412 is channel 1 and each channel is 5 MHz further, 2484
        /// is channel 14, and 5 GHz channels count in 5 MHz steps from 5000.
        /// </summary>
        public virtual int Channel(int frequency)
        {
            if (frequency == 2484)
                return 14;
            if (frequency >= 5000)
                return (frequency - 5000) / 5;
            return (frequency - 2407) / 5;
        }

        /// <summary>
        /// Decile bin of a level in dBm, as the RSS sections write it: -67 dBm falls in bin 60, and
        /// bins run from 00 to 90.
        /// </summary>
        public virtual int RssBin(int level)
        {
            return Math.Max(0, Math.Min(90, -level / 10 * 10));
        }
    }

    /// <summary>
    /// Windows reports a scanned access point's centre frequency in kHz.
    /// </summary>
    public class WindowsPlatformisms : Platformisms
    {
        public override int Channel(int frequency)
        {
            return base.Channel(frequency / 1000);
        }
    }

    /// <summary>
    /// Android reports frequency in MHz and level in dBm, the base units.
    /// </summary>
    public class AndroidPlatformisms : Platformisms
    {
    }
}
