namespace VCWebServer.ListenerUtilities
{
    using System;

    /// <summary>
    /// this is the interface in the listener manager.
    /// </summary>
    public interface IListener
    {
        /// <summary>
        /// the interface of the start method.
        /// </summary>
        void StartListener();

        /// <summary>
        /// the interface of the stop method.
        /// </summary>
        void StopListener();

        /// <summary>
        /// the interface of the listener callback method.
        /// </summary>
        /// <param name="result">async result.</param>
        void ListenerCallback(IAsyncResult result);
    }
}
