using System;
using System.ServiceModel;
using MiteVelToolkit.WcfHelper;
using ManageMyUpdateAPI.CrossProcessCommunication;
using ManageMyUpdateAPI;
using ManageMyUpdateAPI.DataContract;
using MiteVelToolkit.App;
using MiteVelToolkit.Logger;

namespace ManageMyUpdateBL
{
    /// <summary>
    /// Host for update status
    /// </summary>
    public class UpdateStatusHost : AbstractWcfHost<UpdateStatusData, IUpdateStatusContract>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public UpdateStatusHost()
            : base()
        {
        }
    }

    /// <summary>
    /// Forwards update status to the update status contract
    /// </summary>
    public class UpdateStatusManager
    {
        /// <summary>
        /// Null when the application service has no IUpdateStatusContract. Every method then does
        /// nothing.
        /// </summary>
        private IUpdateStatusContract _updateStatus;

        /// <summary>
        /// Constructor
        /// </summary>
        public UpdateStatusManager()
        {
            _updateStatus = AppCore.ApplicationService.GetInstanceOf<IUpdateStatusContract>();
        }

        /// <summary>
        /// Update download status info
        /// </summary>
        /// <param name="EPID">EPID of plugin</param>
        /// <param name="state">current state</param>
        /// <param name="prevState">previous state</param>
        /// <param name="downloadAmount">downloaded amount</param>
        /// <param name="downloadSize">download size</param>
        /// <param name="downloadSpeed">downloading speed</param>
        public void UpdateStatusChange(string EPID, SoftwareUpdateState state, SoftwareUpdateState prevState, double downloadAmount, double downloadSize, double downloadSpeed)
        {
            // EPID is set first because the status service resolves the target item from it.
            // Reordering would apply the values to the previously selected item.
            if (_updateStatus != null)
            {
                _updateStatus.EPID = EPID;
                _updateStatus.CurrentState = state;
                // Each assignment is a separate call. A reader between them can see the new state
                // with the old download figures.
                _updateStatus.PreviouState = prevState;
                _updateStatus.DownloadAmount = downloadAmount;
                _updateStatus.DownloadSize = downloadSize;
                _updateStatus.DownloadSpeed = downloadSpeed;
            }
        }

        /// <summary>
        /// Update download status info
        /// </summary>
        /// <param name="EPID">EPID of plugin</param>
        /// <param name="state">current state</param>
        /// <param name="prevState">previous state</param>
        public void UpdateStatusChange(string EPID, SoftwareUpdateState state, SoftwareUpdateState prevState)
        {
            if (_updateStatus != null)
            {
                _updateStatus.EPID = EPID;
                _updateStatus.CurrentState = state;
                _updateStatus.PreviouState = prevState;
            }
        }

        /// <summary>
        /// Update check update status of plugin
        /// </summary>
        /// <param name="EPID">EPID of plugin</param>
        /// <param name="checkUpdate">checkUpdate</param>
        public void UpdateCheckUpdate(string EPID, bool checkUpdate)
        {
            if (_updateStatus != null)
            {
                // Selects the item first so CheckedUpdate lands on this EPID's entry.
                _updateStatus.EPID = EPID;
                _updateStatus.CheckedUpdate = checkUpdate;
            }
        }
    }

    /// <summary>
    /// Client side of the status pipe. Setters swallow all exceptions; getters let them propagate.
    /// </summary>
    class UpdateStatusVCProxy : ClientBase<IUpdateStatusContract>, IUpdateStatusContract
    {
        /// <summary>
        /// Unlimited send and receive timeouts, so a stalled host blocks the caller with no time
        /// limit.
        /// </summary>
        public UpdateStatusVCProxy()
            : base(new NetNamedPipeBinding() { ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue }, AbstractWcfHost<UpdateStatusData, IUpdateStatusContract>.EndpointAddress())
        {

        }

        /// <summary>
        /// EPID of plugin, this property will be set first, then others will be set after.
        /// </summary>
        public string EPID
        {
            get
            {
                // No try/catch here. A closed or faulted channel throws to UpdateStatusData, which
                // does not catch on reads either.
                return this.Channel.EPID;
            }
            set
            {
                try
                {
                    // Failure is silent. Later setters then target whichever item the host last
                    // selected.
                    this.Channel.EPID = value;
                }
                catch
                {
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
                return this.Channel.DownloadAmount;
            }
            set
            {
                try
                {
                    this.Channel.DownloadAmount = value;
                }
                catch
                {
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
                return this.Channel.DownloadSize;
            }
            set
            {
                try
                {
                    this.Channel.DownloadSize = value;
                }
                catch
                {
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
                return this.Channel.DownloadSpeed;
            }
            set
            {
                try
                {
                    this.Channel.DownloadSpeed = value;
                }
                catch
                {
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
                return this.Channel.CurrentState;
            }
            set
            {
                try
                {
                    this.Channel.CurrentState = value;
                }
                catch
                {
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
                return this.Channel.PreviouState;
            }
            set
            {
                try
                {
                    this.Channel.PreviouState = value;
                }
                catch
                {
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
                // Read straight from the host. There is no cached fallback if the call fails.
                bool result = this.Channel.CheckedUpdate;
                return result;
            }
            set
            {
                try
                {
                    this.Channel.CheckedUpdate = value;
                }
                catch
                {
                }
            }
        }
    }
}
