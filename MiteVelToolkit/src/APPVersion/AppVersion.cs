/*
 * Exports IAppVerison through MEF, reading the version from file metadata.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Reflection;

namespace MiteVelToolkit.APPVersion
{
    public interface IAppVerison
    {
        /// <summary>The suite's version: the file version of the program that runs.</summary>
        string GetVersion();
    }

    [Export(typeof(IAppVerison))]
    public class AppVersion : IAppVerison
    {
        public string GetVersion()
        {
            // GetEntryAssembly is null when no managed entry point started the process; this
            // assembly's file is then read instead.
            Assembly program = Assembly.GetEntryAssembly() ?? typeof(AppVersion).Assembly;
            return FileVersionInfo.GetVersionInfo(program.Location).FileVersion;
        }
    }
}
