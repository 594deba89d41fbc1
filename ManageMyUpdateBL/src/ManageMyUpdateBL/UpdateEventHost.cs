/*
 * UpdateEventHost exposes UpdateEventData as the WCF service for IUpdateEventContract through
 * AbstractWcfHost. UpdateEventVCProxy is the matching named-pipe client that UpdateEventData uses
 * outside the host process, and it targets the same generic EndpointAddress. Each proxy method
 * forwards one contract call and swallows any exception, so a failed send is silent for the void
 * calls and returns 0 for the int call. Three methods use CreateChannel and then Close the proxy,
 * leaving it Closed for the caller to replace, while the others reuse Channel and keep it open.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using MiteVelToolkit.WcfHelper;
using ManageMyUpdateAPI.CrossProcessCommunication;
using ManageMyUpdateAPI;
using MiteVelToolkit.App;
using MiteVelToolkit.Logger;
using ManageMyUpdateAPI.DataContract;

namespace ManageMyUpdateBL
{
    /// <summary>
    /// Host for update event
    /// </summary>
    public class UpdateEventHost : AbstractWcfHost<UpdateEventData, IUpdateEventContract>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public UpdateEventHost()
            : base()
        {
        }
    }

    class UpdateEventVCProxy : ClientBase<IUpdateEventContract>, IUpdateEventContract
    {
        /// <summary>
        /// Both timeouts are TimeSpan.MaxValue, so a send or a wait for a reply on this binding is
        /// never cut off by a timeout.
        /// </summary>
        public UpdateEventVCProxy()
            : base(new NetNamedPipeBinding() { ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue }, AbstractWcfHost<UpdateEventData, IUpdateEventContract>.EndpointAddress())
        {
        }

        public int NotifyPowerCordNotPluginEvent()
        {
            int result = 0;
            try
            {
                // If the call throws, Close is skipped and the proxy stays open or faulted; either
                // way result remains 0.
                result = CreateChannel().NotifyPowerCordNotPluginEvent();
                Close();
            }
            catch { }

            return result;
        }

        public void NotifyUpdateErrorEvent(uint error)
        {
            try
            {
                // Channel opens the client on first access and is reused by later calls on the
                // same proxy instance.
                this.Channel.NotifyUpdateErrorEvent(error);
            }
            catch { }
        }

        public void NotifyRebootOrShutdownEvent(RestartShutDown operation)
        {
            try
            {
                this.Channel.NotifyRebootOrShutdownEvent(operation);
            }
            catch { }
        }

        public void NotifyUpdateCompleteEvent(bool updateSucceed)
        {
            try
            {
                this.Channel.NotifyUpdateCompleteEvent(updateSucceed);
            }
            catch { }
        }

        public void NotifySelfhealCompleteEvent()
        {
            try
            {
                this.Channel.NotifySelfhealCompleteEvent();
            }
            catch { }
        }

        public void NotifyUIAfterInstallCompleted(string updtedSuccessfulList, string updatedFailedList)
        {
            try
            {
                CreateChannel().NotifyUIAfterInstallCompleted(updtedSuccessfulList, updatedFailedList);
                Close();
            }
            catch { }
        }

        public void NotifyUIRestartOrShutdownLater()
        {
            try
            {
                this.Channel.NotifyUIRestartOrShutdownLater();
            }
            catch { }
        }
        public void GetSoftwareList(ref List<UpdateSoftwareItemContract> updates)
        {
            try
            {
                CreateChannel().GetSoftwareList(ref updates);
                Close();
            }
            catch { }
        }

        public void ChangeUpdateBtnStateWhileVSSU(bool disable)
        {
            try
            {
                this.Channel.ChangeUpdateBtnStateWhileVSSU(disable);
            }
            catch { }
        }
    }
}
