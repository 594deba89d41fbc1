/*
 * Carries one plug-in's update progress (EPID, download amount, size and speed, current and
 * previous state, and a checked flag) from the process that reports it to the process that shows
 * it. Outside the host process named in the constructor, every instance owns a WCF proxy: each
 * getter reads through it, and each setter forwards to it, rebuilding a closed or faulted channel
 * first and logging any exception instead of throwing. Inside that host, setters store the value
 * in the shared exported instance and, when the EPID matched an entry, also copy it onto that
 * entry in UpdateSoftwareManager's list. EPID must be set first, because it resolves the list
 * position that every later setter writes to. Setting CurrentState to a running state also marks
 * an automatic update as checked.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ServiceModel;
using ManageMyUpdateAPI;
using ManageMyUpdateAPI.CrossProcessCommunication;
using MiteVelToolkit.App;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Logger;
using ManageMyUpdateAPI.DataContract;

namespace ManageMyUpdateBL
{
    /// <summary>
    /// Two kinds of instance exist. The MEF-composed shared instance has _localizationService
    /// imported and stores the values. A WCF-created session instance has no imports, so its
    /// setters store the values in the shared exported instance instead; each instance keeps the
    /// item of its own EPID, so sessions reporting at once do not write into each other's items.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IUpdateStatusContract))]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Reentrant, IncludeExceptionDetailInFaults = true)]
    public class UpdateStatusData : IUpdateStatusContract
    {
        /// <summary>
        /// Backing fields read by the getters only when there is no proxy. In the host process, the
        /// shared instance's copies hold the last value any session wrote.
        /// </summary>
        private double _downloadAmount;
        private double _downloadSize;
        private double _downloadSpeed;

        /// <summary>
        /// Filled only when MEF composes the instance, so a session instance built by WCF leaves it
        /// null. In this class it is never called, only tested for null to tell the shared instance
        /// from a session instance.
        /// </summary>
        [Import]
        private ILocalizationService _localizationService;

        /// <summary>
        /// Set only on the no-proxy side. The EPID getter returns it there.
        /// </summary>
        private string _epid;
        /// <summary>
        /// -1 means no UpdateSoftware entry matched the EPID. While it is -1, setters do not mirror
        /// values into the manager's list.
        /// </summary>
        private int _itemIndex = -1;
        /// <summary>
        /// Plain stores for CurrentState and PreviouState. Setting one does not change the other.
        /// </summary>
        private SoftwareUpdateState _state;
        private SoftwareUpdateState _prevState;
        /// <summary>
        /// Holds only what the CheckedUpdate setter stores. The automatic flagging in CurrentState
        /// writes to the list item, not to this field.
        /// </summary>
        private bool _checkedUpdate;
        /// <summary>
        /// States counted as an update in progress. Reaching any of them marks an automatic update
        /// as checked.
        /// </summary>
        readonly SoftwareUpdateState[] _runningStates = { SoftwareUpdateState.DOWNLOADING, SoftwareUpdateState.SELFHEAL_DOWNLOADING, SoftwareUpdateState.VERIFYING, SoftwareUpdateState.INSTALLING, SoftwareUpdateState.WAITING};
        /// <summary>
        /// Non-null exactly when the constructor ran outside the host process. It is only ever
        /// replaced, never cleared, so an instance keeps the same mode for its whole life.
        /// </summary>
        private UpdateStatusVCProxy _proxy;

        public OperationContext Context;

        /// <summary>
        /// Contructor
        /// </summary>
        public UpdateStatusData()
        {
            // The host check runs once, here. Every property later chooses between forwarding and
            // storing locally by testing _proxy for null.
            if (AppCore.HostProcess != VCHostProcess.PELVOVANUpdate)
            {
                _proxy = new UpdateStatusVCProxy();
            }
        }

        /// <summary>
        /// EPID of plugin, this property will be set first, then others will be set after.
        /// </summary>
        public string EPID
        {
            get
            {
                // Getters do not catch. A pipe failure while reading surfaces as an exception to
                // the caller.
                if (_proxy != null)
                {
                    return _proxy.EPID;
                }
                else
                {
                    return _epid;
                }
            }
            set
            {
                // EPID must be set before the other properties. It resolves _itemIndex, which
                // every later setter uses to find the item to update.
                if (_proxy == null)
                {
                    // The composed instance stores the value itself. A session instance writes it
                    // into the shared instance fetched from the application service, and the cast
                    // assumes that exported contract instance is this class.
                    if (_localizationService != null)
                    {
                        _epid = value;
                    }
                    else
                    {
                        ((UpdateStatusData)AppCore.ApplicationService.GetInstanceOf<IUpdateStatusContract>())._epid = value;
                    }
                    // The manager is fetched on each EPID set, so the index reflects the list as
                    // it is at that moment.
                    UpdateSoftwareManager manager = AppCore.ApplicationService.GetInstanceOf<UpdateSoftwareManager>();
                    // The index is looked up from the EPID on every EPID set. An unknown or null EPID
                    // gives -1.
                    _itemIndex = GetUpdateByEPID(value, manager.UpdateSoftware);
                }
                else
                {
                    try
                    {
                        // A closed, closing or faulted channel cannot carry calls, so it is
                        // aborted rather than closed, because closing a faulted WCF channel
                        // throws. A new proxy then takes its place.
                        if (this.ProxyIsBroken())
                        {
                            _proxy.Abort();
                            _proxy = new UpdateStatusVCProxy();
                        }
                        // Only this value goes through a replacement proxy. Values sent earlier on
                        // the old channel are not sent again.
                        _proxy.EPID = value;
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged and swallowed, so the caller never learns that
                        // the value was lost.
                        ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                        logger.Log("PELVOVAN Update UpdateStatusData: " + ex.Message, Category.Exception, Priority.High);
                    }
                }
            }
        }

        /// <summary>
        /// Downloaded amount
        /// </summary>
        public double DownloadAmount
        {
            get
            {
                if (_proxy != null)
                {
                    return _proxy.DownloadAmount;
                }
                else
                {
                    return _downloadAmount;
                }
            }
            set
            {
                if (_proxy == null)
                {
                    if (_localizationService != null)
                    {
                        // Same split as in EPID: the composed instance keeps the value, while a
                        // session instance writes to the shared one.
                        _downloadAmount = value;
                    }
                    else
                    {
                        ((UpdateStatusData)AppCore.ApplicationService.GetInstanceOf<IUpdateStatusContract>())._downloadAmount = value;
                    }
                    // Mirrors the stored value into the matching manager item only when the
                    // preceding EPID set found one.
                    if (_itemIndex != -1)
                    {
                        // The index is not looked up again here. It is only right while the
                        // manager's list keeps the order it had when EPID was set.
                        AppCore.ApplicationService.GetInstanceOf<UpdateSoftwareManager>().UpdateSoftware[_itemIndex].Status.DownloadAmount = value;
                    }
                }
                else
                {
                    try
                    {
                        if (this.ProxyIsBroken())
                        {
                            _proxy.Abort();
                            _proxy = new UpdateStatusVCProxy();
                        }
                        // Forwarded as is. No conversion or range check is done on either side of
                        // the proxy in this class.
                        _proxy.DownloadAmount = value;
                    }
                    catch (Exception ex)
                    {
                        ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                        logger.Log("PELVOVAN Update UpdateStatusData: " + ex.Message, Category.Exception, Priority.High);
                    }
                }
            }
        }

        /// <summary>
        /// Download size
        /// </summary>
        public double DownloadSize
        {
            get
            {
                if (_proxy != null)
                {
                    return _proxy.DownloadSize;
                }
                else
                {
                    return _downloadSize;
                }
            }
            set
            {
                if (_proxy == null)
                {
                    if (_localizationService != null)
                    {
                        // DownloadSize follows the same store-then-mirror steps as DownloadAmount.
                        // Only the target field differs.
                        _downloadSize = value;
                    }
                    else
                    {
                        ((UpdateStatusData)AppCore.ApplicationService.GetInstanceOf<IUpdateStatusContract>())._downloadSize = value;
                    }
                    if (_itemIndex != -1)
                    {
                        // Copied onto the item's Status, next to the amount, so the manager's
                        // entry holds both values.
                        AppCore.ApplicationService.GetInstanceOf<UpdateSoftwareManager>().UpdateSoftware[_itemIndex].Status.DownloadSize = value;
                    }
                }
                else
                {
                    try
                    {
                        if (this.ProxyIsBroken())
                        {
                            _proxy.Abort();
                            _proxy = new UpdateStatusVCProxy();
                        }
                        _proxy.DownloadSize = value;
                    }
                    catch (Exception ex)
                    {
                        ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                        logger.Log("PELVOVAN Update UpdateStatusData: " + ex.Message, Category.Exception, Priority.High);
                    }
                }
            }
        }

        /// <summary>
        /// Download speed
        /// </summary>
        public double DownloadSpeed
        {
            get
            {
                if (_proxy != null)
                {
                    return _proxy.DownloadSpeed;
                }
                else
                {
                    return _downloadSpeed;
                }
            }
            set
            {
                if (_proxy == null)
                {
                    if (_localizationService != null)
                    {
                        // Speed is stored as given. Neither this class nor the item derives it
                        // from amount and size.
                        _downloadSpeed = value;
                    }
                    else
                    {
                        ((UpdateStatusData)AppCore.ApplicationService.GetInstanceOf<IUpdateStatusContract>())._downloadSpeed = value;
                    }
                    if (_itemIndex != -1)
                    {
                        // Like the other mirrors, this is skipped while _itemIndex is -1, so an
                        // unmatched EPID still updates the stored field but no list entry.
                        AppCore.ApplicationService.GetInstanceOf<UpdateSoftwareManager>().UpdateSoftware[_itemIndex].Status.DownloadSpeed = value;
                    }
                }
                else
                {
                    try
                    {
                        if (this.ProxyIsBroken())
                        {
                            _proxy.Abort();
                            _proxy = new UpdateStatusVCProxy();
                        }
                        _proxy.DownloadSpeed = value;
                    }
                    catch (Exception ex)
                    {
                        ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                        logger.Log("PELVOVAN Update UpdateStatusData: " + ex.Message, Category.Exception, Priority.High);
                    }
                }
            }
        }

        /// <summary>
        /// Current state
        /// </summary>
        public SoftwareUpdateState CurrentState
        {
            get
            {
                if (_proxy != null)
                {
                    return _proxy.CurrentState;
                }
                else
                {
                    return _state;
                }
            }
            set
            {
                if (_proxy == null)
                {
                    if (_localizationService != null)
                    {
                        _state = value;
                    }
                    else
                    {
                        ((UpdateStatusData)AppCore.ApplicationService.GetInstanceOf<IUpdateStatusContract>())._state = value;
                    }

                    if (_itemIndex != -1)
                    {
                        // The manager and the item are fetched once and reused for both the state
                        // write and the flag test below.
                        UpdateSoftwareManager temp = AppCore.ApplicationService.GetInstanceOf<UpdateSoftwareManager>();
                        UpdateSoftwareItem downloadUpdate = temp.UpdateSoftware[_itemIndex];

                        // The item's state is written before the running-state test, because the
                        // test reads it back from the item.
                        downloadUpdate.Status.State = value;

                        // Only items that are not yet checked, not a single install and not a
                        // manual update are flagged. Single and manual installs keep CheckedUpdate
                        // as it was.
                        if (_runningStates.Contains(downloadUpdate.Status.State) && (!downloadUpdate.CheckedUpdate && !downloadUpdate.SingleInstall && !downloadUpdate.IsManualUpdate))
                        {
                            // Example: an automatic entry has CheckedUpdate false, SingleInstall
                            // false and IsManualUpdate false. Setting VERIFYING makes the test
                            // true and sets the flag. A later state outside the array leaves it
                            // true, because this setter never clears it.
                            downloadUpdate.CheckedUpdate = true;
                        }
                    }
                }
                else
                {
                    try
                    {
                        if (this.ProxyIsBroken())
                        {
                            _proxy.Abort();
                            _proxy = new UpdateStatusVCProxy();
                        }
                        // On the proxy side, no running-state test is done here. The flagging only
                        // happens where the value lands without a proxy.
                        _proxy.CurrentState = value;
                    }
                    catch (Exception ex)
                    {
                        ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                        logger.Log("PELVOVAN Update UpdateStatusData: " + ex.Message, Category.Exception, Priority.High);
                    }
                }
            }
        }

        /// <summary>
        /// Previous state
        /// </summary>
        public SoftwareUpdateState PreviouState
        {
            get
            {
                if (_proxy != null)
                {
                    return _proxy.PreviouState;
                }
                else
                {
                    return _prevState;
                }
            }
            set
            {
                if (_proxy == null)
                {
                    if (_localizationService != null)
                    {
                        // PreviouState is stored and mirrored unchanged. Unlike CurrentState, it
                        // triggers no CheckedUpdate logic.
                        _prevState = value;
                    }
                    else
                    {
                        ((UpdateStatusData)AppCore.ApplicationService.GetInstanceOf<IUpdateStatusContract>())._prevState = value;
                    }
                    if (_itemIndex != -1)
                    {
                        // Writes to the item's Status, the same object that CurrentState writes
                        // its state to.
                        AppCore.ApplicationService.GetInstanceOf<UpdateSoftwareManager>().UpdateSoftware[_itemIndex].Status.PreviouState = value;
                    }
                }
                else
                {
                    try
                    {
                        if (this.ProxyIsBroken())
                        {
                            _proxy.Abort();
                            _proxy = new UpdateStatusVCProxy();
                        }
                        _proxy.PreviouState = value;
                    }
                    catch (Exception ex)
                    {
                        ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                        logger.Log("PELVOVAN Update UpdateStatusData: " + ex.Message, Category.Exception, Priority.High);
                    }
                }
            }
        }

        /// <summary>
        /// Flag to check whether it is plugin check update
        /// </summary>
        public bool CheckedUpdate
        {
            get
            {
                if (_proxy != null)
                {
                    return _proxy.CheckedUpdate;
                }
                else
                {
                    return _checkedUpdate;
                }
            }
            set
            {
                if (_proxy == null)
                {
                    if (_localizationService != null)
                    {
                        // This setter can both set and clear the flag. On the item it writes
                        // CheckedUpdate directly, even for single or manual installs that the
                        // CurrentState path leaves alone.
                        _checkedUpdate = value;
                    }
                    else
                    {
                        ((UpdateStatusData)AppCore.ApplicationService.GetInstanceOf<IUpdateStatusContract>())._checkedUpdate = value;
                    }
                    if (_itemIndex != -1)
                    {
                        // The flag lives on the item itself, not on its Status, unlike the
                        // download and state values.
                        AppCore.ApplicationService.GetInstanceOf<UpdateSoftwareManager>().UpdateSoftware[_itemIndex].CheckedUpdate = value;
                    }
                }
                else
                {
                    try
                    {
                        if (this.ProxyIsBroken())
                        {
                            _proxy.Abort();
                            _proxy = new UpdateStatusVCProxy();
                        }
                        // Forwarded like the other values. A lost channel means the value is only
                        // logged, as in the other setters.
                        _proxy.CheckedUpdate = value;
                    }
                    catch (Exception ex)
                    {
                        ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                        logger.Log("PELVOVAN Update UpdateStatusData: " + ex.Message, Category.Exception, Priority.High);
                    }
                }
            }
        }

        /// <summary>
        /// Created, Opening and Opened count as usable. It is called only on the proxy side, where
        /// _proxy is never null.
        /// </summary>
        private bool ProxyIsBroken()
        {
            return _proxy.State == CommunicationState.Closed || _proxy.State == CommunicationState.Closing || _proxy.State == CommunicationState.Faulted;
        }

        /// <summary>
        /// Returns the index of the first item whose Id equals itemID. Returns -1 for a null list,
        /// an empty list or no match. With duplicate Ids, later ones are never found.
        /// </summary>
        private int GetUpdateByEPID(string itemID, List<UpdateSoftwareItem> tempDownloadUpdate)
        {
            // Example: for items with Ids "a", "b", "b" and itemID "b", the loop stops at i = 1
            // and returns 1.
            int index = -1;
            if (tempDownloadUpdate != null)
            {
                for (int i = 0; i < tempDownloadUpdate.Count; i++)
                {
                    if (tempDownloadUpdate[i].Id == itemID)
                    {
                        index = i;
                        // Leaving at the first match gives first-match semantics and skips the
                        // rest of the list.
                        break;
                    }
                }
            }

            return index;
        }
    }
}
