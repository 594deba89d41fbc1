/*
 * Module initializer, exported through MEF as one shared instance. In the console host process it
 * resolves the shared Notification service, opens its WCF host and registers that host with the
 * application under the plugin name. In any other process it only reports itself initialized.
 */
using System;
using System.ComponentModel.Composition;

using NotificationBL.Wcf;

using MiteVelToolkit.App;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.WcfHelper;

namespace NotificationBL {
	[PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
	[Export(typeof(IModuleInit))]
	public class NotificationModuleInit : IModuleInit {
		private Notification _notification;

		#region IModuleInit Members

		public void Initialize() {
			IsInitialized = true;
			if (AppCore.HostProcess != VCHostProcess.Console)
				return;

			_notification = AppCore.ApplicationService.GetInstanceOf<Notification>();
			var notificationHost = new NotificationHost();
			notificationHost.Open();
			AppCore.WcfHosts.RegisterHost(Constants.PLUGIN_NAME, notificationHost);
		}

		public void ConfigureLocalization() {
		}

		public bool IsInitialized { get; set; }
		#endregion
	}
}
