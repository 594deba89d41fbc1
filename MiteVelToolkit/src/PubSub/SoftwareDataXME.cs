/*
 * A message carrying one self-heal result to the history, with its texts as strings, its link as a
 * Uri and its install time as a DateTime.
 */
using System;
using MiteVelToolkit.APIs;

namespace MiteVelToolkit.PubSub
{
    /// <summary>A result of a self-heal run, to be added to the history.</summary>
    public class SoftwareDataXME : BaseXME
    {
        public SoftwareDataGroup Group { get; set; }
        public string Name { get; set; }
        public SoftwareDataMethod InstalledMethod { get; set; }
        public string Size { get; set; }
        public string Status { get; set; }
        public string ErrorCode { get; set; }
        public string Description { get; set; }
        public string LinkText { get; set; }
        public Uri LinkUrl { get; set; }
        /// <summary>
        /// Defaults to DateTime.MinValue when the sender leaves it unset.
        /// </summary>
        public DateTime Installed { get; set; }
    }
}
