/*
 * Gathers Turtle symptom files dropped into the symptoms folder, asserts each into the shared
 * inference engine, moves it to a Backup subfolder, then refreshes inferences and alerts the user.
 * File events restart a 750 ms timer instead of collecting directly, so a burst of files is
 * handled in one background pass once events go quiet. IsCollecting and NewFilesWhileCollecting
 * let a running pass schedule another one for files that arrive meanwhile. After each pass the
 * engine's diagnostics and persisted schedule are compared with their earlier values, and any
 * change is published to other modules.
 */
namespace Solution.InferenceEngineBL.Watchers
{
    using System;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Timers;
    using Solution.InferenceEngineBL.Alert;
    using Solution.ServiceCore.Helpers;
    using Solution.Types;
    using Solution.Types.CommandXME;
    using Solution.Types.InferenceEngine;
    using Solution.Types.Logger;
    using MiteVelToolkit.App;
    using MiteVelToolkit.PubSub;

    /// <summary>
    /// Watcher that watches for the creation of .ttl files in the CareToolkit/SymptomStore folder
    /// that is implicitly created.
    /// 
    /// When symptom files are created, the watcher kicks off a background tasks to ready and insert
    /// the new context information in each .ttl file and moves them to a sub folder named Backup. 
    /// Subsequently, it updates the active inference engine.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SymptomsWatcher : BaseInferenceEngineFileWatcher
    {
        /// <summary>
        /// This timer repeats by default, so it keeps ticking until CollectSymptoms stops it at the
        /// start of a pass.
        /// </summary>
        readonly Timer _collectionTimer;

        readonly string _symptomsFolder;
        readonly string _symptomsFolderBackup;

        [Import]
        AlertEngine _alertEngine;

        public SymptomsWatcher()
            : base(ConfigHelper.SymptomsFolder, "*.ttl")
        {
            Logger.Trace(">> SymptomsWatcher()");
            _symptomsFolder = ConfigHelper.SymptomsFolder;
            if (!Directory.Exists(_symptomsFolder)) Directory.CreateDirectory(_symptomsFolder);

            _symptomsFolderBackup = Path.Combine(_symptomsFolder, "Backup");
            // Backup lies inside the watched folder but raises no events, because subdirectories
            // are excluded below, and GetFiles on the top folder no longer sees moved files.
            if (!Directory.Exists(_symptomsFolderBackup)) Directory.CreateDirectory(_symptomsFolderBackup);

            var inferenceFolder = ConfigHelper.InferencesFolder;
            if (!Directory.Exists(inferenceFolder)) Directory.CreateDirectory(inferenceFolder);

            this._collectionTimer = new Timer(750);
            this._collectionTimer.Elapsed += this.SpawnCollectSymptoms;

            Watcher.IncludeSubdirectories = false;
            
            // Do not set path here since watcher is already initialized pending event handler attachment
            Logger.Trace("<< SymptomsWatcher()");
        }

        public bool IsCollecting { get; set; }
        public bool NewFilesWhileCollecting { get; set; }

        protected override void FileChanged(object sender, FileSystemEventArgs e)
        {
            Logger.Trace(">> SymptomsWatcher.FileChanged()");

            Logger.Trace("   Symptoms added!");

            // Stop then Start resets the interval. For example, files at 0, 500 and 900 ms are
            // collected together at about 1650 ms.
            if (!this.IsCollecting)
            {
                Logger.Trace("   Restarting collection timer");
                this._collectionTimer.Stop();
                this._collectionTimer.Start();
            }
            else
            {
                Logger.Trace("   Collection is in progress - signalling collection restart when collection is done");
                // The timer is not restarted here, because the running pass stops it, and this
                // flag asks the pass to start it again when done.
                this.NewFilesWhileCollecting = true;
            }

            Logger.Trace("<< SymptomsWatcher.FileChanged()");
        }

        public override void Start()
        {
            base.Start();
            // Starting the timer here also triggers a first pass that picks up files already
            // present before events were enabled.
            this._collectionTimer.Start();
        }

        void SpawnCollectSymptoms(object sender, ElapsedEventArgs e)
        {
            this.TaskFactory.StartNew(() =>
            {
                // These snapshots are compared afterwards, and a nonzero CompareList result for
                // either the diagnostics or the persisted schedule counts as a change.
                InferenceGram hashBeforeCollection = this.Engine.GetInferenceGram();
                var scheduleBefore = Engine.GetPersistedSchedule();

                CollectSymptoms();

                var schedulesAfter = Engine.GetPersistedSchedule();
                if (InferenceGram.CompareList(hashBeforeCollection.Diagnostics, Engine.GetInferenceGram().Diagnostics) != 0 ||
                    InferenceGram.CompareList(scheduleBefore, schedulesAfter) != 0)
                {
                    Logger.Debug(">> SymptomWatcher << Change in schedule detected -- re-initializing scheduler");
                    var retrieved = new RetrievedScheduleCollection()
                    {
                        Diagnostics = Engine.Diagnostics,
                        PersistedSchedule = Engine.GetPersistedSchedule()
                    };

                    var xCommunication = new CrossPluginCommandXME
                    {
                        Command = "Solution.Scheduler.DiagnosticKnowledge",
                        Data = retrieved
                    };

                    CrossModuleCommunication<CrossPluginCommandXME>.Publish(xCommunication);
                }
                else
                {
                    Logger.Debug(">> SymptomWatcher << No change in schedule detected.");
                }
            });
        }

        void CollectSymptoms()
        {
            Logger.Trace(">> SymptomsWatcher.CollectSymptoms()");
            this.IsCollecting = true;
            try
            {
                // The flag is cleared and the timer stopped at the start, so only events that
                // arrive during this pass set the flag again.
                this.NewFilesWhileCollecting = false;
                this._collectionTimer.Stop();

                Logger.Trace("   Collecting symptoms to infer problems and solutions");
                var dirInfo = new DirectoryInfo(this._symptomsFolder);

                bool updated = false;

                foreach (FileInfo file in dirInfo.GetFiles("*.ttl"))
                {
                    try
                    {
                        var symptomContext = TurtleBuilder.FromFile(file.FullName);
                        // A file that fails to parse or assert is logged and left in place, so
                        // each later pass retries it.
                        this.Engine.UpdateContext(symptomContext.ToString(), true);
                    }
                    catch (Exception ex)
                    {
                        Logger.ErrorException("   Failed to read symptom file " + file.Name, ex);
                        continue;
                    }

                    Logger.Trace("   Asserted context from {0} --- Moving file to backup", file.Name);
                    try
                    {
                        string nextBackupSymptomFile = Path.Combine(this._symptomsFolderBackup, file.Name);
                        // An earlier backup with the same name is replaced.
                        if (File.Exists(nextBackupSymptomFile)) File.Delete(nextBackupSymptomFile);
                        File.Move(file.FullName, nextBackupSymptomFile);
                    }
                    catch (Exception ex)
                    {
                        Logger.ErrorException("   Failed to move symptom file to backup location", ex);
                    }

                    // This is set even when the move failed, since the context was already
                    // asserted.
                    updated = true;
                }

                // If any context updates registered, update inferences and alert the user
                if (updated)
                {
                    UpdateInferencesXml();

                    // IsCollecting is cleared before alerting, so events that arrive during
                    // AlertUser restart the timer directly instead of setting the flag.
                    this.IsCollecting = false;
                    _alertEngine.AlertUser(Engine);

                    if (this.NewFilesWhileCollecting) this._collectionTimer.Start();
                }
                else
                {
                    Logger.Trace("No symptoms to assert");
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Failed to collect symptoms", ex);
            }
            finally
            {
                this.IsCollecting = false;
            }
            Logger.Trace("<< SymptomsWatcher.CollectSymptoms()");
        }
    }
}
