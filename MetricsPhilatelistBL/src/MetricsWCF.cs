/*
 * Defines the two-operation contract that the agent process serves over named pipes, along with
 * its service implementation, host and client proxy. Each service call builds a new MetricsUpload,
 * which runs in the agent. WaitForEvent opens the proxy's channel, retrying as needed, before a
 * caller forwards any work.
 */
using System.ServiceModel;
using MiteVelToolkit.WcfHelper;
using System;

namespace MetricsPhilatelistBL
{
	[ServiceContract]
		public interface IMetricsPhilateslistServiceContract
		{
            [OperationContract]
			void UploadMetrics(System.DateTime currentDateTime);

            [OperationContract]
			bool TimeToUpload(System.DateTime currentDateTime);
		}
}

namespace MetricsPhilatelistBL.MetricsWCF
{
	public class Metrics : IMetricsPhilateslistServiceContract
	{
		public void UploadMetrics(System.DateTime currentDateTime)
		{
			MetricsUpload upload = new MetricsUpload();
			upload.UploadMetrics(currentDateTime);
		}

		public bool TimeToUpload(System.DateTime currentDateTime)
		{
			MetricsUpload upload = new MetricsUpload();
			return upload.TimeToUpload(currentDateTime);
		}
	}

	public class MetricsHost : AgentWcfHost<Metrics, IMetricsPhilateslistServiceContract>
	{
		public MetricsHost()
			: base()
		{ }

	}

	public class MetricsProxy : ClientBase<IMetricsPhilateslistServiceContract>, IMetricsPhilateslistServiceContract
	{ 
		/// <summary>
		/// Both timeouts are unlimited, so a long upload in the agent never times out the caller.
		/// The address comes from the same AgentWcfHost type that the host uses, so the two ends
		/// match.
		/// </summary>
		public MetricsProxy()
			:base(new System.ServiceModel.NetNamedPipeBinding()
		{
			ReceiveTimeout = TimeSpan.MaxValue,
			SendTimeout = TimeSpan.MaxValue
		}, AgentWcfHost<Metrics, IMetricsPhilateslistServiceContract>.EndpointAddress())
		{ }

		public void UploadMetrics(System.DateTime currentDateTime)
		{
			Channel.UploadMetrics(currentDateTime);
		}

		public bool TimeToUpload(System.DateTime currentDateTime)
		{
			return Channel.TimeToUpload(currentDateTime);
		}

        /// <summary>
        /// Tries Open up to 50 times, a second apart. A proxy whose Open fails is aborted and
        /// replaced, because a faulted client channel cannot be opened again. A retryCount below 50
        /// means the break followed a successful Open, and the ref parameter hands that proxy back
        /// for the caller to use and close.
        /// </summary>
        public static bool WaitForEvent(ref MetricsProxy instance)
        {
            bool openCompleted = false;
            int retryCount;
            
            instance = new MetricsProxy();
            for (retryCount = 0; retryCount < 50; retryCount++)
            {
                try
                {
                    instance.Open();
                }
                catch
                {
                    instance.Abort();
                    instance = new MetricsProxy();
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }
                break;
            }

            if (retryCount != 50)
            {
                openCompleted = true;
            }
            return openCompleted;
        }
	}
}
