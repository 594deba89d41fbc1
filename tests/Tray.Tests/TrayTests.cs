/*
 * Checks that the tray's /transformsettings switch moves a set of registry options into config
 * files under the data folder and then deletes the registry key. The test writes default config
 * files with empty values into a language folder under a fresh program folder and fills the
 * options key. It then runs the tray out of process through StartTray, which copies the test's
 * assemblies into that folder, compiles two small assemblies there and runs the loader under mono.
 * Afterwards Setting reads each value back from the data folder's Config, and the assertions
 * compare them with the expected strings.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.CSharp;
using Microsoft.Win32;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.Localization;
using Xunit;

namespace Tray.Tests
{
    public class TrayTests
    {
        /// <summary>
        /// Options key under the local machine hive; the test fills it before the run and expects
        /// it to be gone afterwards.
        /// </summary>
        private const string Options = @"SOFTWARE\Sony Corporation\PELVOVAN Care\Options";

        /// <summary>
        /// Starts the tray's bootstrapper in its own process (its switches end the process), from a
        /// copy of the program's folder, and hands it the command line, as its start does once it
        /// holds the session. (The start itself also starts the /haltall watch, whose shutdown call
        /// Mono's WindowsBase lacks.) Mono has no WPF: the bootstrapper's window type and
        /// application class come from a bare stand-in of PresentationFramework in that folder;
        /// nothing of them runs.
        /// </summary>
        private static int StartTray(string folder, string programData, string argument)
        {
            // Only .dll and .exe files are copied. File.Copy is called without overwrite, so the
            // folder must already exist and must not yet hold those names; the test's
            // WriteDefaults calls create it first.
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory).Where(f => f.EndsWith(".dll") || f.EndsWith(".exe")))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            Compile(folder, "PresentationFramework.dll", false, "[assembly: System.Reflection.AssemblyVersion(\"4.0.0.0\")] namespace System.Windows { " +
                "public class Window { } public class StartupEventArgs : EventArgs { } public class Application { protected virtual void OnStartup(StartupEventArgs e) { } } }");
            // The loader finds VCSystemTray.exe beside itself, builds the bootstrapper with the
            // arguments and calls its non-public TransformSettings by reflection. It returns 2
            // only if that call comes back, so an exit code of 0 can come only from the transform
            // ending the process itself.
            Compile(folder, "TrayStart.exe", true, "using System; using System.Reflection; static class TrayStart { static int Main(string[] args) { " +
                "Type tray = Assembly.LoadFrom(AppDomain.CurrentDomain.BaseDirectory + \"VCSystemTray.exe\").GetType(\"VCSystemTray.VCSystemTrayBootstrapper\"); " +
                "object bootstrapper = Activator.CreateInstance(tray, new object[] { args }); " +
                "tray.GetMethod(\"TransformSettings\", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bootstrapper, new object[] { args }); return 2; } }");
            // The argument is appended unquoted, so it must hold no spaces. UseShellExecute must
            // be false for EnvironmentVariables to reach the child.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "TrayStart.exe") + "\" " + argument) { UseShellExecute = false, WorkingDirectory = folder };
            start.EnvironmentVariables["Programdata"] = programData;
            using (Process tray = Process.Start(start))
            {
                // Fails the test if the child has not exited within 60 seconds.
                Assert.True(tray.WaitForExit(60000));
                return tray.ExitCode;
            }
        }

        /// <summary>
        /// Asserts that the Errors collection is empty; that collection also holds warnings, so a
        /// warning fails the test too.
        /// </summary>
        private static void Compile(string folder, string output, bool executable, string source)
        {
            var parameters = new CompilerParameters { OutputAssembly = Path.Combine(folder, output), GenerateExecutable = executable };
            Assert.Empty(new CSharpCodeProvider().CompileAssemblyFromSource(parameters, source).Errors);
        }

        /// <summary>
        /// Writes a Configuration root holding one section element, under which each setting is an
        /// element with an empty value attribute, to language/Config/file; for example, section HDD
        /// with EnableAdvance gives one empty EnableAdvance element under HDD.
        /// </summary>
        private static void WriteDefaults(string language, string file, string section, params string[] settings)
        {
            Directory.CreateDirectory(Path.Combine(language, "Config"));
            new XDocument(new XElement("Configuration", new XElement(section, settings.Select(s => new XElement(s, new XAttribute("value", string.Empty))))))
                .Save(Path.Combine(language, "Config", file));
        }

        /// <summary>A setting where the suite's parts read it: the data folder's Config.</summary>
        private static string Setting(string file, string setting)
        {
            // Searches for the setting under every child of the root; Single throws when the name
            // is missing or repeated, which fails the test.
            return XDocument.Load(Path.Combine(VCPathManager.VCProgramDataPath, "Config", file)).Root.Elements().Elements(setting).Single().Attribute("value").Value;
        }

        [Fact]
        public void TransformSettingsMovesTheRegistryOptionsIntoTheDataFoldersConfigFilesAndEnds()
        {
            // Two fresh folders named by a GUID in N format (32 hex digits), so runs do not
            // collide and the copies in StartTray find no existing files.
            string programData = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // This process and the child (through the start info) see the same data folder.
            Environment.SetEnvironmentVariable("ProgramData", programData);
            // The defaults go into the region folder that LocalizationSupport picks, below
            // Contact/langregion in the program folder.
            string language = Path.Combine(folder, "Contact", "langregion", new LocalizationSupport().GetRegionFolder());
            Directory.CreateDirectory(VCPathManager.VCProgramDataPath);
            WriteDefaults(language, "UpdateSetting.config", "SoftwareUpdateSetting", "AutoInstallUpdates", "AutoInstallOnlyCriticalUpdates", "MiteVelUpdates");
            WriteDefaults(language, "OneClickCareSetting.config", "OneClickCare", "RunStatusCheck", "OptionInterval", "OptionOneRunDay", "OptionOneRunTime", "RunIntelMonitor");
            WriteDefaults(language, "SystemTuneupSetting.config", "SystemTuneup", "SystemTuneupOptions");
            WriteDefaults(language, "MetricsSetting.config", "Metrics", "EnableMetricsCollect");
            WriteDefaults(language, "HDDSetting.config", "HDD", "EnableAdvance");
            // Enables one plugin; the test expects this file to appear in the data folder after
            // the run.
            File.WriteAllText(Path.Combine(language, "features.xml"), "<Features><Plugin Name=\"ManageMyUpdate\" Enabled=\"true\"/></Features>");
            using (RegistryKey options = Registry.LocalMachine.CreateSubKey(Options))
            {
                options.SetValue("DLCritical", "1");
                options.SetValue("DLRecommend", "0");
                options.SetValue("OptionCheckForUpdates", "1");
                options.SetValue("OptionOneClick", "1");
                options.SetValue("OptionOneRun", "1");
                options.SetValue("OptionOneRunDay", "Monday");
                // OptionOneRunTime and OptionSystemCare are stored as DWords; the other options
                // are strings.
                options.SetValue("OptionOneRunTime", 23, RegistryValueKind.DWord);
                options.SetValue("OptionPerfCare", "0");
                options.SetValue("OptionSystemCare", 13, RegistryValueKind.DWord);
                options.SetValue("OptionMetric", "1");
            }

            Assert.Equal(0, StartTray(folder, programData, "/transformsettings"));

            // The whole Options key must have been deleted.
            Assert.Null(Registry.LocalMachine.OpenSubKey(Options));
            Assert.True(File.Exists(VCPathManager.VCProgramDataPath + "features.xml"));
            // All three update settings are expected as true from the options set above.
            Assert.Equal(new[] { "true", "true", "true" }, new[] { Setting("UpdateSetting.config", "AutoInstallUpdates"),
                Setting("UpdateSetting.config", "AutoInstallOnlyCriticalUpdates"), Setting("UpdateSetting.config", "MiteVelUpdates") });
            // Among the expected OneClickCare values, OptionOneRunTime comes out as 0 although the
            // registry held 23, and RunIntelMonitor comes out as false.
            Assert.Equal(new[] { "true", "BiWeekly", "Monday", "0", "false" }, new[] { Setting("OneClickCareSetting.config", "RunStatusCheck"),
                Setting("OneClickCareSetting.config", "OptionInterval"), Setting("OneClickCareSetting.config", "OptionOneRunDay"),
                Setting("OneClickCareSetting.config", "OptionOneRunTime"), Setting("OneClickCareSetting.config", "RunIntelMonitor") });
            // OptionSystemCare, stored as 13, is expected to come out as 5.
            Assert.Equal("5", Setting("SystemTuneupSetting.config", "SystemTuneupOptions"));
            Assert.Equal("true", Setting("MetricsSetting.config", "EnableMetricsCollect"));
            // ShowAdvance was never set: that file is not made.
            Assert.False(File.Exists(Path.Combine(VCPathManager.VCProgramDataPath, "Config", "HDDSetting.config")));
        }
    }
}
