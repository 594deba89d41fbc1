/*
 * Gathers a small set of machine details for an introduction page and returns them in a
 * SystemInfomation object. Every field not gathered is set to "n/a". The application version comes
 * from the app's version service. Manufacturer and model come from a WMI query on
 * Win32_ComputerSystem, the serial number from Win32_BIOS, and the service tag from the Version
 * property of Win32_ComputerSystemProduct. The query helpers share static scope, searcher and
 * result fields that OpenTable sets, so each helper reads _moc right after its own OpenTable call.
 * Empty results are replaced with "n/a".
 */
using System;
using System.ComponentModel.Composition;
using System.Management;
using MiteVelToolkit.App;
using MiteVelToolkit.Logger;

namespace NorlaLia.SystemInfo
{
    public class SystemInfoForIntroduce
    {
        #region Variable

        /// <summary>
        /// Placeholder text that is returned for any detail that is unavailable.
        /// </summary>
        private const string DEFAULT_VLAUE = "n/a";

        private const string MODEL_NAME = "Model";
        private const string SERIAL_NUMBER = "SerialNumber";
        private const string SIWMI_CS_MANUFACTURER = "Manufacturer";
        private const string SIWMI_BI_SMBIOSBIOSVERSION = "SMBIOSBIOSVersion";
        private const string VERSION = "Version";
        private const string WIN32_COMPUTER_SYSTEM_PRODUCT = "Win32_ComputerSystemProduct";

        /// <summary>
        /// These fields are static, so they are shared by all instances and overwritten by each
        /// OpenTable call.
        /// </summary>
        private static ManagementScope _scope;
        private static ObjectQuery _query;
        private static ManagementObjectSearcher _seacher;
        private static ManagementObjectCollection _moc;
        /// <summary>
        /// Allows a missing logger, so the field can stay null; every use checks it first.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private ILogger _logger;

       #endregion

        /// <summary>
        /// Only version, manufacturer, model, service tag and serial number are queried. All other
        /// fields are always "n/a".
        /// </summary>
        public MiteVelToolkit.APIs.SystemInfomation GetSystemInformationForIntroduce()
        {
            string vcVersion = DEFAULT_VLAUE;
            string serviceTag = DEFAULT_VLAUE;
            string manufacturer = DEFAULT_VLAUE;
            string model = DEFAULT_VLAUE;
            string serialNumber = DEFAULT_VLAUE;

            // The steps run in order. If one throws an exception that no helper catches, the
            // remaining steps and the empty checks are skipped, and values set so far are returned
            // as they are.
            try
            {
                //Get the Care version
                vcVersion = GetVersion();

                //System Manufacturer and ModelName
                GetComputerSystemInfo(ref manufacturer, ref model);

                //ServiceTag
                GetServiceTag(ref serviceTag);

                //SerialNumber
                GetBIOSInfo(ref serialNumber);


                // The helpers' catch blocks set empty strings, and these checks turn them into
                // "n/a".
                if (string.IsNullOrEmpty(vcVersion)) 
                    vcVersion = DEFAULT_VLAUE;


                if (string.IsNullOrEmpty(manufacturer)) 
                    manufacturer = DEFAULT_VLAUE;

                if (string.IsNullOrEmpty(model)) 
                    model = DEFAULT_VLAUE;

                if (string.IsNullOrEmpty(serviceTag)) 
                    serviceTag = DEFAULT_VLAUE;

                if (string.IsNullOrEmpty(serialNumber))
                    serialNumber = DEFAULT_VLAUE;
            }
            catch (Exception e)
            {
                if (_logger != null)
                {
                    _logger.Log("Get system information to introduce page has exception " + e.Message, Category.Exception, Priority.High);
                }
            }
            

            var systemInformation = new MiteVelToolkit.APIs.SystemInfomation()
            {
                CPU = DEFAULT_VLAUE,
                CPUClockFrequency = DEFAULT_VLAUE,
                SystemMemory = DEFAULT_VLAUE,
                CacheMemory = DEFAULT_VLAUE,
                Manufacturer = manufacturer,
                ModelName = model,
                ServiceTagNumber = serviceTag,
                SerialNumber = serialNumber,
                BIOSVersion = DEFAULT_VLAUE,
                OSVersion = DEFAULT_VLAUE,
                MEVersion = DEFAULT_VLAUE,
                SystemType = DEFAULT_VLAUE,
                VersionVC = vcVersion,
                Copyright = DEFAULT_VLAUE
            };

            return systemInformation;
        }

        private string GetVersion()
        {
            string version = string.Empty;
            var appVersion = AppCore.ApplicationService.GetInstanceOf<MiteVelToolkit.APPVersion.IAppVerison>();
            // Result depends entirely on the version service registered with the application
            // service.
            version = appVersion.GetVersion();

            return version;
        }

        /// <summary>
        /// Returns false when reading the property throws and leaves the previous value in place.
        /// The instance query itself runs outside the try.
        /// </summary>
        private static bool GetServiceTag(ref string strServiceTag)
        {
            var bRet = true;

            var mc = new ManagementClass(WIN32_COMPUTER_SYSTEM_PRODUCT);
            var moc = mc.GetInstances();

            try
            {
                foreach (ManagementObject mo in moc)
                {
                    // With several instances, the last one read wins.
                    strServiceTag = mo[VERSION].ToString().Trim();
                }
            }
            catch (Exception)
            {
                bRet = false;
            }

            return bRet;
        }

        private void GetComputerSystemInfo(ref string strManufacturer, ref string strModel)
        {
            try
            {
                // Selects only the two properties that are read below.
                var strTable = "SELECT Manufacturer, Model FROM Win32_ComputerSystem";

                if (OpenTable(strTable))
                {
                    // The loop runs over the results that OpenTable left in the shared static
                    // field; the last instance overwrites earlier ones.
                    foreach (var mo in _moc)
                    {
                        strManufacturer = mo.Properties[SIWMI_CS_MANUFACTURER].Value.ToString();
                        strModel = mo.Properties[MODEL_NAME].Value.ToString();
                    }
                }
            }
            catch
            {
                // Failure yields empty strings, which the caller turns into "n/a".
                strManufacturer = string.Empty;
                strModel = string.Empty;
            }
        }

        //Get serial number from BIOS-Information
        private void GetBIOSInfo(ref string strSerialNumber)
        {
            try
            {
                var strTable = "SELECT SerialNumber FROM Win32_BIOS";

                if (OpenTable(strTable))
                {
                    foreach (var mo in _moc)
                    {
                        // Calls ToString on the property value, so a null serial falls into the
                        // catch below.
                        strSerialNumber = mo.Properties[SERIAL_NUMBER].Value.ToString();
                    }
                }
            }
            catch
            {
                // An empty value here is turned into "n/a" by the caller.
                strSerialNumber = string.Empty;
            }
        }

        //open Table for search
        private bool OpenTable(string strQuery)
        {
            var bRet = false;

            try
            {
                // A default ManagementScope targets the local machine's default WMI namespace.
                _scope = new ManagementScope();
                _query = new ObjectQuery(strQuery);
                _seacher = new ManagementObjectSearcher(_scope, _query);
                // Get runs the query. Its results stay in the static field for the calling helper
                // to enumerate.
                _moc = _seacher.Get();

                // The method reports success whenever Get returns a collection, even if that
                // collection is empty.
                if (_moc != null)
                {
                    bRet = true;
                }
            }
            catch
            {
                bRet = false;
            }

            return bRet;
        }
    }
}
