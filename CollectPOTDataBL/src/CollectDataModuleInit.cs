using System;
using System.ComponentModel.Composition;

using MiteVelToolkit.App;
using MiteVelToolkit.PubSub;
using MiteVelToolkit.Plugins;

namespace CollectPOTDataBL
{
    /// <summary>
    /// Base module init class for background task 
    /// </summary>
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CollectDataModuleInit : IModuleInit
    {
        /// <summary>
        /// indicates whether base module assembly is successfully initialized
        /// </summary>
        private bool isInitialized = false;

        /// <summary>
        /// Initialize BaseModule.
        /// </summary>
        public void Initialize()
        {
            // Command-line messages are handled on a background dispatch thread.
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(GetCollectData, DispatchThread.Background);
        }

        public void ConfigureLocalization()
        {

        }
        /// <summary>
        /// Gets or sets value that indicates whether base module is initialized.
        /// </summary>
        public bool IsInitialized
        {
            get { return isInitialized; }
            set { isInitialized = value; }
        }

        /// <summary>
        /// get collect data and update xml file
        /// </summary>
        /// <param name="xme">xme information</param>
        private void GetCollectData(CommandLineParametersXME xme)
        {
            for (int i = 0; i < xme.CommandLineParameters.Length; i++)
            {
                string str = xme.CommandLineParameters[i];

                // Switches are matched without regard to case.
                switch (str.ToLowerInvariant())
                {
                    case "-getcollectdata":
                        // Only the background host process acts on this switch. Other hosts leave
                        // the parameter in place.
                        if (AppCore.HostProcess == VCHostProcess.MiteVelBackground)
                        {
                            // Clearing the parameter marks it as handled.
                            xme.CommandLineParameters[i] = string.Empty;
                            POTCollection temp = new POTCollection();
                            temp.StartThreadForPOT();
                        }
                        break;
                    case "-uploaddata":
                        if(AppCore.HostProcess == VCHostProcess.MiteVelBackground)
                        {
                            CollectPOTDataXML POTXML = new CollectPOTDataXML();
                            // Metrics are logged before the file is deleted, so each stored period
                            // is reported once.
                            POTXML.WriteLogItem();
                            POTXML.DeleteXmlFile();
                        }

                        break;
                    default:
                        break;

                }
            }
        }
    }
}
