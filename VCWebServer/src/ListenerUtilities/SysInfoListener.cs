namespace VCWebServer.ListenerUtilities
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Xml;
    using MiteVelToolkit.KnownPath;

    /// <summary>
    /// This class is used to response SystemInformation.xml information.
    /// </summary>
    public class SysInfoListener : IListener
    {
        #region Const and Readonly Variables

        /// <summary>
        /// READ INFo path.
        /// </summary>
        private const string SYSTEM_INFO_SUB_PATH = "\\Sony Corporation\\PELVOVAN Care\\Localsite\\SystemInfo\\SystemInformation.xml";
      
        #endregion //Const and Readonly Variables

        /// <summary>Detailed Description for _listener.</summary>
        private HttpListener _listener;

        /// <summary>
        /// Initializes a new instance of the SysInfoListener class.
        /// </summary>
        /// <param name="address">The listening address.</param>
        public SysInfoListener(string address)
        {
            var listenerAddress = new List<string>
            {
                address
            };

            try
            {
                //Initiate the listener variable.
                Listener = new HttpListener();

                //Add the URL which to be listener to listener object.
                foreach (var addressItem in listenerAddress)
                {
                    Listener.Prefixes.Add(addressItem);
                }
            }
            catch
            {
                //do nothing.
            }
        }

        /// <summary>
        /// Gets or sets the HttpListener.
        /// </summary>
        public HttpListener Listener
        {
            get { return _listener; }
            set { _listener = value; }
        }

        /// <summary>
        /// To return the response.
        /// </summary>
        /// <param name="result">the parameter result contains the customer sent parameters.</param>
        public void ListenerCallback(IAsyncResult result)
        {
            try
            {
                var listener = (HttpListener)result.AsyncState;

                var context = listener.EndGetContext(result);
                var response = context.Response;
                var responseString = string.Empty;

                //before sending the sys info out, should check the file is available at first.
                //init the knownpath, and combine the List file path.
                var knownPathMgr = new KnownPathManager();
                var resPath = knownPathMgr.GetKnownPath(KnownPathManager.PathEnum.ProgramDataPath);

                resPath += SYSTEM_INFO_SUB_PATH;

                //The execute program should not have the UAC authority by add folder power by UAC.
                if (File.Exists(resPath))
                {
                    try
                    {
                        var xmlDocumentStream = new XmlDocument();

                        //load the xml from file.
                        using (var sr = new StreamReader(resPath))
                        using (var reader = XmlReader.Create(sr))
                        {
                            xmlDocumentStream.Load(reader);
                        }

                        responseString = xmlDocumentStream.InnerXml;
                    }
                    catch
                    {
                        responseString = "System Info is not available now.";
                    }
                }
                else
                {
                    responseString = "System Info is not available now.";
                }

                var responseByteArray = Encoding.UTF8.GetBytes(responseString);
                response.ContentLength64 = responseByteArray.Length;

                Stream output = response.OutputStream;
                output.Write(responseByteArray, 0, responseByteArray.Length);
                output.Close();
            }
            catch
            {
                //Do nothing. 
            }
            finally
            {
                try
                {
                    // reinit the callback after the result sent out.
                    if (Listener.IsListening)
                    {
                        Listener.BeginGetContext(ListenerCallback, Listener);
                    }
                }
                catch
                {
                    //Do nothing.
                }
            }
        }

        /// <summary>
        /// To start the listener in this class. 
        /// </summary>
        public void StartListener()
        {
            try
            {
                //Start the Listener.
                Listener.Start();

                //Listening the Listener with the thread calling being asynchronized.
                Listener.BeginGetContext(ListenerCallback, Listener);                
            }
            catch
            {
                //Do Nothing.
            }
        }

        /// <summary>
        /// To stop the listener in this class.
        /// </summary>
        public void StopListener()
        {
            try
            {
                Listener.Stop();
            }
            catch
            {
                //Do Nothing.
            }
        }
    }
}
