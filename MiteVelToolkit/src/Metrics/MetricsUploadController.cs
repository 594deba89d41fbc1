using System;
using System.Threading;
using MiteVelToolkit.APIs;

namespace MiteVelToolkit.Metrics
{
    public interface IMetricsUploadController
    {
    }

    /// <summary>
    /// Sends the stored usage metrics while the program that owns it (the tray) runs: at start and
    /// then every hour it asks the metrics plug-in (IMetricsSaveUpload) whether an upload is due,
    /// and has it upload if so. Without a metrics plug-in nothing is sent.
    /// </summary>
    public class MetricsUploadController : IMetricsUploadController
    {
        private static readonly TimeSpan CheckInterval = TimeSpan.FromHours(1);
        private readonly Timer _timer;

        public MetricsUploadController()
        {
            _timer = new Timer(state => CheckUpload(), null, TimeSpan.Zero, CheckInterval);
        }

        private static void CheckUpload()
        {
            try
            {
                var service = App.AppCore.AppCore.ApplicationService;
                IMetricsSaveUpload upload = service != null ? service.GetInstanceOf<IMetricsSaveUpload>() : null;
                DateTime now = DateTime.Now;
                if (upload != null && upload.TimeToUpload(now))
                {
                    upload.UploadMetrics(now);
                }
            }
            catch (Exception)
            {
                // An upload that fails is tried again at the next check.
            }
        }
    }
}
