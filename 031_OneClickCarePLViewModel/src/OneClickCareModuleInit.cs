using System;
using System.ComponentModel.Composition;
using MiteVelToolkit.App;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.PubSub;
using OneClickCarePL.ViewModel;

namespace OneClickCarePL
{
    /// <summary>
    /// Hands one-click care's requests from the other parts to its screen: the tune-up (SystemTuneupXME
    /// "OneClickCare", the troubleshooters' page) and the manual status check (StatusCheckXME "-manualcheck").
    /// </summary>
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class OneClickCareModuleInit : IModuleInit
    {
        private const string ONE_CLICK_CARE_EVENT_TARGET = "OneClickCare";
        private const string MANUAL_CHECK_EVENT_TARGET = "-manualcheck";

        public bool IsInitialized { get; private set; }

        public void ConfigureLocalization()
        {
        }

        public void Initialize()
        {
            IsInitialized = true;
            CrossModuleCommunication<SystemTuneupXME>.Subscribe(SystemTuneup, DispatchThread.UI);
            CrossModuleCommunication<StatusCheckXME>.Subscribe(StatusCheck, DispatchThread.UI);
        }

        private static void SystemTuneup(SystemTuneupXME xme)
        {
            if (string.Equals(xme.EventTarget, ONE_CLICK_CARE_EVENT_TARGET, StringComparison.OrdinalIgnoreCase))
            {
                AppCore.ApplicationService.GetInstanceOf<OCCViewModel>().BeginSystemTuneup(xme);
            }
        }

        private static void StatusCheck(StatusCheckXME xme)
        {
            if (string.Equals(xme.EventTarget, MANUAL_CHECK_EVENT_TARGET, StringComparison.OrdinalIgnoreCase))
            {
                AppCore.ApplicationService.GetInstanceOf<OCCViewModel>().StatusCheck();
            }
        }
    }
}
