using System;

using NetworkDiagnosticsBL.Entities;    //For the enum variable
using System.ServiceProcess;
using System.Management;

namespace NetworkDiagnosticsBL
{
    class ServiceOperation
    {
        /// <summary>
        /// Order must match ServiceStartupType, since the enum value is used as the index; these
        /// strings are also the exact StartMode names WMI reads and accepts.
        /// </summary>
        static string[] StartupTypeName = { "Automatic", "Manual", "Disabled" };

        public static bool StartDHCPService()
        {
            bool success = false;
            string dhcpServiceName;

            try
            {
                // Service key name, not the display name.
                dhcpServiceName = "Dhcp";

                //If the service is disabled
                if (GetStartupType(dhcpServiceName) == StartupTypeName[(int)ServiceStartupType.Disabled])
                {
                    //Set the startup type to Automatic
                    if (!SetStartupType(dhcpServiceName, ServiceStartupType.Automatic))
                        return success;
                }

                //Check if the service is running or not. If not, then start the service
                if (!IsServiceRunning(dhcpServiceName))
                {
                    //Status is not running, start the service
                    success = StartService(dhcpServiceName);
                }
                else
                {
                    // Already running counts as success without touching the service.
                    success = true;
                }
            }
            catch
            {
            }

            return success;
        }

        public static bool StartDNSService()
        {
            bool success = false;
            string dnsServiceName;

            try
            {
                // Service key name for the DNS Client service.
                dnsServiceName = "Dnscache";

                //If the service is disabled
                if (GetStartupType(dnsServiceName) == StartupTypeName[(int)ServiceStartupType.Disabled])
                {
                    //Set the startup type to Automatic
                    if (!SetStartupType(dnsServiceName, ServiceStartupType.Automatic))
                        return success;
                }

                //Check if the service is running or not. If not, then start the service
                if (!IsServiceRunning(dnsServiceName))
                {
                    //Status is not running, start the service
                    success = StartService(dnsServiceName);
                }
                else
                {
                    success = true;
                }
            }
            catch
            {
            }
            return success;
        }

        /// <summary>
        /// Method to check whether a service is running or not
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public static bool IsServiceRunning(string serviceName)
        {
            bool isServiceRunning = false;
            ServiceController controller = new ServiceController(serviceName);
            try
            {
                // StartPending, Paused and other states all count as not running, and a missing
                // service or access failure also yields false.
                if (ServiceControllerStatus.Running == controller.Status)
                    isServiceRunning = true;
            }
            catch
            {
            }
            return isServiceRunning;
        }

        /// <summary>
        /// Method to start a service
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public static bool StartService(string serviceName)
        {
            bool success = false;
            
            ServiceController controller = new ServiceController(serviceName);
            try
            {
                //Check the status of the service
                if (ServiceControllerStatus.Stopped == controller.Status)
                {
                    // Only a Stopped service is started; any other state, such as StartPending or
                    // Paused, returns false even if it would reach Running.
                    controller.Start();
                    //Wait until the service runs, bounded by the service control manager's default 30 second start timeout
                    controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));

                    //Update the information
                    controller.Refresh();
                    success = true;
                }
            }
            catch
            {
            }
            return success;
        }

        /// <summary>
        /// Method to get the starup type of a service
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public static string GetStartupType(string serviceName)
        {
            // Stays empty on null name or any WMI failure, which never equals "Disabled", so
            // callers then skip the startup-type change.
            string startupType = string.Empty;

            try
            {
                if (serviceName != null)
                {
                    //Using WMI
                    string wqlServiceName = "Win32_Service.Name='" + EscapeKeyValue(serviceName) + "'";
                    ManagementPath managePath = new ManagementPath(wqlServiceName);
                    ManagementObject manageService = new ManagementObject(managePath);

                    // StartMode is read from WMI as a string, for example "Auto", so compare it
                    // against StartupTypeName rather than the enum.
                    startupType = manageService["StartMode"].ToString();
                }
            }
            catch
            {
            }
            return startupType;
        }

        /// <summary>
        /// Method to set the startup type of a service
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public static bool SetStartupType(string serviceName, ServiceStartupType startupType)
        {
            bool success = false;

            try
            {
                if (serviceName != null)
                {
                    //Using WMI
                    string wqlServiceName = "Win32_Service.Name='" + EscapeKeyValue(serviceName) + "'";
                    ManagementPath managePath = new ManagementPath(wqlServiceName);
                    ManagementObject manageService = new ManagementObject(managePath);

                    object[] parameter = new object[1];

                    // Maps the enum to the StartMode string ChangeStartMode expects, e.g.
                    // Automatic gives "Automatic".
                    parameter[0] = StartupTypeName[(int)startupType];

                    //Invoke the method. The method return is 0 for successful, non-zero for failed
                    object result = manageService.InvokeMethod("ChangeStartMode", parameter);

                    // ChangeStartMode returns 0 on success; any other code, or an exception,
                    // leaves success false.
                    if (0 == Convert.ToInt32(result))
                        success = true;
                }
            }
            catch
            {
            }
            return success;
        }

        //Escape a value placed inside a quoted WMI object path key
        private static string EscapeKeyValue(string value)
        {
            // Backslashes are doubled before quotes are escaped; the other order would double the
            // backslash added for each quote, e.g. a'b must become a\'b, not a\\'b.
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}
