namespace VCWebServer.ViewModel
{
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using System.Xml.Linq;
    using MiteVelToolkit.KnownPath;
    using VCWebServer.ListenerUtilities;

    public class MainWindowViewModel
    {
        private const string URL_FILE_SUB_PATH = "Sony Corporation\\PELVOVAN Care\\HttpListenerConfiguration.xml";

        private Dictionary<string, string> _listenerURLs;

        public MainWindowViewModel()
        {
            InitListenerInfo();
        }

        /// <summary>
        /// Start Web Server
        /// </summary>
        public void StartWebServer()
        {
            ListenerManager.Instance.StartListeners(_listenerURLs);
        }

        /// <summary>
        /// Stop Web Server
        /// </summary>
        public void StopWebServer()
        {
            ListenerManager.Instance.StopListeners();
        }

        /// <summary>
        /// To initialize all the listener Info.
        /// </summary>
        private void InitListenerInfo()
        {
            _listenerURLs = new Dictionary<string, string>();

            //According to known path to read URL file.
            var knownPathMgr = new KnownPathManager();
            var resPath = knownPathMgr.GetKnownPath(KnownPathManager.PathEnum.ProgramDataPath);

            try
            {
                resPath = Path.Combine(resPath, URL_FILE_SUB_PATH);

                //The execute program should not have the UAC authority by add folder power by UAC.
                if (File.Exists(resPath))
                {
                    string modelName = Utilities.AcquireModelName();

                    //initiate the XmlReader
                    XmlReader xmlReader = XmlReader.Create(resPath);
                    xmlReader.MoveToContent();

                    xmlReader.Read();
                    while (!xmlReader.EOF)
                    {
                        if (xmlReader.NodeType == XmlNodeType.Element)
                        {
                            //Get the Element in URL file.
                            XElement xmlElement = XNode.ReadFrom(xmlReader) as XElement;

                            //To save the URL and the service name.
                            _listenerURLs.Add(xmlElement.Name.ToString().ToUpperInvariant(),
                                       xmlElement.FirstAttribute.Value.Replace("*ModelName*", modelName));
                        }
                        else
                        {
                            xmlReader.Read();
                        }
                    }

                    //close the xmlReader.
                    if (null != xmlReader)
                    {
                        xmlReader.Close();
                    }
                }
            }
            catch
            {
                //Do nothing;
            }
        }
    }
}
