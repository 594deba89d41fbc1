// Stand-in for the COM type library of the browser's document object model (mshtml): the window
// and screen of a shown page, as far as the embedded browser reads them (the screen's DPI, which
// gives the page's zoom). The objects behind them come from the browser control on Windows.
namespace mshtml
{
    public interface IHTMLWindow2
    {
        /// <summary>The screen the page is shown on; an IHTMLScreen2.</summary>
        object screen { get; }
    }

    public interface IHTMLScreen2
    {
        /// <summary>The page's horizontal DPI: 96 at 100 % zoom.</summary>
        int deviceXDPI { get; }
    }
}
