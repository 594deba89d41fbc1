using System.Windows.Input;
using MiteVelToolkit.App.AppCore;
using MiteVelToolkit.BaseClasses;
using OneClickCareAPI;
using PELVOVANIntegrations.Tools;

namespace OneClickCarePL.ViewModel
{
    /// <summary>An item of a tile as its list shows it: the item and its "fix this" command.</summary>
    public class OCCItemWithCommand : BaseViewModel
    {
        private OCCItem _occItem;

        public OCCItem OccItem
        {
            get { return _occItem; }
            set
            {
                _occItem = value;
                OnPropertyChanged("OccItem");
            }
        }

        public ICommand FixThisCommand { get; set; }

        /// <summary>
        /// The licence of the premium tools the item opens: as last read, or read again (refresh). Without
        /// the licence service there is no licence.
        /// </summary>
        public IoloLicenseStatus GetIoloLicenseStatus(bool refresh)
        {
            var iolo = AppCore.ApplicationService.GetInstanceOf<IIoloCommon>();
            if (iolo == null)
            {
                return IoloLicenseStatus.NotFound;
            }
            if (!refresh)
            {
                return iolo.IoloStatus;
            }
            IoloLicenseStatus status;
            int daysRemaining;
            string email, key;
            iolo.RefreshLicenseStatus(out status, out daysRemaining, out email, out key, true);
            return status;
        }
    }

    /// <summary>The tile a page of one-click care shows.</summary>
    public enum StatusType
    {
        Performance,
        Security,
        SystemSettings
    }

    /// <summary>The help topics of the items.</summary>
    public static class HelpTopic
    {
        /// <summary>
        /// The help's topic number for an item's help topic. The table of topics is not part of this
        /// source, so every item opens the help at its contents (0).
        /// </summary>
        public static int GetHelpIndex(StatusType tile, string helpTopic)
        {
            return 0;
        }
    }
}
