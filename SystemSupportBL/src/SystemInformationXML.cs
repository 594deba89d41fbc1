/*
 * Writes a SystemInfomation snapshot to SystemInformation.xml under the program data folder
 * through an XMLWrapper. SaveSystemInformationFile creates the folders, loads the existing file,
 * or deletes an unreadable one and sets up a fresh root, then clears the content and calls
 * CreateChilds. CreateChilds adds the hardware, product and version groups and fills each group in
 * turn by moving the wrapper's position. After a successful save the wrapper is replaced with a
 * new one, so the next call starts from fresh state.
 */
namespace SystemSupportBL
{
    using System.Text;
    using System.IO;

    using MiteVel.Utilities.KeyUtilities;
    using MiteVel.Utilities.VCUtilities;
    using MiteVelToolkit.APIs;
    public class SystemInformationXML
    {
        /// <summary>
        /// CreateChilds reassigns this field to the wrappers NextSibling returns, so it is not
        /// always the instance created here.
        /// </summary>
        private XMLWrapper _xmlSys = new XMLWrapper();

        #region XML CONFIG
        private bool InitSystemInformationFile()
        {
            bool bResult = false;

            try
            {
                // Any exception yields false, but the only caller ignores the result.
                _xmlSys.Clear();

                _xmlSys.Tag = Constants.SYSTEM_TNFORMATION;
                _xmlSys.Encoding = "utf-8";

                _xmlSys.FirstChild2();

                bResult = true;
            }
            catch
            {
                bResult = false;
            }


            return bResult;
        }

        /// <summary>
        /// The three empty groups must exist before FindChild2 can position inside each one to add
        /// its leaves. An exception stops the build and leaves later elements out, yet the caller
        /// still saves what was built.
        /// </summary>
        private void CreateChilds(SystemInfomation information)
        {

            try
            {
                _xmlSys.NewChildToFirst(Constants.HARDWARE_CONFIGURATION, string.Empty);
                _xmlSys.NewChild(Constants.PRODUCTINFORMATION, string.Empty);
                _xmlSys.NewChild(Constants.VC_INFORMATION, string.Empty);

                // Hardware config
                _xmlSys.FindChild2(Constants.HARDWARE_CONFIGURATION);
                _xmlSys.NewChildToFirst(Constants.CPU, information.CPU);
                _xmlSys.NewChild(Constants.CPU_CLOCK_FREQUENCY, information.CPUClockFrequency);
                _xmlSys.NewChild(Constants.SYSTEM_MEMORY, information.SystemMemory);
                _xmlSys.NewChild(Constants.CACHE_MEMORY, information.CacheMemory);

                // Product Info
                _xmlSys = _xmlSys.NextSibling();
                _xmlSys.FindChild2(Constants.PRODUCTINFORMATION);
                _xmlSys.NewChildToFirst(Constants.MANU_FACTURER, information.Manufacturer);
                _xmlSys.NewChild(Constants.MODEL_NAME, information.ModelName);
                _xmlSys.NewChild(Constants.SERVICE_TAG_NUMBER, information.ServiceTagNumber);
                _xmlSys.NewChild(Constants.SERIAL_NUMBER, information.SerialNumber);
                _xmlSys.NewChild(Constants.BIOS_VERSION, information.BIOSVersion);
                _xmlSys.NewChild(Constants.OS_VERSION, information.OSVersion);
                _xmlSys.NewChild(Constants.ME_VERSION, information.MEVersion);
                _xmlSys.NewChild(Constants.SYSTEM_TYPE, information.SystemType);
                // Moves past the product group before the version group is searched.
                _xmlSys = _xmlSys.NextSibling();

                // PELVOVAN Care
                _xmlSys.FindChild2(Constants.VC_INFORMATION);
                _xmlSys.NewChildToFirst(Constants.VERSION_VC, information.VersionVC);
            }
            catch
            {

            }
        }
        #endregion

        #region API
       
        public bool SaveSystemInformationFile(SystemInfomation information)
        {
            bool bResult = false;
            string strFilePath = VCPathManager.VCProgramDataPath + @"Localsite";

            string strFilePathSystemInfo = VCPathManager.VCProgramDataPath + @"Localsite\SystemInfo";
            try
            {
                // A failure here is swallowed; the load and save below then run against a folder
                // that may not exist.
                if (!Directory.Exists(strFilePath))
                {
                    Directory.CreateDirectory(strFilePath);
                }

                if (!Directory.Exists(strFilePathSystemInfo))
                {
                    Directory.CreateDirectory(strFilePathSystemInfo);
                }
            }
            catch
            {
            }

            string strFilePathSystemInformationXML = strFilePathSystemInfo + Constants.SYSTEM_INFO_XML;

            // A file that exists but fails to load is deleted and replaced by a freshly
            // initialised root; the result of the second load is ignored.
            if (!_xmlSys.LoadXmlFile(strFilePathSystemInformationXML))
            {
                if (File.Exists(strFilePathSystemInformationXML))
                {
                    try
                    {
                        File.Delete(strFilePathSystemInformationXML);

                        _xmlSys = new XMLWrapper();
                    }
                    catch
                    {

                    }
                }

                InitSystemInformationFile();

                _xmlSys.LoadXmlFile(strFilePathSystemInformationXML);
            }

            // Runs on both paths, so earlier values are never merged with the new snapshot.
            _xmlSys.Clear();

            CreateChilds(information);  

            // On a failed save the current wrapper is kept and false is returned.
            if (_xmlSys.SaveXml(strFilePathSystemInformationXML))
            {
                bResult = true;
                _xmlSys = new XMLWrapper();
            }

            return bResult;
        }
        #endregion
    }
}
