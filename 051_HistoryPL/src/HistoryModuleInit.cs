using System.ComponentModel.Composition;
using HistoryPL.View;
using MiteVelToolkit.App;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.PubSub;

namespace HistoryPL
{
    /// <summary>Opens the history page when another part asks for it (HistoryViewXME "historypage").</summary>
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class HistoryModuleInit : IModuleInit
    {
        private const string HISTORY_EVENT_TARGET = "historypage";

        public bool IsInitialized { get; private set; }

        public void ConfigureLocalization()
        {
        }

        public void Initialize()
        {
            IsInitialized = true;
            CrossModuleCommunication<HistoryViewXME>.Subscribe(ShowHistoryPage, DispatchThread.UI);
        }

        private void ShowHistoryPage(HistoryViewXME xme)
        {
            if (xme != null && string.Equals(xme.EventTarget, HISTORY_EVENT_TARGET, System.StringComparison.OrdinalIgnoreCase))
            {
                IPlugin page = AppCore.ApplicationService.GetInstanceOf<HistoryView>();
                page.NavigateToView();
            }
        }
    }
}
