/*
 * Keeps the current inference knowledge base loaded from Inferences.xml in the configured
 * inferences folder and reloads it when that file changes. The constructor starts a
 * FileSystemWatcher and a first background check. Change and create events queue
 * CheckInferenceFiles on a task, which pauses the watcher, reads the file with retries and, only
 * when the content differs, assigns Inferences. That assignment moves the old value into
 * PreviousInferences and raises InferenceChanged. FetchProblemSolutions locks on the instance, so
 * overlapping imports run one after another.
 */
using System;
using System.IO;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using TerraAPI.Providers;
using MiteVelToolkit.Logger;
using Solution.Types.InferenceEngine;
using Solution.ServiceCore.Helpers;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using MiteVelToolkit.App.AppCore;

namespace TerraBL.Providers
{
    [Export(typeof(IInferenceProvider))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    public class InferenceProvider : IInferenceProvider
    {
        #region Contstructors
        public InferenceProvider()
        {
            _taskFactory = new TaskFactory();
            string guid = Solution.ServiceCore.Helpers.ConfigHelper.InferencesFolder;
            // Watches only that exact file name directly in the folder, as IncludeSubdirectories
            // is off.
            _fileWatcher = new FileSystemWatcher(guid, "Inferences.xml");
            _fileWatcher.Changed += ImportNewInferenceFile;
            _fileWatcher.Created += ImportNewInferenceFile;
            _fileWatcher.Error += OnError;
            _fileWatcher.IncludeSubdirectories = false;
            _fileWatcher.EnableRaisingEvents = true;
            // The first load runs in the background, so Inferences can still be null right after
            // construction.
            _taskFactory.StartNew(CheckInferenceFiles);

            // MEF fills imported fields only after the constructor returns, so the logger is
            // resolved here by hand. A later composition or recomposition may replace it.
            if (_logger == null)
            {
                _logger = ApplicationService.GetInstanceOf<ILogger>();
            }
        }

        #endregion

        #region Private Fields
        /// <summary>
        /// AllowDefault lets composition succeed with no logger export, leaving whatever value the
        /// field already holds.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private ILogger _logger;
        private readonly FileSystemWatcher _fileWatcher;
        private readonly TaskFactory _taskFactory;
        private InferenceGram _inferences;
        private bool _importing;
        #endregion

        #region Properties

        /// <summary>
        /// Inferences
        /// </summary>
        public InferenceGram Inferences
        {
            get
            {
                return _inferences;
            }
            set
            {
                // Order matters: the old value is saved before being replaced, and subscribers get
                // the new one. Assigning the same instance still raises the event.
                PreviousInferences = _inferences;
                _inferences = value;
                if (InferenceChanged != null)
                {
                    InferenceChanged(_inferences);
                }
            }
        }

        /// <summary>
        /// The previous inference
        /// </summary>
        public InferenceGram PreviousInferences
        {
            get;
            set;
        }
        #endregion




        #region Events

        /// <summary>
        /// InferenceChanged, event that is fired when a new inference knowledgebase is loaded.
        /// </summary>
        public event InferenceChangedDelegate InferenceChanged;

        /// <summary>
        /// Event for clients to hook to for updates from the engines.
        /// </summary>
        public event InferenceTimestampChangedDelegate InferenceTimestampChanged;
        #endregion


        #region File Watchers
        /// <summary>
        /// Checks the files
        /// </summary>
        private void CheckInferenceFiles()
        {
            DirectoryInfo directory = new DirectoryInfo(Solution.ServiceCore.Helpers.ConfigHelper.InferencesFolder);

            try
            {
                // Events are off during the read so the file being written does not queue further
                // imports. The 750 ms pause gives the writer time to finish before the file is
                // opened.
                _fileWatcher.EnableRaisingEvents = false;
                System.Threading.Thread.Sleep(750);
                // When the file is absent the loop body never runs and Inferences stays as it is.
                foreach (var info in directory.GetFiles("Inferences.xml"))
                {
                    var file = info.FullName;
                    try
                    {
                        FetchProblemSolutions(file);
                    }
                    catch
                    {
                        FetchProblemSolutions(file);
                    }
                }
            }
            finally
            {
                // Runs even if reading throws, so the watcher is always switched back on.
                _importing = false;
                _fileWatcher.EnableRaisingEvents = true;
            }
        }
        
        /// <summary>
        /// On new create this shows that a new inference file is available to be imported.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.IO.FileSystemEventArgs"/> instance containing the event data.</param>
        private void ImportNewInferenceFile(object sender, FileSystemEventArgs e)
        {
            if (!_importing)
            {
                // The import runs on a worker task so the watcher's callback returns at once.
                _taskFactory.StartNew(CheckInferenceFiles);
            }
        }

        /// <summary>
        /// if an error occurs from the file watcher event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnError(object sender, ErrorEventArgs e)
        {
            _logger.Log("InferenceProvider error fired for file watcher: " + e.GetException(), Category.Info, Priority.Low);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Fetches the problem solutions from the existing inference.xml
        /// </summary>
        /// <param name="fullPath"></param>
        private void FetchProblemSolutions(string fullPath)
        {
            // Serializes the imports that separate watcher events can start concurrently.
            lock (this)
            {
                try
                {
                    InferenceGram inferences = ReadInferenceFile(fullPath);

                    // A Compare result of 0 counts as unchanged, so rewriting the file with equal
                    // content raises no InferenceChanged.
                    if (inferences == null || InferenceGram.Compare(_inferences, inferences) == 0)
                    {
                        _logger.Log("No new inference(s) were found", Category.Info, Priority.Low);
                    }
                    else
                    {
                        Inferences = inferences;
                    }

                }
                catch (Exception ex)
                {
                    // This also catches exceptions thrown by InferenceChanged handlers, since the
                    // setter raises the event inside this try.
                    _logger.Log("TerraBL InferenceProvider FetchProblemSolutions has exception: " + ex.Message, Category.Info, Priority.Low);
                }
            }
        }

        private InferenceGram ReadInferenceFile(string file)
        {
            // Trace: each failed read sleeps 250 ms and bumps the count, and the first three
            // failures sleep another 250 ms. The fourth failure makes the count 4, which exceeds
            // 3, so at most four reads are tried, with about 1750 ms of waiting in total.
            bool retry = true;
            InferenceGram inferences = null;
            int retryCount = 0;
            while (retry)
            {
                try
                {
                    inferences = SerializationHelper.DeserializeFromXml<InferenceGram>(file);
                    retry = false;
                }
                catch
                {
                    Thread.Sleep(250);
                    retryCount++;
                    if (retryCount > 3)
                    {
                        retry = false;
                    }
                    else
                    {
                        Thread.Sleep(250);
                    }
                }
            }

            // Null on failure; FetchProblemSolutions then keeps the loaded knowledge base.
            return inferences;
        }
        #endregion
    }
}
