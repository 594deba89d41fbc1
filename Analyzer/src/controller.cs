using System;
using System.ServiceProcess;

namespace Analyzer 
{
    /// <summary>
    /// This controller object is used when the Analyzer is set up for Continuous Analysis running
    /// alongside the sample collector service.   The controller controls the "Service Mode" of the Analyzer.
    /// </summary>
	public class controller
	{ 
		System.ServiceProcess.ServiceController svcCtl;
		public controller ()
		{
			// Binds to the service by name. Nothing is contacted until Refresh or Status is used.
			svcCtl = new System.ServiceProcess.ServiceController ("SampleCollector");
		}

		// Service control
		public bool status(out System.ServiceProcess.ServiceControllerStatus s)
		{
			try {
				// Refresh is needed because Status is otherwise cached from the previous query.
				svcCtl.Refresh();
				s = svcCtl.Status;
				return true;
			}
			catch {
				// Reports Stopped when the service cannot be queried; the false return
				// distinguishes this from a real stop.
				s = System.ServiceProcess.ServiceControllerStatus.Stopped;
				return false;
			}
		}

		/// <summary>
		/// Returns 0 when the header holds data, mm.Lasterr (or -1 if there is none) when
		/// sample_interval is 0, and -1 when the service is not running or any call throws.
		/// </summary>
		public int collstatus(out mmap.ipchdr s)
		{
			s = new mmap.ipchdr();
			try {
				//
				// Check to see if the service is even running
				//
				svcCtl.Refresh();
				if (svcCtl.Status == ServiceControllerStatus.Running)
				{
					//
					// Grab header structure from shared memory
					//
					mmap mm = new mmap();
					s = mm.getipchdr();
					// A zero sample interval is taken to mean the header was not filled in, so the
					// mapping's last error, or -1 without one, is returned.
					if (s.sample_interval == 0)
						return (mm.Lasterr != 0 ? mm.Lasterr : -1);
					else
						return(0);
				}
				return(-1);
			}
			catch {
				return(-1);
			}
		}

		public void start() {
			try {
				svcCtl.Refresh();
				// Start is valid only from Stopped and Continue only from Paused. Other states
				// fall through to the wait.
				if (svcCtl.Status == ServiceControllerStatus.Stopped) {
					svcCtl.Start();
				}
				else if (svcCtl.Status == ServiceControllerStatus.Paused) {
					svcCtl.Continue();
				}
				// .. else it must be pending or already running..
				svcCtl.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0,0,5));
			} 
			catch (System.Exception ex)
			{
				// Service Config is likely not available
				globalData.addmsg("Warning: Exception in controller.start() " + ex.ToString());
			}
		}

		//
		// Start a service with command line arguments
		//
		public void start(String dirname, int nsamples, int proc_interval, int mod_interval,
			int sample_interval) {
			try {
				svcCtl.Refresh();
				// A running or paused service is restarted so the new arguments take effect. Start arguments
				// are read only at startup.
				if (svcCtl.Status == ServiceControllerStatus.Running
					|| svcCtl.Status == ServiceControllerStatus.Paused)
				    svcCtl.Stop();
				svcCtl.Refresh();

				// Wait up to 5 seconds for service to stop..
				svcCtl.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0,0,5));
				//
				// Build array of startup arguments
				//
				string [] parameters = { "/directory=" + dirname,
									    "/nsamples=" + nsamples.ToString() ,
										 "/sampleinterval=" + sample_interval.ToString(),
										 "/dllinterval=" + mod_interval.ToString(),
										 "/procinterval=" + proc_interval.ToString(),
										 @"/counter=\Processor(_Total)\% Processor Time:1",
										 @"/counter=\PhysicalDisk(_Total)\Disk Bytes/sec:1",
										 @"/counter=\Network Interface(*)\Bytes Total/sec:1" };
				//
				// Initiate Service startup
				//
				svcCtl.Start(parameters);
				//
				// Wait up to 5 seconds for the service to start.
				// 
				svcCtl.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0,0,5));
			} 
			catch (System.Exception ex)
			{
				// Service Config is likely not available
				globalData.addmsg("Warning: Exception in controller.start() " + ex.ToString());
			}
		}

		public void stop() {
			try {
				svcCtl.Refresh();
				if (svcCtl.Status == ServiceControllerStatus.Running
					|| svcCtl.Status == ServiceControllerStatus.Paused)
					svcCtl.Stop();
				// Wait upto 5 seconds for service to actually stop..
				svcCtl.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0,0,5));
			} 
			catch (System.Exception ex)
			{
				// Service Config is likely not available
				globalData.addmsg("Warning: Exception in controller.stop() " + ex.ToString());
			}
		}

		public void saveNow() {
			try {
				svcCtl.Refresh();
				if (svcCtl.Status == ServiceControllerStatus.Running) {
					// Custom service control codes must be 128–255. The service is expected to
					// treat 128 as "save now".
					svcCtl.ExecuteCommand(128);
				}
			} 
			catch (System.Exception ex)
			{
				// Service Config is likely not available
				globalData.addmsg("Warning: Exception in controller.saveNow() " + ex.ToString());
			}
		}
	}
}
