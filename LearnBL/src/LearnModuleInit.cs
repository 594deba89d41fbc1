/*
 * Registers a module that, in a host process where privilege is not required, listens for
 * command-line messages and acts on each -updatelearninfo switch. That action removes a scheduled
 * task through the imported high-privilege helper. It then reads change entries from the installer
 * log with ParseLearnInstallerLog and applies each entry to the database through
 * SoftwareInformationFactory, choosing insert, update or delete from the entry's Operation string.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.App;
using MiteVelToolkit.HighPrivilegeCommonFunc;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.PubSub;

namespace LearnBL
{
	/// <summary>
	/// The Shared creation policy makes the MEF container hand out one instance. The composition
	/// container fills the two [Import] fields; this class does not set them.
	/// </summary>
	[Export(typeof(IModuleInit)),PartCreationPolicy(CreationPolicy.Shared)]
    public class LearnModuleInit : IModuleInit
    {
        #region Private Data

        private string _dbFilePath = VCPathManager.VCProgramDataPath + "SoftwareInformation.db";
        
        #endregion

        private EventWaitHandle eventHandleNet;

        #region Imported

        [Import]
        private ILocalizationSupport _iLoccalizationSupport;

        #endregion
        [Import]
        private IHighPrivilegeCommonFunc _commonFunc;
        #region Implement IModuleInit

        public void Initialize()
        {
            // IsInitialized is set before the host check, so it is true even in hosts where no
            // subscription is made.
            IsInitialized = true;
            if (AppCore.HostProcess == VCHostProcess.PrivilegeNotRequired)
            {
                // This asks for delivery on DispatchThread.MainThread, so the handler and the
                // database work it starts are requested to run there.
                CrossModuleCommunication<CommandLineParametersXME>.Subscribe(
                    ParseCommandParametersLine, DispatchThread.MainThread);
            }
        }


        public void ConfigureLocalization()
        {
        }
       
        public bool IsInitialized { get; set; }

        #endregion

        #region Private Method

        private void ParseCommandParametersLine(CommandLineParametersXME xme)
        {
            for (int i = 0; i < xme.CommandLineParameters.Length; i++)
            {
                // The invariant lowercase lets -UpdateLearnInfo match whatever the machine locale
                // is. If the switch appears twice, UpdateLearnInfo runs twice.
                string arg = xme.CommandLineParameters[i].ToLowerInvariant();

                switch (arg)
                {
                    case "-updatelearninfo":
                        UpdateLearnInfo();
                        break;
                    default:
                        break;
                }
            }
        }

        private void UpdateLearnInfo()
        {
            // The scheduled task is removed before the log is read, so this happens even when the
            // log holds no entries.
            DeleteTaskscheduler();
            ParseLearnInstallerLog plLog = new ParseLearnInstallerLog();
            SoftwareLearnFile[] learnFiles = null;
            learnFiles = plLog.GetSoftwareLearnFileInfo();
            // The parser returns an empty array when the log is missing or unreadable, so the
            // length check is what skips the database work.
            if (learnFiles != null && learnFiles.Length > 0)
            {
                //Update database
                var factory = new SoftwareInformationFactory();
                foreach (SoftwareLearnFile File in learnFiles)
                {
                    // Operation is compared case-sensitively with the enum member names such as
                    // "Add". A value like "add", or any unknown text, matches none of the three
                    // checks, and the entry is skipped.
                    if (string.Equals(File.Operation, OperationEnum.Add.ToString()))
                    {
                        factory.InsertSoftwareLearnFileInfo(File);
                    }
                    if (string.Equals(File.Operation, OperationEnum.Update.ToString()))
                    {
                        factory.UpdateLearnFileInfo(File);
                    }
                    if (string.Equals(File.Operation, OperationEnum.Delete.ToString()))
                    {
                        factory.DeleteLearnFile(File);
                    }
                }
            }
        }

        /// <summary>
        /// This runs schtasks with /Delete /TN and /F, where /F suppresses the confirmation prompt.
        /// It is skipped when the import was not satisfied. Any exception is swallowed, so
        /// UpdateLearnInfo continues to the log.
        /// </summary>
        public void DeleteTaskscheduler()
        {
            try
            {
                string argments = "/Delete /TN \"Sony Corporation\\PELVOVAN Care\\VCUpdateLearn\" /F";
                if (_commonFunc != null)
                {
                    _commonFunc.ExecuteWinSchtasksExe(argments);
                }
            }
            catch
            {
            }
        }

        #endregion
    }
}
