/*
 * Tests the shared utilities: the software catalog database, the XML wrapper and record reader,
 * resource and region lookup from a language folder, the product's registry values, AES and RSA
 * file decryption, and the CRC-32 of a patch file. Parallel runs are turned off for the assembly
 * because several tests change process-wide state: the ProgramData variable, the current directory
 * and a Configuration.xml beside the test binaries. NewFolder supplies one GUID-named temporary
 * folder per call, and none of these folders is deleted afterwards.
 */
using System;
using System.IO;
using System.Linq;
using CryptographicException = System.Security.Cryptography.CryptographicException;
using System.Text;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MiteVel.Utilities.Tests
{
    public class UtilitiesTests
    {
        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Builds a catalog item in which every public string property holds its own name plus "1",
        /// so the SMID and release lookups below find it by "SMID1" and "ReleaseID1". Version is
        /// then overwritten, since it is the field the test changes.
        /// </summary>
        private static SoftwareInformation Item(string version)
        {
            var item = new SoftwareInformation();
            // Reflection fills every string column, including any added later; properties of other
            // types keep their defaults.
            foreach (var property in typeof(SoftwareInformation).GetProperties().Where(p => p.PropertyType == typeof(string)))
            {
                property.SetValue(item, property.Name + "1");
            }
            item.Version = version;
            return item;
        }

        [Fact]
        public void TheSoftwareCatalogIsCreatedFilledQueriedUpdatedAndEmptied()
        {
            // An empty ProgramData folder gives the catalog a new database file with no earlier
            // rows.
            Environment.SetEnvironmentVariable("ProgramData", NewFolder());
            var catalog = new SoftwareInformationFactory();
            // Tables must exist before ValidDatabase reports true and before any insert succeeds.
            catalog.CreateAllTables();
            Assert.True(catalog.ValidDatabase());

            SoftwareInformation item = Item("1.0");
            catalog.InsertTable(new[] { item });
            // The category, its localized name and the item's localized name and summary are
            // inserted separately. The lookup joins them through SMID "SMID1", category "3" and
            // release "ReleaseID1", giving name "Paint" and main category "Graphics".
            catalog.InsertCategoryInfo(new SoftwareCategory { SMID = "SMID1", CategoryID = "3", MainCategoryID = "0" });
            catalog.InsertLocalizedCategory(new SoftwareLocationInfo { Categroyid = "3", en_US = "Graphics" });
            catalog.InsertLocalization(new SoftwareNameSummary { SMID = "SMID1", ReleaseId = "ReleaseID1", Language = "en_US", Name = "Paint", Summary = "Draws" });

            // The two language arguments and the region select the en_US name inserted above.
            SoftwareInformation found = catalog.Getsoftware("SMID1", "ReleaseID1", "en_US", "en_US", "US");
            Assert.Equal(new[] { "1.0", "Paint", "Graphics" }, new[] { found.Version, found.Name, found.MainCategory.CategoryName });

            item.Version = "2.0";
            // UpdateTable stores the changed Version for the same item, 1.0 becoming 2.0, and the
            // lookup by release ID reads it back.
            Assert.True(catalog.UpdateTable(item));
            Assert.Equal("2.0", catalog.GetsoftwareByReleaseID("ReleaseID1").Version);

            // After the delete, the release is gone. The category lookup for its SMID still
            // returns an object, but its CategoryID is empty.
            Assert.True(catalog.DeleteSofteware(item));
            Assert.False(catalog.IsExistSoftwareItem("ReleaseID1"));
            Assert.Equal(string.Empty, catalog.GetSoftwareCategory("SMID1").CategoryID);
        }

        [Fact]
        public void ACatalogFileThatIsThereButLacksTheTablesIsNotValid()
        {
            string data = NewFolder();
            Environment.SetEnvironmentVariable("ProgramData", data);
            Directory.CreateDirectory(VCPathManager.VCProgramDataPath);
            // Writes an empty file at the database path. The path is formed by plain
            // concatenation, which relies on VCProgramDataPath ending in a separator.
            File.WriteAllText(VCPathManager.VCProgramDataPath + "SoftwareInformation.db", string.Empty);
            var catalog = new SoftwareInformationFactory();
            // CreateAllTables on an existing empty file does not make the database valid, and a
            // lookup on it returns false instead of throwing.
            catalog.CreateAllTables();
            Assert.False(catalog.ValidDatabase());
            Assert.False(catalog.IsExistSoftwareItem("ReleaseID1"));
        }

        [Fact]
        public void XmlIsSavedOnThisMachinesDriveAndNotForAnEmptyPath()
        {
            var xml = new XMLWrapper();
            xml.LoadXml("<RootNode/>");
            xml.NewChild("RSOC", "80");
            // The "sub" folder does not exist yet, so the save that returns true has created it.
            string file = Path.Combine(NewFolder(), "sub", "log.xml");
            Assert.True(xml.SaveXml(file));
            Assert.Contains("<RSOC>80</RSOC>", File.ReadAllText(file));
            // An empty path is reported as lacking space rather than causing an exception.
            Assert.False(xml.IsRemainingSpaceEnough(string.Empty));

            // Setting Encoding makes the string form start with a declaration in that encoding.
            // Two calls in a row give identical text, so saving to a string leaves the document
            // unchanged.
            xml.Encoding = "utf-8";
            string saved = xml.SaveXmlToString();
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", saved);
            Assert.Equal(saved, xml.SaveXmlToString());
            string folder = Environment.CurrentDirectory;
            // A bare file name resolves against the current directory. That directory is
            // process-wide, so it is switched to a new folder here and restored in finally.
            Environment.CurrentDirectory = NewFolder();
            try
            {
                Assert.True(xml.SaveXml("log.xml"));
                Assert.Contains("<RSOC>80</RSOC>", File.ReadAllText("log.xml"));
            }
            finally
            {
                Environment.CurrentDirectory = folder;
            }
        }

        [Fact]
        public void ALoadedDocumentKeepsItsDeclarationAndCommentsWhenItsRootIsRenamed()
        {
            var xml = new XMLWrapper();
            // The declaration's encoding is read into Encoding. Renaming the root through Tag
            // keeps the declaration, the comment before the root, the attribute and the child, and
            // self-closed tags are written with a space before "/>".
            xml.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><!-- saved --><Old a=\"1\"><X /></Old>");
            Assert.Equal("utf-8", xml.Encoding);
            xml.Tag = "New";
            Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-8\"?><!-- saved --><New a=\"1\"><X /></New>", xml.SaveXmlToString());
        }

        [Fact]
        public void ChildrenAreDeletedByValueAndNodesAreFoundByAttributeAnywhereAfterTheStart()
        {
            var xml = new XMLWrapper();
            xml.LoadXml("<Log><!-- saved --><Item id=\"1\"/><Item id=\"1\"/><Item id=\"2\">text</Item><Item><id>1</id></Item></Log>");
            // Removes every child whose id is "1", whether the id is an attribute or a child
            // element: three of the four Items here. The comment node and the Item with id 2 stay.
            Assert.True(xml.DeleteChild("id", "1"));
            Assert.Equal("<Log><!-- saved --><Item id=\"2\">text</Item></Log>", xml.GetXml());

            xml.LoadXml("<Doc><A><B><C /></B></A><D /><D id=\"y\" /></Doc>");
            // The name "d" matches the element D regardless of case. The first D has no id, so the
            // search moves on to the second, which becomes the current node read by GetAttrValue.
            Assert.True(xml.SearchForAttribute2(null, "d", "id", "y"));
            Assert.Equal("y", xml.GetAttrValue("id"));

            var record = new XmlUtilities.Xml();
            record.LoadXml("<Doc><Rec><A><B><C /></B></A></Rec><Rec><Name>x</Name><Size>2</Size></Rec></Doc>");
            // FindNextRecord passes over the first Rec, whose nested A/B/C holds no Name, and
            // returns the record with Name "x", whose Size reads "2".
            Assert.Equal("2", record.FindNextRecord("Name", "x").GetChildContent("Size"));

            // A self-closed element is told apart from an explicitly closed empty one.
            xml.LoadXml("<Set><A id=\"1\" /><B id=\"2\"></B><C>text</C></Set>");
            // The flag starts true, so the false seen after reading the self-closed A was set by
            // the call. For the explicitly closed B it comes back true.
            bool update = true;
            xml.GetChildContent("A", ref update);
            Assert.False(update);
            xml.GetChildContentsByAttribute("B", "id", "2", ref update);
            Assert.True(update);
            // Deleting the last child empties C's content but keeps the element as <C></C>, while
            // A and B keep their written forms.
            Assert.True(xml.DeleteLastChild());
            Assert.Equal("<Set><A id=\"1\" /><B id=\"2\"></B><C></C></Set>", xml.GetXml());
        }

        [Fact]
        public void TextsAndRegionComeFromTheLanguageFolder()
        {
            // The path ends in a region folder and then a culture folder, "CA" and "fr-CA".
            // CultureFolder is the last segment, and the region enum is derived from the one above
            // it.
            string language = Path.Combine(NewFolder(), "CA", "fr-CA");
            Directory.CreateDirectory(language);
            // The resource file is named after its resource set, so a key missing from it, or a
            // set with no file, yields an empty string.
            File.WriteAllText(Path.Combine(language, "PELVOVANResource.resx"),
                "<root><data name=\"Checking\" xml:space=\"preserve\"><value>Vérification</value></data></root>");
            var common = new VCCommonFunc(language, false);
            Assert.Equal("Vérification", common.ReadResourceValue("PELVOVANResource", "Checking"));
            Assert.Equal(string.Empty, common.ReadResourceValue("PELVOVANResource", "Missing"));
            Assert.Equal(string.Empty, common.ReadResourceValue("PELVOVANButtonResource", "Checking"));
            Assert.Equal("fr-CA", common.CultureFolder);
            Assert.Equal(Region.VOU, common.GetRegionEnumValue());
            // The JP path is never created, so the region is taken from the path text alone.
            Assert.Equal(Region.VOJ, new VCCommonFunc(Path.Combine("Contact", "langregion", "JP", "ja-JP"), false).GetRegionEnumValue());
        }

        [Fact]
        public void TheProductsRegistryValuesAreWrittenReadAndDeleted()
        {
            // After the delete, the value counts as absent and a read returns an empty string.
            Assert.True(VCCommonFunc.SetRegistryValue("PBPercent", "40"));
            Assert.Equal("40", VCCommonFunc.GetRegistryValue("PBPercent"));
            Assert.True(VCCommonFunc.DeleteRegistryValue("PBPercent"));
            Assert.False(VCCommonFunc.IsRegistryValueExistent("PBPercent"));
            Assert.Equal(string.Empty, VCCommonFunc.GetRegistryValue("PBPercent"));

            string guid = string.Empty;
            // The first call fills guid through the ref parameter. The second call passes a
            // different value and gets the same one back, so an existing value is returned rather
            // than overwritten.
            Assert.True(VCCommonFunc.SetMetricsRegistryValue("GUID", ref guid));
            string again = "other";
            Assert.True(VCCommonFunc.SetMetricsRegistryValue("GUID", ref again));
            Assert.Equal(guid, again);
        }

        [Fact]
        public void AesRoundTripsWithTheConfiguredKeyAndFailsAsAWrongKeyWithout()
        {
            // Configuration.xml beside the test binaries supplies the key, and finally deletes it
            // so it does not outlive this test.
            string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configuration.xml");
            string cached = Path.Combine(NewFolder(), "hottopics.xml");
            File.WriteAllText(cached, "<hottopics/>");
            try
            {
                // The key is read as base64 from the value attribute of Aes/Key.
                File.WriteAllText(config, "<Configuration><Aes><Key value=\"" + Convert.ToBase64String(new byte[32]) + "\"/></Aes></Configuration>");
                // With the file present, the same key drives file encryption, content decryption
                // and a string round trip between a new Aes and CreateAESEncryptionObject.
                Assert.True(Aes.EncryptFile(cached, cached + ".enc"));
                Assert.Equal("<hottopics/>", Aes.GetDecryptedContent(cached + ".enc"));
                string cipher = new Aes().Encrypt("metrics");
                Assert.Equal("metrics", Aes.CreateAESEncryptionObject().Decrypt(cipher));

                // Without the file, decrypting the earlier cipher throws CryptographicException as
                // a wrong key would, and text that is not base64 throws FormatException.
                File.Delete(config);
                Assert.Throws<CryptographicException>(() => new Aes().Decrypt(cipher));
                Assert.Throws<FormatException>(() => new Aes().Decrypt("<plain/>"));
                MemoryStream content = new MemoryStream();
                // The file helpers report the failure by returning false. The RSA helper leaves
                // its ref argument at "kept".
                Assert.False(Aes.DecryptFile(cached + ".enc", ref content));
                string text = "kept";
                Assert.False(Rsa.DecryptFileToString(cached + ".enc", ref text));
                Assert.Equal("kept", text);
            }
            finally
            {
                File.Delete(config);
            }
        }

        [Fact]
        public void ThePatchChecksumIsTheCrc32OfTheFile()
        {
            string file = Path.Combine(NewFolder(), "patch.exe");
            File.WriteAllBytes(file, Encoding.ASCII.GetBytes("123456789"));
            // The ASCII bytes "123456789" are the standard CRC-32 check input, and their CRC is
            // 0xCBF43926, the same value the catalogs in the other tests give as CRC.
            Assert.Equal(0xCBF43926u, FileCrc.FileCRC(file));
        }
    }
}
