/*
 * Reads a module's fixed version block from a sample file: eleven 32-bit fields in declared order,
 * then an 8-byte file time, 52 bytes in all. modinfo_t.restore calls it first for each module
 * record, and utils.cvtversion can turn the MS/LS version pairs into dotted strings.
 */
using System.IO;

namespace Analyzer
{
    struct VS_FIXEDFILEINFO
    {
        //  From documentation (MSDN 8/2005).  Does not match reality.
        //  The Filetype, Filesubtype and Filedate are somehow skewed.
        //   dwSignature == 0xfeef04bd
        //   dwStrucVersion 
        //   dwFileVersionMS
        //   dwFileVersionLS
        //   dwProductVersionMS
        //   dwProductVersionLS
        //   dwFileFlagsMask
        //   dwFileFlags
        //   dwFileOS
        //   dwFileType
        //   dwFileSubtype
        //   dwFileDateMS
        //   dwFileDateLS

        internal int dwSignature;
        internal int dwStrucVersion;
        internal int dwFileVersionMS;
        internal int dwFileVersionLS;
        internal int dwProductVersionMS;
        internal int dwProductVersionLS;
        internal int dwFileFlagsMask;
        internal int dwFileFlags;
        internal int dwFileOS;
        internal int dwFileType;
        internal int dwFileSubtype;
        internal long filetime;

        internal void restore(BinaryReader br)
        {
            dwSignature = br.ReadInt32();
            dwStrucVersion = br.ReadInt32();
            dwFileVersionMS = br.ReadInt32();
            dwFileVersionLS = br.ReadInt32();
            dwProductVersionMS = br.ReadInt32();
            dwProductVersionLS = br.ReadInt32();
            dwFileFlagsMask = br.ReadInt32();
            dwFileFlags = br.ReadInt32();
            dwFileOS = br.ReadInt32();
            dwFileType = br.ReadInt32();
            dwFileSubtype = br.ReadInt32();
            // The trailing time is read as two 32-bit halves, low first, through cvtfiletime, and
            // is stored as one long instead of two date fields.
            filetime = utils.cvtfiletime(br);
        }
    }
}
