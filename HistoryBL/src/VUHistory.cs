/*
 * Reads update history from a VUAgentLib COM object and turns it into SoftwareData items. The
 * constructor creates the COM object and leaves the field null if creation throws;
 * GetUpdateHistory then skips the call and returns an empty list. Otherwise the XML string from
 * the COM call is walked one child of the root at a time, and each record's fields are mapped to
 * group, method, error code and install time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using MiteVelToolkit.APIs;
using MiteVel.Utilities.KeyUtilities;

namespace HistoryBL
{
    public class VUHistory
    {
        //VariableDeclaration
        private VUAgentLib.MiteVelObject _objectVUpdate;

        public VUHistory()
        {
            try
            {
                //創建VUAgentLib.MiteVelObject實例
                _objectVUpdate = new VUAgentLib.MiteVelObjectClass();
            }
            catch
            {
                _objectVUpdate = null;
            }
        }

        #region GetUpdateHistory
        /// <summary>
        /// Never throws: failures from the COM call or the parse are swallowed, and the list keeps
        /// any items added before the failure.
        /// </summary>
        public List<SoftwareData> GetUpdateHistory()
        {
            string updateData = string.Empty;
            List<SoftwareData> historyUpdate = new List<SoftwareData>();

            try
            {
                if (_objectVUpdate != null)
                {
                    _objectVUpdate.GetUpdateHistory(out updateData);
                    // The list is filled in place through the ref parameter.
                    AnalysisHistoryXMLStream(updateData, ref historyUpdate);
                }
            }
            catch
            {

            }

            return historyUpdate;
        }

        /// <summary>
        /// Analysis Update History.
        /// </summary>
        /// <param name="historyUpdateData">Update History from VU.</param>
        /// <param name="historyUpdate">Screen binding data.</param>
        private void AnalysisHistoryXMLStream(string historyUpdateData, ref List<SoftwareData> historyUpdate)
        {
            XMLWrapper historyXMLWrapper = new XMLWrapper();

            // If LoadXml reports failure, no items are added and the list stays empty.
            if (historyXMLWrapper.LoadXml(historyUpdateData))
            {
                XMLWrapper node = historyXMLWrapper.GetRoot();

                // Each direct child of the root is one history record; NextSibling returning null
                // ends the loop.
                node = node.FirstChild();

                while (node != null)
                {
                    string updateName = node.GetChildContent("Name");
                    string updateUrl = node.GetChildContent("URL");

                    string updateSummary = node.GetChildContent("Summary");

                    string updateMethod = node.GetChildContent("Method");

                    string updateResult = node.GetChildContent("Result");

                    string updateGroup = node.GetChildContent("Group");

                    node.GetChildContent("Priority");

                    string errorCode = node.GetChildContent("ErrorCode");

                    string updatedTime = node.GetChildContent("UpdateTime");

                    // Defaults to the current time when UpdateTime is missing.
                    DateTime time = DateTime.Now;

                    SoftwareDataGroup groupData = SoftwareDataGroup.A;

                    SoftwareDataMethod methodData = SoftwareDataMethod.Auto;

                    string tempErrorCode = string.Empty;

                    int intErrorCode;

                    // A non-empty ErrorCode must be a decimal integer; otherwise Convert.ToInt32
                    // throws, which ends the whole parse and is swallowed in GetUpdateHistory.
                    if (!string.IsNullOrEmpty(errorCode))
                    {
                        intErrorCode = Convert.ToInt32(errorCode);
                        // Formats as uppercase hex after 0x, e.g. 255 gives 0xFF and -2147024894
                        // gives its two's-complement form 0x80070002.
                        tempErrorCode = "0x" + string.Format("{0:X000}", intErrorCode);

                        // A zero code means no error, so it is shown as empty.
                        if (tempErrorCode.Equals("0x0"))
                        {
                            tempErrorCode = string.Empty;
                        }
                    }

                    Uri updateUri = null;

                    if (!string.IsNullOrEmpty(updateUrl))
                    {
                        // new Uri throws on a relative or malformed URL, which ends the parse like
                        // the other exceptions here.
                        updateUri = new Uri(updateUrl);
                    }

                    DateTime installedDate = DateTime.Now;

                    if (!string.IsNullOrEmpty(updatedTime))
                    {
                        // Parsed with en-US rules whatever the machine culture. A time without
                        // zone information gets Unspecified kind, which ToLocalTime treats as UTC.
                        time = DateTime.Parse(updatedTime,new System.Globalization.CultureInfo("en-US"));
                        installedDate = time.ToLocalTime();
                    }

                    // Records whose Result is 0 or 1 are shown one second later than their parsed
                    // time.
                    if (updateResult == "0" || updateResult == "1")
                    {
                        installedDate = installedDate.AddSeconds(1);
                    }

                    // Any non-empty group other than "new" (case-insensitive) maps to D; an empty
                    // group keeps the default A.
                    if (!string.IsNullOrEmpty(updateGroup))
                    {
                        if (updateGroup.ToLowerInvariant().Equals("new"))
                        {
                            groupData = SoftwareDataGroup.B;
                        }
                        else
                        {
                            groupData = SoftwareDataGroup.D;
                        }
                    }

                    // Codes 0–3, 6 and 7 map to enum values; any other code keeps the Auto
                    // default.
                    if (!string.IsNullOrEmpty(updateMethod))
                    {
                        if (updateMethod.Equals("0"))
                        {
                            methodData = SoftwareDataMethod.Auto;
                        }
                        else if (updateMethod.Equals("1"))
                        {
                            methodData = SoftwareDataMethod.Manual;
                        }
                        else if (updateMethod.Equals("2"))//VU Download
                        {
                            methodData = SoftwareDataMethod.VUpdateDownload;
                        }
                        else if (updateMethod.Equals("3"))//VU Install
                        {
                            methodData = SoftwareDataMethod.VUpdateInstall;
                        }
                        else if (updateMethod.Equals("6"))
                        {
                            methodData = SoftwareDataMethod.LoadData;
                        }
                        else if (updateMethod.Equals("7"))
                        {
                            methodData = SoftwareDataMethod.Pack;
                        }
                    }

                    // Size is fixed to "0", and Status takes the raw Result string unchanged.
                    SoftwareData item = new SoftwareData
                    {
                        Category = HistoryCategory.Software,
                        Group = groupData,
                        Name = updateName,
                        InstalledMethod = methodData,
                        Size = "0",
                        Status = updateResult,
                        ErrorCode = tempErrorCode,
                        Description = updateSummary,
                        LinkText = string.Empty,
                        LinkUrl = updateUri,
                        Installed = installedDate
                    };

                    // Hide bitsjobs show history
                    if (!((updateMethod.Equals("4")) || (updateMethod.Equals("5"))))
                    {
                        historyUpdate.Add(item);
                    }

                    // Advancing comes after the filter, so skipped records still move the loop
                    // forward.
                    node = node.NextSibling();
                }
            }
        }
        #endregion
    }
}
