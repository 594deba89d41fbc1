namespace MiteVelToolkit.App
{
    /// <summary>
    /// One answer to a question asked with CrossModuleCommunication.Ask.
    /// </summary>
    public class CrossModuleCallbackData
    {
        /// <summary>The name the answering handler registered under (its plug-in).</summary>
        public string PluginName { get; set; }

        /// <summary>The value the answering handler returned.</summary>
        public object PluginReply { get; set; }
    }
}
