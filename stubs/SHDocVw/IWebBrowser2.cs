// Stand-in for the COM type library "Microsoft Internet Controls" (SHDocVw): the part of the
// browser control's automation interface that the embedded browser calls (the optical zoom).
// The object behind it is the browser control's ActiveX instance, which only Windows has.
namespace SHDocVw
{
    public enum OLECMDID
    {
        OLECMDID_OPTICAL_ZOOM = 63
    }

    public enum OLECMDEXECOPT
    {
        OLECMDEXECOPT_DONTPROMPTUSER = 2
    }

    public interface IWebBrowser2
    {
        /// <summary>Runs a command of the browser, such as a zoom to pvaIn percent.</summary>
        void ExecWB(OLECMDID cmdID, OLECMDEXECOPT cmdexecopt, ref object pvaIn, ref object pvaOut);
    }
}
