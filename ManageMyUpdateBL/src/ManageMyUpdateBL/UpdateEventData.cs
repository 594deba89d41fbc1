/*
 * Routes each update event either to the in-process UpdateSoftwareManager or, through an
 * UpdateEventVCProxy named-pipe client, to the process that hosts it. Whether _proxy was created
 * in the constructor fixes that choice for the life of the instance. On the local path every
 * contract method resolves the manager from AppCore.ApplicationService and calls it directly. On
 * the remote path it first replaces a proxy that ProxyIsBroken reports as unusable, then forwards
 * the call. A remote failure is logged through ILogger at high priority and not rethrown, so it
 * reaches the caller only as a log entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ServiceModel;
using System.ServiceModel.Channels;
using ManageMyUpdateAPI;
using ManageMyUpdateAPI.CrossProcessCommunication;
using ManageMyUpdateAPI.DataContract;
using MiteVelToolkit.App;
using MiteVelToolkit.Logger;
using MiteVelToolkit.WcfHelper;

namespace ManageMyUpdateBL
{
    /// <summary>
    /// Shared MEF part and per-session WCF service. Inside the PELVOVANUpdate host process, calls
    /// go straight to UpdateSoftwareManager. In any other process, they are forwarded over the
    /// named pipe to that host.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IUpdateEventContract))]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Reentrant, IncludeExceptionDetailInFaults = true)]
    public class UpdateEventData : IUpdateEventContract
    {
        /// <summary>
        /// Named-pipe client to the host process, null exactly when running inside that host; it is
        /// swapped for a new instance whenever ProxyIsBroken reports it unusable.
        /// </summary>
        private UpdateEventVCProxy _proxy;
        /// <summary>
        /// Only the local path reads this, and it is re-fetched from the container on every call
        /// rather than cached at construction.
        /// </summary>
        private UpdateSoftwareManager _updateManager;

        public OperationContext Context;

        /// <summary>
        /// Constructor
        /// </summary>
        public UpdateEventData()
        {
            // _proxy stays null only in the PELVOVANUpdate host process. Every method uses "_proxy
            // == null" to mean "handle locally".
            if (AppCore.HostProcess != VCHostProcess.PELVOVANUpdate)
            {
                _proxy = new UpdateEventVCProxy();
            }
        }

        /// <summary>
        /// Returns the int answer from the manager or the remote host; it stays 0 when the remote
        /// call throws here or when the proxy swallows its own failure.
        /// </summary>
        public int NotifyPowerCordNotPluginEvent()
        {
            int result = 0;
            if (_proxy == null)
            {
                // Resolved on every call, so the instance the application service hands out at
                // that moment is the one notified.
                _updateManager = AppCore.ApplicationService.GetInstanceOf<UpdateSoftwareManager>();
                result = _updateManager.NotifyPowerCordNotPluginEvent();
            }
            else
            {
                try
                {
                    // A closed or faulted ClientBase cannot be reopened, so the old proxy is
                    // aborted rather than closed (Close throws on a faulted channel) and replaced
                    // before use. Example: after the proxy's own NotifyPowerCordNotPluginEvent
                    // calls Close(), State is Closed, so the next call here builds a new proxy.
                    if (this.ProxyIsBroken())
                    {
                        _proxy.Abort();
                        _proxy = new UpdateEventVCProxy();
                    }
                    result = _proxy.NotifyPowerCordNotPluginEvent();
                }
                catch (Exception ex)
                {
                    // The logger is looked up only once an exception occurs, and only the message
                    // text is logged, not the stack trace.
                    ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                    logger.Log("PELVOVAN Update UpdateEventData: " + ex.Message, Category.Exception, Priority.High);
                }
            }
            return result;
        }

        public void NotifyUpdateErrorEvent(uint error)
        {
            if (_proxy == null)
            {
                _updateManager = AppCore.ApplicationService.GetInstanceOf<UpdateSoftwareManager>();
                _updateManager.NotifyUpdateErrorEvent(error);
            }
            else
            {
                try
                {
                    if (this.ProxyIsBroken())
                    {
                        _proxy.Abort();
                        _proxy = new UpdateEventVCProxy();
                    }
                    // The proxy sends this through its long-lived Channel, so unlike
                    // NotifyPowerCordNotPluginEvent it leaves the proxy open for the next call.
                    _proxy.NotifyUpdateErrorEvent(error);
                }
                catch (Exception ex)
                {
                    ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                    logger.Log("PELVOVAN Update UpdateEventData: " + ex.Message, Category.Exception, Priority.High);
                }
            }
        }

        public void NotifyRebootOrShutdownEvent(RestartShutDown operation)
        {
            if (_proxy == null)
            {
                _updateManager = AppCore.ApplicationService.GetInstanceOf<UpdateSoftwareManager>();
                _updateManager.NotifyRebootOrShutdownEvent(operation);
            }
            else
            {
                try
                {
                    if (this.ProxyIsBroken())
                    {
                        _proxy.Abort();
                        _proxy = new UpdateEventVCProxy();
                    }
                    _proxy.NotifyRebootOrShutdownEvent(operation);
                }
                catch (Exception ex)
                {
                    ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                    logger.Log("PELVOVAN Update UpdateEventData: " + ex.Message, Category.Exception, Priority.High);
                }
            }
        }

        public void NotifyUpdateCompleteEvent(bool updateSucceed)
        {
            if (_proxy == null)
            {
                _updateManager = AppCore.ApplicationService.GetInstanceOf<UpdateSoftwareManager>();
                _updateManager.NotifyUpdateCompleteEvent(updateSucceed);
            }
            else
            {
                try
                {
                    if (this.ProxyIsBroken())
                    {
                        _proxy.Abort();
                        _proxy = new UpdateEventVCProxy();
                    }
                    _proxy.NotifyUpdateCompleteEvent(updateSucceed);
                }
                catch (Exception ex)
                {
                    ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                    logger.Log("PELVOVAN Update UpdateEventData: " + ex.Message, Category.Exception, Priority.High);
                }
            }
        }

        public void NotifySelfhealCompleteEvent()
        {
            if (_proxy == null)
            {
                _updateManager = AppCore.ApplicationService.GetInstanceOf<UpdateSoftwareManager>();
                _updateManager.NotifySelfhealCompleteEvent();
            }
            else
            {
                try
                {
                    if (this.ProxyIsBroken())
                    {
                        _proxy.Abort();
                        _proxy = new UpdateEventVCProxy();
                    }
                    _proxy.NotifySelfhealCompleteEvent();
                }
                catch (Exception ex)
                {
                    ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                    logger.Log("PELVOVAN Update UpdateEventData: " + ex.Message, Category.Exception, Priority.High);
                }
            }
        }

        /// <summary>
        /// Through the proxy this call closes the proxy afterward, so the next remote call on this
        /// instance goes through the rebuild step.
        /// </summary>
        public void NotifyUIAfterInstallCompleted(string updtedSuccessfulList, string updatedFailedList)
        {
            if (_proxy == null)
            {
                _updateManager = AppCore.ApplicationService.GetInstanceOf<UpdateSoftwareManager>();
                _updateManager.NotifyUIAfterInstallCompleted(updtedSuccessfulList, updatedFailedList);
            }
            else
            {
                try
                {
                    if (this.ProxyIsBroken())
                    {
                        _proxy.Abort();
                        _proxy = new UpdateEventVCProxy();
                    }
                    _proxy.NotifyUIAfterInstallCompleted(updtedSuccessfulList, updatedFailedList);
                }
                catch (Exception ex)
                {
                    ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                    logger.Log("PELVOVAN Update UpdateEventData: " + ex.Message, Category.Exception, Priority.High);
                }
            }
        }

        /// <summary>
        /// Locally the manager works on the caller's list through the ref parameter; remotely the
        /// list is sent to the host, the returned list is written back into updates, and the proxy
        /// closes itself afterward.
        /// </summary>
        public void GetSoftwareList(ref List<UpdateSoftwareItemContract> updates)
        {
            if (_proxy == null)
            {
                _updateManager = AppCore.ApplicationService.GetInstanceOf<UpdateSoftwareManager>();
                _updateManager.GetSoftwareList(ref updates);
            }
            else
            {
                try
                {
                    if (this.ProxyIsBroken())
                    {
                        _proxy.Abort();
                        _proxy = new UpdateEventVCProxy();
                    }
                    _proxy.GetSoftwareList(ref updates);
                }
                catch (Exception ex)
                {
                    ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                    logger.Log("PELVOVAN Update UpdateEventData: " + ex.Message, Category.Exception, Priority.High);
                }
            }
        }

        public void NotifyUIRestartOrShutdownLater()
        {
            if (_proxy == null)
            {
                _updateManager = AppCore.ApplicationService.GetInstanceOf<UpdateSoftwareManager>();
                _updateManager.NotifyUIRestartOrShutdownLater();
            }
            else
            {
                try
                {
                    if (this.ProxyIsBroken())
                    {
                        _proxy.Abort();
                        _proxy = new UpdateEventVCProxy();
                    }
                    _proxy.NotifyUIRestartOrShutdownLater();
                }
                catch (Exception ex)
                {
                    ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                    logger.Log("PELVOVAN Update UpdateEventData: " + ex.Message, Category.Exception, Priority.High);
                }
            }
        }

        /// <summary>
        /// Forwards the disable flag unchanged; remotely it reuses the open proxy channel like the
        /// other notifications that do not close the proxy.
        /// </summary>
        public void ChangeUpdateBtnStateWhileVSSU(bool disable)
        {
            if (_proxy == null)
            {
                _updateManager = AppCore.ApplicationService.GetInstanceOf<UpdateSoftwareManager>();
                _updateManager.ChangeUpdateBtnStateWhileVSSU(disable);
            }
            else
            {
                try
                {
                    if (this.ProxyIsBroken())
                    {
                        _proxy.Abort();
                        _proxy = new UpdateEventVCProxy();
                    }
                    _proxy.ChangeUpdateBtnStateWhileVSSU(disable);
                }
                catch (Exception ex)
                {
                    ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                    logger.Log("PELVOVAN Update UpdateEventData: " + ex.Message, Category.Exception, Priority.High);
                }
            }
        }

        /// <summary>
        /// Closed, Closing and Faulted count as unusable, while Created, Opening and Opened pass,
        /// since a ClientBase in Created opens itself on first use. It reads _proxy without a null
        /// check, so it may only run on the remote path.
        /// </summary>
        private bool ProxyIsBroken()
        {
            return _proxy.State == CommunicationState.Closed || _proxy.State == CommunicationState.Closing || _proxy.State == CommunicationState.Faulted;
        }

    }
}
