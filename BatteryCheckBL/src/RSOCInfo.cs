using System;
using System.Security.Cryptography.X509Certificates;


namespace BatteryCheckBL
{
   /// <summary>
    /// Class for Date,Time and rsoc info
   /// </summary>
    public class RSOCInfo
    {
         
        /// <summary>
        /// Get or set Date info
        /// </summary>
        public String Date
        {
            get;
            set;
        }

        /// <summary>
        /// Get or set Time info
        /// </summary>
        public String Time
        {
            get;
            set;
        }

        /// <summary>
        /// Get or set Battery RSOC
        /// </summary>
        public double RSOC
        {
            get;
            set;
        }
    }
}
