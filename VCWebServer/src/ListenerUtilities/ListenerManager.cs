namespace VCWebServer.ListenerUtilities
{
    using System.Collections.Generic;
    using MiteVelToolkit.KnownPath;

    /// <summary>
    /// This class to manage the listener in VCWebServer.
    /// </summary>
    public class ListenerManager
    {
        #region Const and Readonly Variables

        /// <summary>
        /// The constant string  for System Detail Listener Thread Name.
        /// </summary>
        private const string SYS_COMMAND = "SYSTEMINFO";

        /// <summary>
        /// The constant string  for Detect Listener Thread Name.
        /// </summary>
        private const string DET_COMMAND = "CHECKSTATE";

        /// <summary>
        /// The constant string  for Launch Listener Thread Name.
        /// </summary>
        private const string LAU_COMMAND = "LAUNCHVCD";

        #endregion //Const and Readonly Variables
        
        /// <summary>
        /// The _instance is the singleton instance.
        /// </summary>
        private static ListenerManager _instance;

        /// <summary>
        /// the listener list.
        /// </summary>
        private List<IListener> _listenerList = new List<IListener>();

        /// <summary>
        /// Separates the construct of this class
        /// Prevents the class from being constructed.
        /// </summary>
        private ListenerManager()
        {
        }
      
        /// <summary>
        /// the get method for _instance.
        /// Initiate the ListnerManager class, if the singleton instance is null.
        /// </summary>
        public static ListenerManager Instance
        {
            get
            {
                // Created on first access; every caller shares this one instance and its listener
                // list.
                return _instance ?? (_instance = new ListenerManager());
            }
        }

        /// <summary>
        /// To start all the listeners defined in the listener variable.
        /// </summary>
        /// <param name="urlDictionary">started listener address information.</param>
        public void StartListeners(Dictionary<string, string> urlDictionary)
        {
            // A null dictionary throws on the first ContainsKey and is swallowed below, so no
            // listener is started.
            try
            {
                IListener listener;

                //Start the system detail listener.
                if (urlDictionary.ContainsKey(SYS_COMMAND))
                {
                    // Each listener is created only when its command key is present; a missing key
                    // skips that listener without error.
                    listener = new SysInfoListener(urlDictionary[SYS_COMMAND]);
                    _listenerList.Add(listener);
                }

                //Start the check detect listener.
                if (urlDictionary.ContainsKey(DET_COMMAND))
                {
                    listener = new DetectListener(urlDictionary[DET_COMMAND]);
                    _listenerList.Add(listener);
                }

                //Start the start launch listener.
                if (urlDictionary.ContainsKey(LAU_COMMAND))
                {
                    listener = new LaunchListener(urlDictionary[LAU_COMMAND]);
                    _listenerList.Add(listener);
                }

                // Start all the Listener.
                foreach (var listenerItem in _listenerList)
                {
                    // The list is kept across calls, so calling again adds new listeners beside
                    // the earlier ones and starts every entry again.
                    listener = listenerItem;
                    listener.StartListener();
                }
            }
            catch
            {
                // Do Nothing.
            }
        }

        /// <summary>
        /// To stop all the listeners defined in the listener variable.
        /// </summary>
        public void StopListeners()
        {
            try
            {
                // Halt all the service in the module
                foreach (var listenerItem in _listenerList)
                {
                    // If one stop throws, the loop ends and the listeners after it are not
                    // stopped.
                    listenerItem.StopListener();
                }
            }
            catch
            {
                // Do Nothing.
            }
        }     
    }
}
