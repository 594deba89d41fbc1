using System;
using System.ServiceModel;
using MiteVelToolkit.WcfHelper;
using AdvancedToolsBL.ServiceInterface;
using AdvancedToolsAPI;

namespace AdvancedToolsBL.HardwareDiagnostic.VCWcf
{   /// <summary>
    /// Provides seagate proxy service to perform operation related to seagate properties
    /// </summary>
    public class SeagateFinishProxy : ClientBase<ISeagateFinishServiceContract>, ISeagateFinishServiceContract
    {
        public SeagateFinishProxy()
            : base(new NetNamedPipeBinding()
            {
                ReceiveTimeout = TimeSpan.MaxValue,
                SendTimeout = TimeSpan.MaxValue
            }, AbstractWcfHost<SeagateFinish, ISeagateFinishServiceContract>.EndpointAddress())
        {
        }
        /// <summary>
        /// Provides seagate finish operation
        /// </summary>
        /// <param name="instance">seagate finish proxy</param>
        /// <returns>true/false</returns>
        public static bool WaitForWcf(ref SeagateFinishProxy instance)
        {
            bool result = false;
            int count = 0;
            instance = new SeagateFinishProxy();
            while (count < 5)
            {
                try
                {
                    instance.Open();
                    break;
                }
                catch
                {
                    instance.Abort();
                    instance = new SeagateFinishProxy();
                    System.Threading.Thread.Sleep(1000);
                    count++;
                    continue;
                }
            }
            if (count != 5)
            {
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Performs seagate finish operation
        /// </summary>
        /// <param name="status">seagate finish status</param>
        /// <param name="reportFileNum">report file number</param>
        public void OnSeagateFinish(FinishStatus status, string reportFileNum)
        {
            this.Channel.OnSeagateFinish(status, reportFileNum);
        }
    }
}
