/*
 * Plugs into the host as a module that, once initialised, listens for command-line messages and
 * acts on three switches only when running inside the NorlaLia host process. "-versionsave" writes
 * the assembly version list through a new SystemInformationBL, at most once after each Initialize
 * because IsPublished guards it. "-checksysteminfo" and "-getsysteminfo" save the system
 * information XML through the instance from AppCore, and the latter also registers the recurring
 * scheduled task.
 */
namespace SystemSupportBL
{
    using System.ComponentModel.Composition;
    using MiteVel.Utilities.KeyUtilities;
    using MiteVel.Utilities.VCUtilities;
    using MiteVelToolkit.App;
    using MiteVelToolkit.HighPrivilegeCommonFunc;
    using MiteVelToolkit.PubSub;
    using MiteVelToolkit.Plugins;

    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SystemSupportModuleInit : IModuleInit
    {
        #region IModuleInit Impl

        public void Initialize()
        {
            // IsPublished is reset here, so "-versionsave" can run again after each Initialize.
            this.IsInitialized = true;

            this.IsPublished = false;

            // ParseCommandLine then runs for each CommandLineParametersXME message delivered to
            // this subscriber.
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(ParseCommandLine);
        }

        public void ConfigureLocalization()
        {

        }

        public bool IsInitialized
        {
            get;
            set;
        }

        public bool IsPublished
        {
            get;
            set;
        }
        #endregion

        #region PRIVATE

        private void ParseCommandLine(CommandLineParametersXME xme)
        {
            // Switches are matched case-insensitively, and each entry is handled in array order,
            // so repeated switches run repeatedly except "-versionsave".
            for (int i = 0; i < xme.CommandLineParameters.Length; i++)
            {
                string currentParam = xme.CommandLineParameters[i];

                switch (currentParam.ToLowerInvariant())
                {
                    case "-versionsave":
                        {

                            if (AppCore.HostProcess == VCHostProcess.NorlaLia && !IsPublished)
                            {
                                // Set before the work, so a later "-versionsave" is ignored even
                                // if saving fails.
                                this.IsPublished = true;

                                // Created with new, so MEF does not fill its import;
                                // SaveAssemblyVersions does not use the helper.
                                SystemInformationBL systemInformation = new SystemInformationBL();

                                systemInformation.SaveAssemblyVersions();
                            }
                        }
                        break;

                    case "-checksysteminfo":
                        {
                            if (AppCore.HostProcess == VCHostProcess.NorlaLia)
                            {
                                // Blanking the entry in the message's array hides the switch from
                                // anything that reads the same array afterwards; "-versionsave" is
                                // left in place.
                                xme.CommandLineParameters[i] = "";

                                SystemInformationBL systemInformation = AppCore.ApplicationService.GetInstanceOf<SystemInformationBL>();
                                systemInformation.SaveSystemInformationFile();
                            }
                        }
                        break;

                    case "-getsysteminfo":
                        {
                            if (AppCore.HostProcess == VCHostProcess.NorlaLia)
                            {
                                xme.CommandLineParameters[i] = "";

                                SystemInformationBL systemInformation = AppCore.ApplicationService.GetInstanceOf<SystemInformationBL>();
                                systemInformation.SaveSystemInformationFile();
                                // SaveSystemInformationFile runs first and resolves the helper
                                // when the import is empty, which CreateTaskScheduler needs to run
                                // schtasks.
                                systemInformation.CreateTaskScheduler();
                            }
                        }
                        break;

                    default:

                        break;
                }
            }
        }
        #endregion
    }
}
