/*
 * Checks how the update mechanism reads the agent's update list, the self-heal catalog and the
 * update settings file, using files written into a fresh temporary folder. InFolder points
 * ProgramData and the update-list variable at a new folder, runs the test body and then restores
 * both variables, so every path derived from them lands in that folder. Update builds one list
 * entry, and PatchUrls writes a one-patch catalog and reads the addresses back. The settings tests
 * write or save the config file, then read it again through a new manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ManageMyUpdateAPI;
using ManageMyUpdateAPI.DataContract;
using ManageMyUpdateBL;
using ManageMyUpdateBL.UpdateMechanism;
using MiteVel.Utilities.VCUtilities;
using VUAgentLib;
using Xunit;

namespace ManageMyUpdateTests
{
    /// <summary>The update list the agent offers and the settings file, each in a folder of its own.</summary>
    public class UpdateListAndSettingsFileTests
    {
        /// <summary>
        /// Runs a test body with ProgramData and the update-list variable redirected into a new
        /// GUID-named folder. The old values are captured first so the finally block can restore
        /// them even when an assertion throws; the folder itself stays on disk.
        /// </summary>
        private static void InFolder(Action<string> test)
        {
            // The "N" format gives 32 hex digits without hyphens, so each call gets a distinct
            // folder name.
            string data = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            string programData = Environment.GetEnvironmentVariable("ProgramData");
            string list = Environment.GetEnvironmentVariable(MiteVelObjectClass.UPDATE_LIST_SETTING);
            Environment.SetEnvironmentVariable("ProgramData", data);
            // The list file sits directly in the folder, and the first test saves its list to
            // whatever this variable holds, so the writer and the reader agree on the path.
            Environment.SetEnvironmentVariable(MiteVelObjectClass.UPDATE_LIST_SETTING, Path.Combine(data, "UpdateList.xml"));
            try
            {
                test(data);
            }
            finally
            {
                // Restoring a variable that was unset before passes null, which removes it again.
                Environment.SetEnvironmentVariable("ProgramData", programData);
                Environment.SetEnvironmentVariable(MiteVelObjectClass.UPDATE_LIST_SETTING, list);
            }
        }

        /// <summary>
        /// Builds one list entry in which only the ID, name, installer file name and AutoInstall
        /// flag vary. The summary is derived from the name, so "BIOS" gives "BIOS update", and the
        /// file name and ID are appended to loopback addresses on port 1.
        /// </summary>
        private static XElement Update(string id, string name, string file, string autoInstall)
        {
            return new XElement("Update", new XAttribute("ID", id), new XAttribute("Kind", "AutoUpdate"),
                new XElement("Name", name), new XElement("Summary", name + " update"), new XElement("SMID", ""),
                new XElement("FileSize", 1000), new XElement("DownloadURL", "http://127.0.0.1:1/vu/" + file),
                new XElement("DetailURL", "http://127.0.0.1:1/vu/" + id + ".html"), new XElement("Priority", "High"),
                new XElement("InstallRebootOrShutdown", "0"), new XElement("AutoInstall", autoInstall), new XElement("Bounding", "0"));
        }

        /// <summary>
        /// The addresses the update mechanism reads from the region's catalog, as downloaded, holding one critical patch of
        /// the given file name; without the common functions the system counts as 64-bit.
        /// </summary>
        private static IEnumerable<string> PatchUrls(string fileName)
        {
            // File.WriteAllText does not create directories, so the self-heal folder must exist
            // before the catalog file is written.
            Directory.CreateDirectory(VCPathManager.SelfHealFolderPath);
            // The patch is marked Critical so that the Priority.Critical query below returns it;
            // only FileName varies between callers.
            File.WriteAllText(VCPathManager.VUUpdateFilePath, "<SelfHeal><Patch Type='REG' Priority='Critical' FileName='" + fileName + "' " +
                "CRC='CBF43926' OS='*' Arch='64'><Title><en-US>Fix</en-US></Title></Patch></SelfHeal>");

            var patches = new List<SelfHealPatch>();
            // The constructor gets null, the case the summary describes, and the call fills the
            // list through its ref parameter.
            new SelfHealCommon(null).GetPatchListFromXml(ref patches, Priority.Critical);
            // ToList takes the addresses now, while the catalog file and the redirected variables
            // still exist.
            return patches.Select(p => p.UrlPath).ToList();
        }

        [Fact]
        public void TheAutomaticRunListsAnUpdateWhoseInstallerNameHasNoLowerCaseExeWithTheRest()
        {
            InFolder(data =>
            {
                // The first installer name is all upper case, so it holds no lower-case ".exe",
                // while the second ends in ".exe"; both entries have AutoInstall 0.
                new XElement("VUAgent", new XAttribute("AutoUpdateInterval", 7),
                    Update("A1", "BIOS", "BIOSSETUP.EXE", "0"), Update("A2", "Wireless LAN", "Wlan.exe", "0"))
                    .Save(Environment.GetEnvironmentVariable(MiteVelObjectClass.UPDATE_LIST_SETTING));

                // As the administrative service's automatic run asks for them.
                var updates = new List<UpdateSoftwareItemContract>();
                new VUpdateMechanism().GetAvailableUpdates(true, false, ref updates);
                // Both IDs are expected in file order, so the upper-case installer name must not
                // drop A1 from the result.
                Assert.Equal(new[] { "A1", "A2" }, updates.Select(u => u.Id));
            });
        }

        [Fact]
        public void ASelfHealPatchGivenByAnHttpsAddressIsFetchedFromThatAddress()
        {
            // A FileName that is already a full https address comes back unchanged as the patch
            // URL.
            InFolder(data => Assert.Equal(new[] { "https://127.0.0.1:1/patches/FixH.exe" }, PatchUrls("https://127.0.0.1:1/patches/FixH.exe")));
        }

        /// <summary>
        /// Only the scheme is compared, so the test holds whatever base address the region
        /// supplies.
        /// </summary>
        [Fact]
        public void ASelfHealPatchGivenByItsNameIsFetchedOverHttps()
        {
            // A patch named without an address is taken from the region's download base.
            InFolder(data => Assert.Equal(new[] { Uri.UriSchemeHttps }, PatchUrls("FixR.exe").Select(url => new Uri(url).Scheme)));
        }

        [Fact]
        public void ASettingWrittenWithAnEndTagKeepsItsValue()
        {
            InFolder(data =>
            {
                // The settings path is built from the redirected ProgramData through
                // VCProgramDataPath, and its Config folder is created before the file is written.
                string saved = Path.Combine(VCPathManager.VCProgramDataPath, "Config", "UpdateSetting.config");
                Directory.CreateDirectory(Path.GetDirectoryName(saved));
                // Each setting has an explicit end tag instead of being self-closed, and the read
                // must still take the value attributes: true, false, true, true in that order.
                File.WriteAllText(saved, "<Settings><SoftwareUpdateSetting><AutoInstallUpdates value='true'></AutoInstallUpdates>" +
                    "<AutoInstallOnlyCriticalUpdates value='false'></AutoInstallOnlyCriticalUpdates><MiteVelUpdates value='true'></MiteVelUpdates>" +
                    "<EnableSelfUpdate value='true'></EnableSelfUpdate></SoftwareUpdateSetting></Settings>");

                UpdateConfigSettings settings = new UpdateConfigSettingMgr().GetConfigSetting();
                Assert.Equal(new[] { true, false, true, true }, new[] { settings.AutoInstallUpdates, settings.AutoInstallOnlyCriticalUpdates, settings.MiteVelUpdates, settings.EnableSelfUpdate });
            });
        }

        [Fact]
        public void SettingsSavedWhileNoSettingsFileExistsAreKept()
        {
            // No region default seeded the user file.
            InFolder(data =>
            {
                Directory.CreateDirectory(Path.Combine(VCPathManager.VCProgramDataPath, "Config"));
                // EnableSelfUpdate is left out of the initializer, and the read-back expects it to
                // be false alongside the three saved values.
                new UpdateConfigSettingMgr().SaveConfigSetting(new UpdateConfigSettings { AutoInstallUpdates = false, AutoInstallOnlyCriticalUpdates = true, MiteVelUpdates = false });

                // A new manager does the read, so the check does not depend on state held by the
                // instance that saved.
                UpdateConfigSettings settings = new UpdateConfigSettingMgr().GetConfigSetting();
                Assert.Equal(new[] { false, true, false, false }, new[] { settings.AutoInstallUpdates, settings.AutoInstallOnlyCriticalUpdates, settings.MiteVelUpdates, settings.EnableSelfUpdate });
            });
        }
    }
}
