using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace MiteVelToolkit.Logger
{
    /// <summary>
    /// A logger that keeps its entries in memory: the plug-in harness registers it as the ILogger
    /// when no other logger is exported.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class BufferedLogger : ILogger
    {
        private readonly List<string> _entries = new List<string>();

        public IList<string> Entries
        {
            get { return _entries; }
        }

        public void Log(string message, Category category, Priority priority)
        {
            lock (_entries)
            {
                _entries.Add(string.Format("[{0}] [{1}] {2}", category, priority, message));
            }
        }

        public void SetLogName(string logName)
        {
            // The entries stay in memory, so there is no file to name.
        }
    }
}
