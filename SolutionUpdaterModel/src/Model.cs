/*
 * Keeps a per-language solution knowledge graph and a folder of PowerShell scripts in step with an
 * update server. Synchronize records the server path and reads the version of the local Turtle
 * knowledge file, or uses "0" when there is none. It then asks the server for a newer file. When a
 * download succeeds, it reloads the shared static SolutionKnowledge graph and reconciles the
 * scripts folder: scripts the graph references but which are absent on disk are downloaded, and
 * .ps1 files the graph no longer references are deleted. Downloads and failures are reported as
 * metric entries. The update server address itself can be read from a schema-validated
 * Contacts.xml chosen by the current region and culture.
 */
namespace Solution.Updater.Model
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.ServiceModel;
    using System.Text;
    using System.Xml;
    using System.Xml.Schema;

    using Solution.InferenceEngineCore.Graphs;
    using Solution.InferenceEngineCore.Helpers;
    using Solution.ServiceCore.Helpers;
    using Solution.ServiceCore.LogEntries;
    using Solution.Updater.Model.ServiceReference;
    using Solution.Types.Logger;

    using MiteVel.Utilities.VCUtilities;
    using MiteVelToolkit.APIs;
    using MiteVelToolkit.App.AppCore;
    using MiteVelToolkit.Localization;
    using VDS.RDF.Parsing;

    /// <summary>
    /// One script referenced by the knowledge graph: its file name (relative both to the local
    /// scripts folder and to the server's Scripts path), whether its node is typed Triage or
    /// Solution, the node id with "sc:" removed, and the problem-set version carried into metrics.
    /// </summary>
    [DebuggerDisplay("Type = {ScriptType}, Id = {Id}, Url = {ScriptUrl}, Version = {Version}")]
    internal class ScriptDownloadData
    {
        public ScriptType ScriptType { get; set; }

        public string ScriptUrl { get; set; }

        public string Id { get; set; }

        /// <summary>
        /// Taken from the graph's problem-set version, or 0 when that is null, so every entry in
        /// one list carries the same value.
        /// </summary>
        public int Version { get; set; }
    }

    /// <summary>
    /// Treats two entries as the same script when their ScriptUrl strings are equal (ordinal,
    /// case-sensitive). Distinct in GetScriptList therefore keeps the first entry per file name,
    /// even if ids or types differ. GetHashCode uses the same field so that it agrees with Equals.
    /// </summary>
    internal class ScriptDownloadDataComparer : IEqualityComparer<ScriptDownloadData>
    {
        public bool Equals(ScriptDownloadData x, ScriptDownloadData y)
        {
            return string.Equals(x.ScriptUrl, y.ScriptUrl);
        }

        public int GetHashCode(ScriptDownloadData obj)
        {
            return obj.ScriptUrl.GetHashCode();
        }
    }

    public class SolutionUpdater
    {
        #region Fields

        private static readonly LoggerEx Logger = LoggerEx.Instance;

        protected static TurtleParser TurtleParser = new TurtleParser();

        /// <summary>
        /// Localization support.
        /// </summary>
        private static ILocalizationSupport _locationSupport = ApplicationService.GetInstanceOf<ILocalizationSupport>();

        private const string ClientServiceIncrementalPath = "/ClientService/ClientService.svc";

        private static ClientServiceClient _client;
        /// <summary>
        /// Set by Synchronize from the caller and later replaced by GetSolutionKnowledgeFromServer
        /// with the folder of the knowledge download URL. It is always stored without trailing
        /// slashes.
        /// </summary>
        private static string _baseServerPath;

        /// <summary>
        /// The graph that holds all the service knowledge.
        /// </summary>
        protected static SolutionsGraph SolutionKnowledge;
        private static EndpointAddress ServiceEndpointAddress;

        #endregion Fields

        /// <summary>
        /// Gets Contacts.xml file path.
        /// </summary>
        public static string ContactsFile
        {
            // Builds ContactXmlFilePath + Contact\langregion\<region>\<culture>\Contacts.xml by
            // direct appending, so the base path must already end in a separator. For region "US"
            // and culture "en-US" this ends in Contact\langregion\US\en-US\Contacts.xml. Returns
            // null when no localization service was resolved at type initialization.
            get
            {
                if (_locationSupport != null)
                {
                    StringBuilder contactsFile = new StringBuilder(VCPathManager.ContactXmlFilePath);
                    contactsFile.Append(@"Contact\langregion\");
                    contactsFile.Append(_locationSupport.GetCurrentRegion());
                    contactsFile.Append(@"\");
                    contactsFile.Append(_locationSupport.GetCurrentCultureName());
                    contactsFile.Append(@"\Contacts.xml");
                    return contactsFile.ToString();
                }

                return null;
            }
        }

        /// <summary>
        /// URL for Service
        /// </summary>
        public static string BaseServerPath
        {
            get
            {
                return _baseServerPath;
            }
            set
            {
                // Trimming keeps the "/Scripts/" suffix, the service path and the "/?v=" query
                // from producing a double slash: "x/" and "x//" both become "x".
                _baseServerPath = value == null ? null : value.TrimEnd('/');
            }
        }

        private static string ScriptUrlPath
        {
            get
            {
                // With a null BaseServerPath, concatenation yields just "/Scripts/".
                return BaseServerPath + @"/Scripts/";
            }
        }

        private static string ClientServicePath
        {
            get
            {
                return BaseServerPath + ClientServiceIncrementalPath;
            }
        }

        #region Public Methods

        public static void Synchronize(string endPointPath)
        {
            // The path is stored before the null check, so a null argument also clears
            // BaseServerPath.
            BaseServerPath = endPointPath;
            Logger.Trace("SolutionUpdater.Synchronize()");

            if (endPointPath != null)
            {
                Logger.Info("Service address set to \"{0}\"", endPointPath);
            }
            else
            {
                Logger.Error("Updater Service address is null.  Exiting....");
                return;
            }

            // The knowledge file path depends on the UI language. A missing file sends version "0"
            // in the server query.
            string knowledgeFilename = KnowledgeStoreFileHelper.FullFilePath(UserContextHelper.Language);
            string version = "0";
            if (File.Exists(knowledgeFilename))
            {
                version = GetKnowledgeVersion(knowledgeFilename);
            }

            // Download latest knowledge if available
            if (GetSolutionKnowledgeFromServer(version))
            {
                // Reload and script reconciliation run only after a new knowledge file was
                // downloaded and parsed. GetScriptList reads SolutionKnowledge, so the graph must
                // be loaded first; when nothing new arrives, the scripts folder is left untouched.
                InitializeKnowledgeStore();
                UpdateScripts();
            }
        }

        /// <summary>
        /// Gets the solution knowledge version from a local file in human-readable format (Turtle, etc).
        /// </summary>
        private static string GetKnowledgeVersion(string filename)
        {
            // The whole file is decrypted and parsed just to read its version. A read or parse
            // error here has no catch and propagates out of Synchronize. Invariant culture keeps
            // the number free of group separators.
            SolutionsGraph solutionKnowledge = LoadGraphFromTurtleFile(filename);
            return solutionKnowledge.GetVersion().ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets the list of scripts from the database and identifies missing scripts, then downloads them.
        /// Then it gets the old scripts and deletes them.
        /// </summary>
        private static void UpdateScripts()
        {
            // The same list drives both steps. Downloads run before deletion, and deletion
            // compares by file name, so scripts just fetched are kept.
            List<ScriptDownloadData> scriptList = GetScriptList();

            IEnumerable<ScriptDownloadData> missingScripts = GetMissingScripts(scriptList);
            DownloadMissingScripts(missingScripts);

            IEnumerable<string> unusedScripts = GetUnusedScripts(scriptList);
            RemoveOldScripts(unusedScripts);
        }

        /// <summary>
        /// Get the Update URL from the Contacts file
        /// </summary>
        public static string GetUpdateURL()
        {
            // Returns whatever GetUpdateServerUrlFromContactsXml gives: null, an empty string or
            // the UpdateServer text.
            string strUpdateServerURL = string.Empty;
            // Use URL from the CONTACTS file instead of [Client_Service] section
            strUpdateServerURL = SolutionUpdater.GetUpdateServerUrlFromContactsXml();
            return strUpdateServerURL;
        }

        /// <summary>
        /// Get a list of triples for all the ScriptUri properties.
        /// </summary>
        private static List<ScriptDownloadData> GetScriptList()
        {
            // Every triple whose predicate is sc:ActionUri. The subject is the action node and the
            // object names the script.
            var scriptTriples = SolutionKnowledge.GetTriplesWithPredicate(SolutionKnowledge.CreateUriNode("sc:ActionUri")).ToList();

            // Pairs each action triple with the rdf:type triples of the same subject and keeps
            // Triage and Solution subjects only. Replace strips every "sc:" occurrence, not just a
            // leading one. Example: subject sc:S1 typed sc:Solution with object sc:FixNet gives
            // ScriptUrl "FixNet.ps1", Id "S1" and type Solution. A subject typed both ways yields
            // two entries with one URL, and Distinct keeps the first.
            var scripts = scriptTriples
                              .SelectMany(scriptTriple => SolutionKnowledge.GetTriplesWithSubjectPredicate(scriptTriple.Subject, SolutionKnowledge.RdfTypeNode), (scriptTriple, subjectTriple) => new { scriptTriple, subjectTriple })
                              .Where(t => t.subjectTriple.Object.ForceTerseNamespace() == "sc:Triage" || t.subjectTriple.Object.ForceTerseNamespace() == "sc:Solution")
                              .Select(t => new ScriptDownloadData
                                               {
                                                   ScriptUrl = t.scriptTriple.Object.ForceTerseNamespace().Replace("sc:", string.Empty) + ".ps1",
                                                   ScriptType = t.subjectTriple.Object.ForceTerseNamespace() == "sc:Triage" ? ScriptType.Diagnostic : ScriptType.Solution,
                                                   Id = t.scriptTriple.Subject.ForceTerseNamespace().Replace("sc:", string.Empty),
                                                   Version = SolutionKnowledge.GetProblemSetVersion() ?? 0
                                               })
                              .Distinct(new ScriptDownloadDataComparer())
                              .ToList();

            return scripts;
        }

        /// <summary>
        /// Gets the local solution knowledge from the Turtle file.
        /// </summary>
        private static void InitializeKnowledgeStore()
        {
            // Uses the same language-based path that Synchronize checked and the download wrote,
            // so the graph reflects the file just fetched.
            string filename = KnowledgeStoreFileHelper.FullFilePath(UserContextHelper.Language);
            SolutionKnowledge = LoadGraphFromTurtleFile(filename);
        }

        /// <summary>
        /// Loads a SolutionsGraph object from a Turtle (human-readable) file.
        /// </summary>
        protected static SolutionsGraph LoadGraphFromTurtleFile(string turtleFileName)
        {
            SolutionsGraph solutionKnowledge = new SolutionsGraph();
            // File contents pass through CryptFileHelper.ReadFile before Turtle parsing. Read and
            // parse errors are left to the caller.
            solutionKnowledge.LoadFromTurtleString(CryptFileHelper.ReadFile(turtleFileName));
            return solutionKnowledge;
        }

        private static IEnumerable<ScriptDownloadData> GetMissingScripts(IEnumerable<ScriptDownloadData> scripts)
        {
            // Only existence is checked: a script already on disk is not fetched again, whatever
            // its Version.
            List<ScriptDownloadData> missing = scripts.Where(script => !File.Exists(Path.Combine(ConfigHelper.ScriptsFolder, script.ScriptUrl))).ToList();
            return missing;
        }

        private static void DownloadMissingScripts(IEnumerable<ScriptDownloadData> missingScripts)
        {
            foreach (ScriptDownloadData missingScript in missingScripts)
            {
                // DownloadScript catches its own errors, so one failed script does not stop the
                // others.
                DownloadScript(missingScript);
            }
        }

        private static void DownloadScript(ScriptDownloadData missingScript)
        {
            try
            {
                Logger.Trace("Downloading script file {0} from {1}", missingScript, ScriptUrlPath);
                // ScriptUrl comes from graph content. Names that resolve outside the scripts
                // folder, such as "..\x.ps1", are refused with only a log entry and no failure
                // metric.
                if (!IsInScriptsFolder(missingScript.ScriptUrl))
                {
                    Logger.Error("Script file {0} is outside the scripts folder", missingScript);
                    return;
                }

                WebClient webClient = new WebClient();
                // ScriptUrlPath ends in '/', which Path.Combine accepts as a separator, so the
                // source becomes "<base>/Scripts/FixNet.ps1" without a backslash. The success
                // metric is logged only after DownloadFile returns.
                webClient.DownloadFile(Path.Combine(ScriptUrlPath, missingScript.ScriptUrl), Path.Combine(ConfigHelper.ScriptsFolder, missingScript.ScriptUrl));
                LogMetricScriptDownloaded(missingScript);
            }
            catch (Exception exception)
            {
                // A 404 is recognized only by the exception message containing "404". Every
                // failure, 404 or not, then logs a failure metric with the script's full URL.
                if (exception.Message.Contains("404"))
                {
                    Logger.Error("File {0} not found on server", missingScript);
                }
                else
                {
                    Logger.ErrorException(string.Format("Error downloading Script file {0}", missingScript), exception);
                }

                switch (missingScript.ScriptType)
                {
                    case ScriptType.Diagnostic:
                        TerraIMetricEntry.LogItem(new DiagnosticScriptDownloadFailure() { DiagnosticID = missingScript.Id, ProblemSetVersion = missingScript.Version, URL = Path.Combine(ScriptUrlPath, missingScript.ScriptUrl) });
                        break;

                    case ScriptType.Solution:
                        TerraIMetricEntry.LogItem(new SolutionScriptDownloadFailure() { SolutionID = missingScript.Id, ProblemSetVersion = missingScript.Version, URL = Path.Combine(ScriptUrlPath, missingScript.ScriptUrl) });
                        break;
                }
            }
        }

        private static bool IsInScriptsFolder(string fileName)
        {
            string folder = ConfigHelper.ScriptsFolder;
            // A null or empty folder means the current directory. The base is given exactly one
            // trailing separator, so a sibling like "C:\S2" cannot match the prefix "C:\S\".
            // Example: "a.ps1" resolves to "C:\S\a.ps1" and passes, while "..\x.ps1" resolves to
            // "C:\x.ps1" and fails. A rooted fileName replaces the base in Path.Combine and is
            // judged by its own location.
            string baseFolder = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(baseFolder, fileName));
            return fullPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase);
        }

        private static void LogMetricScriptDownloaded(ScriptDownloadData downloadedScript)
        {
            switch (downloadedScript.ScriptType)
            {
                case ScriptType.Diagnostic:
                    TerraIMetricEntry.LogItem(new DiagnosticScriptDownloaded() { DiagnosticID = downloadedScript.Id, ProblemSetVersion = downloadedScript.Version });
                    break;
                case ScriptType.Solution:
                    TerraIMetricEntry.LogItem(new SolutionScriptDownloaded() { SolutionID = downloadedScript.Id, ProblemSetVersion = downloadedScript.Version });
                    break;
            }
        }

        private static IEnumerable<string> GetUnusedScripts(IEnumerable<ScriptDownloadData> scripts)
        {
            // Only top-level *.ps1 files are considered. Except compares names case-sensitively,
            // so a file is kept only when its name matches a graph ScriptUrl exactly.
            List<string> scriptFiles = Directory.GetFiles(ConfigHelper.ScriptsFolder, "*.ps1").ToList();
            scriptFiles = scriptFiles.Select(Path.GetFileName).ToList();
            List<string> unused = scriptFiles.Except(scripts.Select(s => s.ScriptUrl)).ToList();
            return unused;
        }

        private static void RemoveOldScripts(IEnumerable<string> unusedScripts)
        {
            foreach (string unusedScript in unusedScripts)
            {
                RemoveOldScript(unusedScript);
            }
        }

        private static void RemoveOldScript(string unusedScript)
        {
            try
            {
                Logger.Trace("Removing unused script file {0}", unusedScript);
                // A failed delete is logged and the remaining files are still processed.
                File.Delete(Path.Combine(ConfigHelper.ScriptsFolder, unusedScript));
            }
            catch (Exception exception)
            {
                Logger.ErrorException(string.Format("Error removing Script file {0}", unusedScript), exception);
            }
        }

        /// <summary>
        /// Get latest solution knowledge from server.
        /// </summary>
        /// <param name="version">Version number of the current Solution Knowledge.</param>
        /// <returns>True if the knowledge store was downloaded, False if it is up to date or on network or file errors.</returns>
        private static bool GetSolutionKnowledgeFromServer(string version)
        {
            string filename = KnowledgeStoreFileHelper.FullFilePath(UserContextHelper.Language);
            // The backup sits beside the knowledge file with the same name and a .bak extension.
            // It lets the catch block restore the previous file.
            string filenamebak = Path.ChangeExtension(filename, ".bak");
            Logger.Trace("Getting latest solution knowledge from {0}", ClientServicePath);
            // This text is what the failure metric reports if GetKnowledgeUrl throws before
            // returning.
            string url = "Unable to resolve download URL";
            try
            {
                url = GetKnowledgeUrl(version, UserContextHelper.Language);

                // Null means the server answered 204 No Content for this version and language.
                if (url == null)
                {
                    Logger.Trace("Knowledge is up to date. Nothing to do.");
                    return false;
                }

                // Rebases the server path on the folder of the download URL, so scripts are later
                // fetched from that folder's Scripts subpath. Example: a URL ending
                // ".../kb/store.ttl" leaves ".../kb/", which the setter trims to ".../kb".
                BaseServerPath = url.Substring(0, url.Length - Path.GetFileName(url).Length);

                if (!string.IsNullOrEmpty(url))
                {
                    Logger.Trace("Knowledge URL provided is {0}", url);

                    if (File.Exists(filename))
                    {
                        // The current file is moved aside rather than copied. File.Move throws if
                        // a .bak already exists, which leads into the catch block.
                        File.Move(filename, filenamebak);
                    }

                    // Download and replace knowledge file.
                    using (WebClient wc = new WebClient())
                    {
                        wc.DownloadFile(url, filename);

                        // Validate solution knowledge contents (avoids further updater loops retrying same bad file).
                        SolutionsGraph contents = new SolutionsGraph();
                        // Parsing right after download makes an unreadable file throw here. The
                        // catch then restores the backup and returns false, so scripts are not
                        // reconciled against a bad graph.
                        contents.LoadFromTurtleString(CryptFileHelper.ReadFile(filename));
                        int serverversion = contents.GetVersion();
                        Logger.Trace("New KnowledgeStore version {0} downloaded", serverversion);
                    }

                    if (File.Exists(filenamebak))
                    {
                        // The backup is dropped only once the new file has parsed.
                        File.Delete(filenamebak);
                    }
                }
                else
                {
                    Logger.Trace("KnowledgeStore version {0} has not changed.", version);
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.ErrorException("ServiceClient:GetSolutionKnowledgeFromServer() Failed to download or replace the knowledge store!", e);
                // Any failure in the try block, whether the query, the move, the download or the
                // parse, logs this metric with the URL known at that point.
                TerraIMetricEntry.LogItem(new KnowledgeSetDownloadFailure() { URL = url });

                // Replace old knowledge
                if (File.Exists(filenamebak))
                {
                    // A partly written or unparsable new file is deleted before the backup is
                    // moved back. With no backup, as on a first install, nothing is restored.
                    if (File.Exists(filename))
                    {
                        File.Delete(filename);
                    }

                    File.Move(filenamebak, filename);
                }
            }

            return false;
        }

        private static string GetKnowledgeUrl(string version, string lang)
        {
            // Ask the server for the knowledge download URL, if an update exists
            // e.g.: http://server.example/?v=1331494081987&l=en-US
            // Where the response is a string containing the download URL
            var wc = String.Format("{2}/?v={0}&l={1}", version, lang, BaseServerPath);
            // Example query: "<base>/?v=42&l=en-US". Status 204 means no update; any other
            // successful response body is taken as the download URL.
            WebRequest Wrequest = WebRequest.Create(wc);
            WebResponse Wresponse = Wrequest.GetResponse();

            if (((HttpWebResponse)Wresponse).StatusCode == HttpStatusCode.NoContent)
            {
                // No updates, nothing to do
                return null;
            }
            else
            {
                TextReader textReader = new StreamReader(Wrequest.GetResponse().GetResponseStream());
                string responseUrl = textReader.ReadToEnd();
                return responseUrl;
            }
        }

        /// <summary>
        /// Root directory of the application.
        /// </summary>
        /// <returns>Application root directory.</returns>
        private static string AppRootDirectory()
        {
            // BaseDirectory ends in a separator. UriBuilder and UnescapeDataString turn it into a
            // plain path with escapes such as %20 decoded, and GetDirectoryName then drops only
            // the trailing separator, giving the application folder itself.
            string strExePath = AppDomain.CurrentDomain.BaseDirectory;
            UriBuilder bassURI = new UriBuilder(strExePath);
            string path2 = Uri.UnescapeDataString(bassURI.Path);
            return Path.GetDirectoryName(path2);
        }

        /// <summary>
        /// Function to get Update URL from ContactsXml File
        /// </summary>
        /// <returns>String</returns>
        public static string GetUpdateServerUrlFromContactsXml()
        {
            string sRootLocation = AppRootDirectory();
            string contactsXmlFilePath = ContactsFile;
            if (contactsXmlFilePath == null)
            {
                // Null here and for a missing xml or xsd file; an empty string for failed
                // validation, no matching node or any exception.
                return null;
            }

            try
            {
                string xmlFile = contactsXmlFilePath;
                // The schema is expected beside the executable.
                string xsdFile = sRootLocation + '\\' + "Contacts.xsd";

                if (!File.Exists(xmlFile))
                {
                    Logger.Error("The file: " + xmlFile + " does not exist.");
                    return null;
                }

                if (!File.Exists(xsdFile))
                {
                    Logger.Error("The file: " + xsdFile + " does not exist.");
                    return null;
                }

                Logger.Trace("Validating {0} against {1}.", xmlFile, xsdFile);
                XsdValidation xsdValidation = new XsdValidation(xmlFile, xsdFile);
                // Values are read only after the XsdValidation result is true.
                if (xsdValidation.Result)
                {
                    XmlDocument xdoc = new XmlDocument();
                    xdoc.Load(contactsXmlFilePath);
                    // The root must be named exactly "Contacts" (XPath is case-sensitive). If it
                    // is absent, contactsNode is null, and the resulting exception is caught and
                    // yields an empty string.
                    XmlNode contactsNode = xdoc.SelectSingleNode("Contacts");
                    foreach (XmlNode contactXmlNode in contactsNode.ChildNodes)
                    {
                        if (string.Compare(contactXmlNode.Name, "VCSolutionSection", System.StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            foreach (XmlNode childNode in contactXmlNode.ChildNodes)
                            {
                                // Section and child names match case-insensitively. The first
                                // UpdateServer found, in document order, is returned as raw inner
                                // text.
                                if (string.Compare(childNode.Name, "UpdateServer", System.StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    Logger.Trace("Found server: {0}", childNode.InnerText);
                                    return childNode.InnerText;
                                }
                            }
                        }
                    }
                }
                else
                {
                    Logger.Error("Contacts.xml failed schema validation.");
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Exception reading Contacts.xml.", ex);
            }

            return string.Empty;
        }

        #endregion Public Methods
    }

    /// <summary>
    /// Chosen from the rdf:type of a script's node: Triage maps to Diagnostic and Solution to
    /// Solution. It decides which download and failure metric types are logged.
    /// </summary>
    enum ScriptType
    {
        Diagnostic,

        Solution
    }
}
