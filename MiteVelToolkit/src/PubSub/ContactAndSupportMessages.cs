namespace MiteVelToolkit.PubSub
{
    /// <summary>A diagnostic test failed: the contact and support module offers its contacts.</summary>
    public class DiagnosticsFailureXME : BaseXME
    {
        public string TestName { get; set; }
    }

    /// <summary>Opens the contact page of the contact and support module.</summary>
    public class ContactSonyXME : BaseXME
    {
    }

    /// <summary>Opens the manual page (EventTarget "-openmanualhtml") on the given file or URL.</summary>
    public class OpenManualXME : BaseXME
    {
        public string HtmlFilePath { get; set; }
    }

    /// <summary>The manual was updated: the browser showing it reloads.</summary>
    public class ReloadManualVersionXME : BaseXME
    {
    }

    /// <summary>Opens the history page (EventTarget "historypage").</summary>
    public class HistoryViewXME : BaseXME
    {
    }
}
