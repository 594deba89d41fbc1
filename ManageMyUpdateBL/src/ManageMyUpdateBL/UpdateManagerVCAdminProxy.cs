/*
 * Client side of the IUpdateVCAdminServiceContract service. Each contract member forwards its call
 * over a named pipe channel to the host's endpoint. Any exception is turned into a logged message
 * and a fallback value instead of being thrown. WaitForVCAdminEvent is the only member that opens
 * the connection explicitly; it retries Open and swaps in a fresh proxy after each failure.
 * Because failures are absorbed, a void call gives no sign that it failed, and query members
 * return null or false when the service could not be reached.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;

using MiteVelToolkit.Logger;
using MiteVelToolkit.App.AppCore;
using MiteVelToolkit.WcfHelper;
using ManageMyUpdateAPI.CrossProcessCommunication;
using ManageMyUpdateAPI.DataContract;
using System.Threading;

namespace ManageMyUpdateBL
{
	public class UpdateManagerVCAdminProxy :  ClientBase<IUpdateVCAdminServiceContract>,IUpdateVCAdminServiceContract
	{
        /// <summary>
        /// Uses named pipes with unlimited send and receive timeouts, so a call waits as long as
        /// the service takes. The address comes from the same AbstractWcfHost type that the host
        /// derives from, which keeps both ends on one endpoint.
        /// </summary>
        public UpdateManagerVCAdminProxy()
			: base(new NetNamedPipeBinding() { ReceiveTimeout =TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue }, AbstractWcfHost<UpdateVCAdminManager, IUpdateVCAdminServiceContract>.EndpointAddress())
		{
		}
		public List<UpdateSoftwareItemContract> UpdateSoftware
		{
			get
			{
                try
                {
                    return Channel.UpdateSoftware;
                }
                catch 
                {
                    // A null result means either that the call failed or that the service itself
                    // returned null.
                    return null;
                }
			}
			set
			{
                try
                {
                    // Failures on set are swallowed without a log entry, unlike in the methods
                    // below.
                    Channel.UpdateSoftware = value;
                }
                catch 
                {
                }
                
			}
		}

        public void SetAvaliableUpdateList(List<string> selfhealList, List<string> VUList)
		{
             try
               {
                  Channel.SetAvaliableUpdateList(selfhealList, VUList);
               }
            catch (Exception ex)
            {
                ExceptionLog(ex.Message);
            }
		}
		public void ResumeUpdateASoftware(List<UpdateSoftwareItemContract> updates)
		{

            try
            {
                Channel.ResumeUpdateASoftware(updates);
            }
            catch (Exception ex)
            {
                ExceptionLog(ex.Message);
            }
		
        }

        public void UpdateAllSoftware(List<UpdateSoftwareItemContract> updates)
		{
             try
               {
                 Channel.UpdateAllSoftware(updates);
              }
            catch (Exception ex)
            {
                ExceptionLog(ex.Message);
            }
		}
		public void AbortUpdates(bool abortByUser)
		{
			try
			{
			  Channel.AbortUpdates(abortByUser);
            }
			catch(Exception ex)
			{
				ExceptionLog(ex.Message);
			}
		}
		public bool GetUpdatesInProgress(ref List<UpdateSoftwareItemContract> updateInProgress,ref List<string> selfhealSoftwareList,ref List<string> vuSoftwareList)
		{
            // Starts as true but is always overwritten, either by the service's answer or by false
            // when the call throws.
            bool bResult = true;
            try
            {
               bResult = Channel.GetUpdatesInProgress(ref updateInProgress,ref selfhealSoftwareList,ref vuSoftwareList);
			}
            catch (Exception ex)
            {
                bResult = false;
                ExceptionLog(ex.Message);
            }
            return bResult;
			
		}
		public void GetProgressBarPercent()
		{
			try
			{
			   Channel.GetProgressBarPercent();
			}
            catch (Exception ex)
            {
                ExceptionLog(ex.Message);
            }
		
		}
		public void DownloadAndInstallSelfUpdate()
		{
            try
            {
                Channel.DownloadAndInstallSelfUpdate();
            }
            catch (Exception ex)
            {
                ExceptionLog(ex.Message);
            }

		}
        public void AutoUpdateSoftwares()
		{
            try
            {
                Channel.AutoUpdateSoftwares();
            }
            catch (Exception ex)
            {
                ExceptionLog(ex.Message);
            }
            
		}
		public void ContinueProcessingAfterSuspend()
		{
            try
            {
                Channel.ContinueProcessingAfterSuspend();
            }
            catch (Exception ex)
            {
                ExceptionLog(ex.Message);
            }
            
		}
		public void ManualUpateASoftware(List<UpdateSoftwareItemContract> updates, bool manualUpdate)
		{
            try
            {
                Channel.ManualUpateASoftware(updates, manualUpdate);
            }
            catch (Exception ex)
            {
                ExceptionLog(ex.Message);
            }
           
		}
		public void CreateConnectionPoint(bool isRolling)
		{
            try
            {
                Channel.CreateConnectionPoint(isRolling);
            }
            catch (Exception ex)
            {
                ExceptionLog(ex.Message);
            }
		}

		public bool IsUpdateRunning()
		{
            bool isRunning = false;
            try
            {
			   // Stays false when the call throws, so an unreachable service reads the same as no
			   // update running.
			   isRunning = Channel.IsUpdateRunning();
            }
            catch (Exception ex)
            {
                ExceptionLog(ex.Message);
            }
            return isRunning;
		}
        /// <summary>
        /// Inform UI when VSS instance is running when it is triggered by TM.
        /// </summary>
        /// <returns></returns>
        public bool VSSUIsRunning()
        {
            // Falls back to false on any failure, the same way IsUpdateRunning does.
            bool isRunning = false;
            try
            {
                isRunning = Channel.VSSUIsRunning();
            }
            catch (Exception ex)
            {
                ExceptionLog(ex.Message);
            }
            return isRunning;
        }
      /// <summary>
        /// This function has a maximum 100 second time to wait for connecting to the service.
        ///1sec by 1sec retry.
        /// </summary>
        /// <param name="instance">Proxy instance</param>
        /// <returns></returns>
        public static bool WaitForVCAdminEvent( ref UpdateManagerVCAdminProxy instance)
        {
            bool bResult = false;
            int retrycount = 0;
            // Each failed attempt sleeps one second, and at most 100 attempts are made. For
            // example, if the fourth Open succeeds, retrycount is 3 and about three seconds have
            // passed.
            while (retrycount < 100)
            {
               try
               {
                   instance.Open();//ensure communication with service
               }
               catch
               {
                   // A channel whose Open failed cannot be opened again, so it is aborted and
                   // replaced. The ref parameter hands the new proxy back to the caller.
                   instance.Abort();
       
                   instance = new UpdateManagerVCAdminProxy();
                   Thread.Sleep(1000);
                   retrycount++;
                   continue;
               }
                break;
            }
            // The loop ends with retrycount at 100 only after 100 failed attempts; any successful
            // Open breaks out earlier with a smaller count.
            if (retrycount != 100) // means retry not crossed the limit.
            {
                bResult = true;
            }
            return bResult;
        } 
		private void ExceptionLog(string message)
        {
            // The logger is looked up on every call; when none is registered, the message is
            // dropped.
            ILogger logger = ApplicationService.GetInstanceOf<ILogger>();
            if (logger != null)
            {
                logger.Log("UpdateManagerVCAdminProxy: " + message, Category.Exception, Priority.Medium);
            }
           
        }
    }
}
