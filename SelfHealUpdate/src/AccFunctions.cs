/*
 * Helpers used by the update window. renderWithSoftware switches a WPF window to software-only
 * rendering when a caller flag asks for it or when an installed video controller's PNP device ID
 * contains one of the IDs in an encrypted graphics file. ParseConfigurationFile and
 * IsAutoInstallUpdate scan XML setting files under the program data Config folder for elements
 * that carry a boolean value attribute; the metrics flag is kept in a field and read through
 * EnablePerfMetricsCollection. ShowTaskDialog builds a task dialog from a button bit mask.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml;
using Microsoft.WindowsAPICodePack.Dialogs;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;

namespace SelfHealUpdate
{
    class AccFunctions
    {

        //Config file directory
        private string _metricsConfigFile = Path.Combine(VCPathManager.VCProgramDataPath, @"Config\MetricsSetting.config");
        private string _updateConfigFile = VCPathManager.VCProgramDataPath + @"Config\UpdateSetting.config";

        //metrics node
        private const string METRICS_CONFIGURATION_FILE_NAME = "Config\\MetricsSetting.config";
        /// <summary>
        /// Element matched in the metrics file; its value attribute holds the boolean.
        /// </summary>
        private const string METRICS_SETTING_NODE_NAME = "EnableMetricsCollect";

        //update node
        private const string UPDATE_CONFIGURATION_FILE_NAME = "Config\\UpdateSetting.config";
        private const string UPDATE_SETTING_NODE_NAME = "SoftwareUpdateSetting";
        /// <summary>
        /// Elements matched in the update settings file, each with its boolean in the value
        /// attribute.
        /// </summary>
        private const string AUTO_INSTALL_UPDATES = "AutoInstallUpdates";
        private const string AUTO_INSTALL_ONLY_CRITICAL_UPDATES = "AutoInstallOnlyCriticalUpdates";
        private const string ENABLE_SELF_UPDATE = "EnableSelfUpdate";

        //metics setting
        private bool _enablePerfMetricsCollection;

        /// <summary>
        /// Attribute read from each matched element; when it is missing the setting counts as
        /// false.
        /// </summary>
        private const string VAULE = "value";

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hPos, int x, int y, int cx, int cy, uint nflags);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr inthWndNewParent);

        /// <summary>
        /// judgementValue must be null or a boxed bool. False returns false at once, true forces
        /// software rendering, and null falls through to the video card check. Any other type
        /// throws before the try and reaches the caller. Window1 stores the result back into the
        /// property it passed in, so a later call gets true or false and skips the WMI query.
        /// </summary>
        public bool renderWithSoftware(object thisObj, object judgementValue)
        {
            bool isRender = false;


            if (judgementValue != null)
            {
                //if didn't disabled
                if (!(bool)judgementValue)
                {
                    return isRender;
                }
                else if ((bool)judgementValue)
                {
                    isRender = true;
                }

            }

            try
            {
                if (!isRender)
                {
                    string fileAccPath = VCPathManager.GraphicUpdateFilePath;
                    List<string> listVideoCardIds = new List<string>();
                    string encryptData = string.Empty;
                    if (File.Exists(fileAccPath))
                    {
                        // An empty result leaves the ID list empty, so hardware rendering stays.
                        encryptData = Aes.GetDecryptedContent(fileAccPath);
                        if (encryptData != string.Empty)
                        {
                            //xml
                            XmlDocument doc = new XmlDocument();
                            // With no resolver, external DTDs and entities in the decrypted text
                            // are not fetched.
                            doc.XmlResolver = null;
                            doc.LoadXml(encryptData);
                            string sss = doc.InnerXml;

                            // Every id element adds its text, at any depth; duplicates are kept.
                            XmlNodeList nodeList = doc.GetElementsByTagName("id");
                            foreach (XmlNode node in nodeList)
                            {
                                listVideoCardIds.Add(node.InnerText.ToString());
                            }
                        }
                    }

                    // The WMI query is rerun for each ID. A match is a case-sensitive substring
                    // test: ID "ABC" matches device ID "X\ABC&1". A null PNPDeviceID throws, and
                    // the catch then returns isRender as it stood without changing the render
                    // mode.
                    foreach (string id in listVideoCardIds)
                    {
                        ManagementScope oMs = new ManagementScope(@"\\.\root\cimv2");
                        ObjectQuery oQuery = new ObjectQuery("select PNPDeviceID from win32_videocontroller");
                        ManagementObjectSearcher oMOS = new ManagementObjectSearcher(oMs, oQuery);
                        ManagementObjectCollection oReturnCollection = oMOS.Get();
                        foreach (ManagementObject oReturn in oReturnCollection)
                        {
                            if (oReturn["PNPDeviceID"].ToString().Contains(id))
                            {
                                isRender = true;
                            }
                        }
                    }
                }

                if (isRender)
                {
                    // thisObj must be a Visual hosted in an HwndSource. Otherwise the next line
                    // throws, and the catch returns true with the render mode unchanged.
                    System.Windows.Interop.HwndSource _HwndSoursec = PresentationSource.FromVisual(thisObj as System.Windows.Media.Visual) as System.Windows.Interop.HwndSource;
                    System.Windows.Interop.HwndTarget hwndTarget = _HwndSoursec.CompositionTarget;
                    hwndTarget.RenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;

                }

            }
            catch (Exception) { }

            return isRender;
        }


        /// <summary>
        /// Each EnableMetricsCollect element overwrites the field, so the last one wins. A value
        /// that bool.Parse rejects, such as "yes", is dropped by the inner catch and the earlier
        /// value stays. A missing file or unreadable XML leaves the field unchanged.
        /// </summary>
        public void ParseConfigurationFile()
        {
            try
            {
                //check if file exists
                if (File.Exists(_metricsConfigFile))
                {
                    StreamReader configReader = new StreamReader(_metricsConfigFile);
                    XmlReader reader = XmlReader.Create(configReader);

                    while (reader.Read())
                    {
                        if (reader.NodeType != XmlNodeType.Element)
                            continue;

                        try
                        {
                            if (reader.Name == METRICS_SETTING_NODE_NAME)
                            {
                                string value = reader[VAULE];
                                if (value == null)
                                {
                                    value = false.ToString();
                                }
                                // bool.Parse accepts True or False in any case, with surrounding
                                // white space.
                                bool bRet = bool.Parse(value);
                                _enablePerfMetricsCollection = bRet;
                            }
                        }
                        catch { }
                    }

                    configReader.Close();
                    reader.Close();
                }
            }
            catch { }

            return;
        }

        /// <summary>
        /// False until ParseConfigurationFile has found a true setting.
        /// </summary>
        public bool EnablePerfMetricsCollection
        {
            get { return _enablePerfMetricsCollection; }
        }

        /// <summary>
        /// The ref arguments act as defaults and are kept when the file or an element is absent;
        /// DoSelfInSilence passes true and false. An element without a value attribute sets its
        /// flag to false, and the last occurrence wins. There is no outer try, so a file that
        /// cannot be opened or malformed XML throws to the caller.
        /// </summary>
        public void IsAutoInstallUpdate(ref bool enableAutoUpdate, ref bool criticalUpdatesOnly)
        {
            
            //check if file exists
            if (File.Exists(_updateConfigFile))
            {
                StreamReader configReader = new StreamReader(_updateConfigFile);
                XmlReader reader = XmlReader.Create(configReader);

                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.Element)
                        continue;

                    try
                    {
                        if (reader.Name == AUTO_INSTALL_UPDATES)
                        {
                            string value = reader[VAULE];
                            if (value == null)
                            {
                                value = false.ToString();
                            }
                            bool bRet = bool.Parse(value);
                            enableAutoUpdate = bRet;
                        }
                        if (reader.Name == AUTO_INSTALL_ONLY_CRITICAL_UPDATES)
                        {
                            string value = reader[VAULE];
                            if (value == null)
                            {
                                value = false.ToString();
                            }
                            bool bRet = bool.Parse(value);
                            criticalUpdatesOnly = bRet;
                        }
                        if (reader.Name == ENABLE_SELF_UPDATE)
                        {
                            string value = reader[VAULE];
                            if (value == null)
                            {
                                value = false.ToString();
                            }

                        }
                    }
                    catch { }
                }

                configReader.Close();
                reader.Close();
            }

        }


        /// <summary>
        /// Each bit adds one standard button: 1 Ok, 2 Yes, 4 No, 8 Cancel, 16 Retry, 32 Close.
        /// Other bits are ignored, so 6 gives Yes and No and 0 gives none. Show blocks until the
        /// dialog closes and returns the choice.
        /// </summary>
        public static TaskDialogResult ShowTaskDialog(string caption,
           string content, string instruction, int buttonSet, TaskDialogStandardIcon icon, IntPtr parentWindowHandler)
        {

            TaskDialog taskDialogWindow = new TaskDialog();

            TaskDialogStandardButtons taskDialogbuttonSet = 0;
            if ((buttonSet & 1) == 1)
                taskDialogbuttonSet = taskDialogbuttonSet | TaskDialogStandardButtons.Ok;
            if ((buttonSet & 8) == 8)
                taskDialogbuttonSet = taskDialogbuttonSet | TaskDialogStandardButtons.Cancel;
            if ((buttonSet & 2) == 2)
                taskDialogbuttonSet = taskDialogbuttonSet | TaskDialogStandardButtons.Yes;
            if ((buttonSet & 4) == 4)
                taskDialogbuttonSet = taskDialogbuttonSet | TaskDialogStandardButtons.No;
            if ((buttonSet & 32) == 32)
                taskDialogbuttonSet = taskDialogbuttonSet | TaskDialogStandardButtons.Close;
            if ((buttonSet & 16) == 16)
                taskDialogbuttonSet = taskDialogbuttonSet | TaskDialogStandardButtons.Retry;

            taskDialogWindow.Icon = icon;
            taskDialogWindow.StandardButtons = taskDialogbuttonSet;
            taskDialogWindow.InstructionText = instruction;
            taskDialogWindow.Caption = caption;
            taskDialogWindow.Text = content;
            taskDialogWindow.OwnerWindowHandle = parentWindowHandler;

            return taskDialogWindow.Show();
        }

    }
}
