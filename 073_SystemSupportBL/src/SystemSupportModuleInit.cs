/*
 * Registers the module and writes the version report when a -versionsave command-line switch
 * arrives. Initialize subscribes ParseCommandLine to command-line messages on the UI thread and
 * resets the IsPublished flag that limits the report to one run.
 */
using System;
using System.ComponentModel.Composition;

using MiteVelToolkit;
using MiteVelToolkit.PubSub;
using MiteVelToolkit.Plugins;

using cf = MiteVelToolkit.App.CrossModuleCommunication<MiteVelToolkit.PubSub.CommandLineParametersXME>;

namespace SystemSupportBL
{
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SystemSupportModuleInit : IModuleInit
    {
        public void Initialize()
        {
            IsInitialized = true;
            IsPublished = false;

            cf.Subscribe(ParseCommandLine, MiteVelToolkit.App.DispatchThread.UIThread);
        }

        public void ConfigureLocalization()
        {
        }

        public bool IsInitialized
        {
            get { return m_bIsInitialized; }
            set { m_bIsInitialized = value; }
        }

        public bool IsPublished
        {
            get { return m_bIsPublished; }
            set { m_bIsPublished = value; }
        }

        #region private methods

        private void ParseCommandLine(CommandLineParametersXME xme)
        {
            for (int i = 0; i < xme.CommandLineParameters.Length; i++)
            {
                string strCommandLineParameter = xme.CommandLineParameters[i];

                // Matching is case-insensitive, so -VersionSave also works; every other argument
                // is ignored.
                switch (strCommandLineParameter.ToLowerInvariant())
                {
                    case "-versionsave":

                        // Runs only in the application shell host and only the first time.
                        // IsPublished is set before the save, so repeated switches are skipped
                        // even if the save fails. The new instance is not composed by MEF, and the
                        // save's result is discarded.
                        if (MiteVelToolkit.App.AppCore.HostProcess == MiteVelToolkit.App.VCHostProcess.ApplicationShell
                            && !IsPublished)
                        {
                            IsPublished = true;
                            SystemInformationBL systemInformationBL = new SystemInformationBL();
                            systemInformationBL.SaveAssemblyVersions();
                        }

                        break;
                    default:
                        {
                            break;
                        }
                }
            }
        }

        #endregion

        #region Private members

        private bool m_bIsInitialized;
        private bool m_bIsPublished;

        #endregion
    }
}
