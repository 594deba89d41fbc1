namespace VCWebServer.ListenerUtilities
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Text;

    /// <summary>
    /// This class is used to return the detect result, if the VCD is installed, it will response 0.
    /// </summary>
    public class DetectListener : IListener
    {
        #region Const and Readonly Variables

        /// <summary>
        /// Only return 0(VCD is installed) back.
        /// </summary>
        private const string DETECT_RESPONSE = "0";

        #endregion //Const and Readonly Variables

        /// <summary>Detailed Description for _listener.</summary>
        private HttpListener _listener;

        /// <summary>
        /// Initializes a new instance of the DetectListener class.
        /// </summary>
        /// <param name="address">The listening address.</param>
        public DetectListener(string address)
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
                //Do not return the value back, only need to return the detect state back.
                var listener = (HttpListener)result.AsyncState;

                var context = listener.EndGetContext(result);
                var response = context.Response;
                var responseString = DETECT_RESPONSE;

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
