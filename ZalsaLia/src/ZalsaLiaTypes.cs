/*
 * Flags enum of optimizer options: each one is its own bit, so options combine with bitwise OR,
 * and NONE (zero) means no option is selected.
 */
using System;
using System.Windows.Forms;

namespace ZalsaLia
{
    /// <summary>
    /// Optimizer Option types
    /// </summary>
    [Flags]
    public enum ZalsaLiaTypes
    {
        NONE = 0x0000,
        HDDDEFRAG = 0x0001,
        HDDCLEANER = 0x0002,
        REGISTRYDEFRAG = 0x0004,
        REGISTRYCLEANER = 0x0008,
        PROGRAMACCELERATOR = 0x0010,
        MEMCOMPACTOR = 0x0020,
        NETBOOSTER = 0x0040
    }
}
