using System;
using System.ComponentModel.Composition;
using System.Resources;
using HistoryAPI;
using MiteVelToolkit.APIs;
using MiteVelToolkit.App;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.PubSub;

namespace HistoryBL
{
    /// <summary>
    /// Keeps the history up to date: a self-heal result (SoftwareDataXME) is added to the self-heal
    /// file, and "-historychanged N" reads the entries of category N again (0 the self-heal and
    /// update history, 1 the one-click-care reports, 2 the disk reports). The history is shown by
    /// the UI, so it changes on the UI thread.
    /// </summary>
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class HistoryBLModuleInit : IModuleInit
    {
        private const string HISTORY_CHANGED = "-historychanged";

        [Import]
        private UpdateHistory _updateHistory;

        public bool IsInitialized { get; private set; }

        [Import]
        private ILocalizationService _localizationService;

        /// <summary>The history's texts: the names of its entries and their links.</summary>
        public void ConfigureLocalization()
        {
            _localizationService.AssignResourcesForPlugin("HistoryBL", new ResourceManager("HistoryBL.Properties.Resources", typeof(UpdateHistory).Assembly));
        }

        public void Initialize()
        {
            IsInitialized = true;
            CrossModuleCommunication<SoftwareDataXME>.Subscribe(_updateHistory.AddDataToHistory, DispatchThread.Background);
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(ParseCommandLine, DispatchThread.UI);
        }

        private void ParseCommandLine(CommandLineParametersXME xme)
        {
            string[] parameters = xme.CommandLineParameters ?? new string[0];
            for (int i = 0; i + 1 < parameters.Length; i++)
            {
                int category;
                if (string.Equals(parameters[i], HISTORY_CHANGED, StringComparison.OrdinalIgnoreCase) && int.TryParse(parameters[i + 1], out category))
                {
                    _updateHistory.OnHistoryChanged(new HistoryChangedEventArgs { Type = (HistoryCategory)category });
                }
            }
        }
    }
}
