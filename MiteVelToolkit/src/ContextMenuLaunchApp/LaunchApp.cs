using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;

namespace MiteVelToolkit.ContextMenuLaunchApp
{
    public interface ILaunchApp
    {
        /// <summary>Starts one of the suite's programs with the arguments; false when it can't.</summary>
        bool LaunchApplication(string application, string arguments);
    }

    /// <summary>Starts the suite's programs from the folder the running program is installed in.</summary>
    [Export(typeof(ILaunchApp))]
    public class LaunchApp : ILaunchApp
    {
        public bool LaunchApplication(string application, string arguments)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            try
            {
                Process.Start(new ProcessStartInfo(Path.Combine(folder, application), arguments ?? string.Empty)
                {
                    WorkingDirectory = folder,
                    UseShellExecute = false
                });
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
