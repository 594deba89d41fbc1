// Stand-in for the PELVOVAN Update 5 client library (VU5Update.PELVOVANUpdate): it finds the update
// program where the suite looks for it, and asks the update server whether the PELVOVAN software is
// up to date. The update server is not part of this suite: the question gets the library's answer
// for a server that can't be reached (7).
using System.IO;
using MiteVel.Utilities.VCUtilities;

namespace VU5Update
{
    public class PELVOVANUpdate
    {
        /// <summary>The library's answer codes: 5 when the flag is valid, 7 without a connection.</summary>
        public const int RESULT_VALID = 5;
        public const int RESULT_NO_CONNECTION = 7;

        public bool IfVU5Available
        {
            get { return File.Exists(GetVUStartPath()); }
        }

        public string GetVUStartPath()
        {
            return VCCommonFunc.Instance.GetPELVOVANUpdateStartPath();
        }

        public int GetPELVOVANSoftwareUptodate(ref bool isUptodate)
        {
            return RESULT_NO_CONNECTION;
        }
    }
}
