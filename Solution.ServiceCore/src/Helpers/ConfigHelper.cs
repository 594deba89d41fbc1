using System.IO;
using MiteVelToolkit.KnownPath;

namespace Solution.ServiceCore.Helpers
{
    /// <summary>
    /// The folders of the solution engine, under one CareToolkit folder in the common application
    /// data unless RootFolder names another. Each folder is created when it is first asked for, as
    /// the watchers need it to exist before they watch it.
    /// </summary>
    public static class ConfigHelper
    {
        private static string _rootFolder;

        public static string RootFolder
        {
            get
            {
                return _rootFolder ?? Path.Combine(
                    new KnownPathManager().GetKnownPath(KnownPathManager.PathEnum.ProgramData), "PELVOVAN Care", "CareToolkit");
            }
            set { _rootFolder = value; }
        }

        /// <summary>The knowledge stores (KnowledgeStore.&lt;language&gt;.ttl) and the user context.</summary>
        public static string KnowledgeStoreFolder
        {
            get { return Folder("KnowledgeStore"); }
        }

        /// <summary>Where symptom, fix report and feedback files are dropped for the engine.</summary>
        public static string SymptomsFolder
        {
            get { return Folder("SymptomStore"); }
        }

        /// <summary>Where the engine writes Inferences.xml.</summary>
        public static string InferencesFolder
        {
            get { return Folder("Inferences"); }
        }

        /// <summary>The diagnostic and fix scripts named by the knowledge.</summary>
        public static string ScriptsFolder
        {
            get { return Folder("Scripts"); }
        }

        public static string UserContextFullPath
        {
            get { return Path.Combine(KnowledgeStoreFolder, "UserContext.ttl"); }
        }

        private static string Folder(string name)
        {
            var folder = Path.Combine(RootFolder, name);
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
