namespace CommonPluginBL.TalneniaCommonWcf
{
    /// <summary>
    /// The licence facade's service of the administrative process (TALNENIA, the tools' other name
    /// for it), the common plug-in's older place for it. The premium tools' module (IoloInit) opens
    /// that same service in that process, IIoloCommon at the address its proxies reach, with the
    /// optimizers' services; one address takes one host, so the facade's host is IoloInit's and this
    /// one opens nothing of its own.
    /// </summary>
    public class TalneniaCommonHost
    {
        public void Open()
        {
        }
    }
}
