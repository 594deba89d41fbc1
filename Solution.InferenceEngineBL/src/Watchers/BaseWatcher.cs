/*
 * Provides the shared plumbing for watchers: a logger and a task factory for background work, plus
 * a FileSystemWatcher wrapper that routes Created and Changed events for matching files to the
 * subclass's FileChanged handler. Events stay off after construction until Start is called, Stop
 * turns them off again, and Shutdown stops and then disposes. Dispose nulls the watcher, so Start
 * and Stop must not be called after it.
 */
namespace Solution.InferenceEngineBL.Watchers
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using Solution.Types.Logger;

    /// <summary>
    /// The base watcher.
    /// </summary>
    public abstract class BaseWatcher
    {
        protected TaskFactory TaskFactory;
        protected readonly LoggerEx Logger = LoggerEx.Instance;

        protected BaseWatcher()
        {
            this.TaskFactory = new TaskFactory();
        }
    }

    /// <summary>
    /// Base class for file watchers that trigger when files are created or changed.
    /// </summary>
    public abstract class BaseFileWatcher : BaseWatcher, IDisposable
    {
        protected FileSystemWatcher Watcher;

        bool _isDisposing;

        protected abstract void FileChanged(object sender, FileSystemEventArgs e);

        protected BaseFileWatcher(string path, string filter)
        {
            // Raising is off at construction, so no FileChanged call reaches a subclass before
            // Start.
            this.Watcher = new FileSystemWatcher(path, filter) { EnableRaisingEvents = false };
            this.Watcher.Changed += this.FileChanged;
            this.Watcher.Created += this.FileChanged;
            this.Watcher.Error += this.FileWatcherError;
        }

        public virtual void Dispose()
        {
            if (!_isDisposing)
            {
                Logger.Trace(">> Disposing BaseFileWatcher");
                // The flag is set before teardown so a second Dispose call, such as Shutdown after
                // an explicit Dispose, does nothing.
                _isDisposing = true;

                this.Watcher.EnableRaisingEvents = false;
                this.Watcher.Changed -= this.FileChanged;
                this.Watcher.Created -= this.FileChanged;
                this.Watcher.Error -= this.FileWatcherError;

                this.Watcher.Dispose();
                this.Watcher = null;

                Logger.Trace("<< BaseFileWatcher Disposed");
            }
        }

        protected virtual void FileWatcherError(object sender, ErrorEventArgs e)
        {
            // Watcher errors are only logged, and nothing here restarts or re-enables the watcher.
            Logger.ErrorException("File Watcher Failed!!", e.GetException());
        }

        /// <summary>
        /// Stops raising file events.
        /// </summary>
        public virtual void Stop()
        {
            Logger.Trace(">< SymptomsWatcher.Stop()");

            this.Watcher.EnableRaisingEvents = false;
        }

        /// <summary>
        /// Starts raising file events.
        /// </summary>
        public virtual void Start()
        {
            Logger.Trace(">< SymptomsWatcher.Start()");

            this.Watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Stops and disposes the watcher.
        /// </summary>
        public virtual void Shutdown()
        {
            Logger.Trace(">> SymptomsWatcher.Shutdown()");

            this.Stop();
            this.Dispose();

            Logger.Trace("<< SymptomsWatcher.Shutdown()");
        }
    }
}
