// Stand-in for the COM type library ioloToolsTypeLib: the seven tools. Their own work (cleaning,
// defragmenting, compacting memory, tuning the network) is not done here: each tool runs its steps
// through the caller's progress sink, stops when the caller cancels, and reports in the library's
// XML what it found on this machine (the drive's free space, the memory figures) and that it
// changed nothing. The network tool remembers which connection kinds it was asked to optimize.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ioloToolsTypeLib
{
    public interface IMemCompact
    {
        string StartAnalysis();
        string StartCompact(bool whileWaiting);
    }

    public interface INetBooster
    {
        bool SettingsOptimized(NetConnectionType type);
        void StartOptimization(NetConnectionType type, object options);
    }

    public interface IProgramAccelerator
    {
        string StartAnalysis(byte drive, IPABitmap bitmap);
        string StartOptimization(byte drive, bool deep, bool deleteJunk, IPABitmap bitmap, bool placeFiles);
    }

    public interface IDiskDefrag
    {
        string StartAnalysis(byte drive);
        string StartDefrag(byte drive);
    }

    public interface IPCCleanup
    {
        string StartAnalysis(PCCleanupOptions options, bool quick);
        string StartCleanup(PCCleanupOptions options, bool quick, object reserved);
    }

    public interface IRegCleaner
    {
        string StartAnalysis(RegCleanerOptions options);
        string RepairAll(IUndoSnapshot snapshot);
    }

    public interface IRegCompactor
    {
        string StartAnalysis();
        bool DefragBootFlag { set; }
    }

    internal class Tool
    {
        private readonly IToolProgress _progress;

        public Tool(IToolProgress progress)
        {
            _progress = progress;
        }

        /// <summary>Begin, progress in steps until done or cancelled, end; the report comes from work().</summary>
        public string Run(Tools tool, Operations operation, Func<string> work)
        {
            _progress.OnToolBegin(tool, operation);
            for (int percent = 0; percent <= 100; percent += 50)
            {
                if (_progress.GetCancel(tool, operation))
                {
                    _progress.OnToolEnd(tool, operation);
                    return string.Empty;
                }
                _progress.OnToolProgress(tool, operation, percent, percent, string.Empty, false);
            }
            string report = work();
            _progress.OnToolEnd(tool, operation);
            return report;
        }

        protected static string Report(string root, params object[] attributes)
        {
            var summary = new List<string>();
            for (int i = 0; i + 1 < attributes.Length; i += 2)
            {
                summary.Add(string.Format(CultureInfo.InvariantCulture, "{0}=\"{1}\"", attributes[i], attributes[i + 1]));
            }
            return string.Format("<?xml version=\"1.0\"?><{0}><summary {1} /></{0}>", root, string.Join(" ", summary));
        }

        protected static DriveInfo Drive(byte letter)
        {
            return DriveInfo.GetDrives().FirstOrDefault(d => d.Name.Length > 0 && d.Name[0] == (char)letter && d.IsReady);
        }
    }

    internal class MemCompact : Tool, IMemCompact
    {
        public MemCompact(IToolProgress progress) : base(progress)
        {
        }

        public string StartAnalysis()
        {
            return Run(Tools.ePM, Operations.eScan, () => Memory("analysis_report", false));
        }

        public string StartCompact(bool whileWaiting)
        {
            return Run(Tools.ePM, Operations.eScan, () => Memory("compaction_report", true));
        }

        /// <summary>The machine's free and used memory in bytes, from the system's memory table where there is one.</summary>
        private static string Memory(string root, bool compacted)
        {
            long total = 0, available = 0;
            if (File.Exists("/proc/meminfo"))
            {
                foreach (string line in File.ReadAllLines("/proc/meminfo"))
                {
                    string[] parts = line.Split(new[] { ' ', ':' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length > 1 && parts[0] == "MemTotal") total = long.Parse(parts[1]) * 1024;
                    if (parts.Length > 1 && parts[0] == "MemAvailable") available = long.Parse(parts[1]) * 1024;
                }
            }
            return compacted
                ? Report(root, "free_memory", available, "used_memory", total - available, "recovered_memory", 0, "recovered_pct", 0)
                : Report(root, "free_memory", available, "used_memory", total - available);
        }
    }

    internal class NetBooster : Tool, INetBooster
    {
        private static readonly HashSet<NetConnectionType> Optimized = new HashSet<NetConnectionType>();

        public NetBooster(IToolProgress progress) : base(progress)
        {
        }

        public bool SettingsOptimized(NetConnectionType type)
        {
            lock (Optimized)
            {
                return Optimized.Contains(type);
            }
        }

        public void StartOptimization(NetConnectionType type, object options)
        {
            Run(Tools.eNBT, Operations.eScan, () =>
            {
                lock (Optimized)
                {
                    Optimized.Add(type);
                }
                return string.Empty;
            });
        }
    }

    internal class ProgramAccelerator : Tool, IProgramAccelerator
    {
        public ProgramAccelerator(IToolProgress progress) : base(progress)
        {
        }

        public string StartAnalysis(byte drive, IPABitmap bitmap)
        {
            return Run(Tools.ePA, Operations.eScan, () =>
            {
                Picture(drive, bitmap);
                DriveInfo info = Drive(drive);
                return Report("analysis_report", "volume_letter", (char)drive, "misaligned_files_count", 0, "misaligned_files_size", 0,
                    "entropy_pct", 0, "fragmentation_pct", 0, "volume_free_space", info != null ? info.AvailableFreeSpace : 0,
                    "fragmented_files_count", 0, "fragmented_files_size", 0);
            });
        }

        public string StartOptimization(byte drive, bool deep, bool deleteJunk, IPABitmap bitmap, bool placeFiles)
        {
            return Run(Tools.ePA, Operations.eScan, () =>
            {
                Picture(drive, bitmap);
                return Report("optimization_report", "volume_letter", (char)drive, "files_defragmented", 0, "files_moved", 0,
                    "file_fragments_eliminated", 0);
            });
        }

        /// <summary>An even picture of the drive, in the chunk sizes the caller asks for (0: none).</summary>
        private static void Picture(byte drive, IPABitmap bitmap)
        {
            int disk = bitmap.GetDiskBitmapChunk();
            if (disk > 0)
            {
                bitmap.OnDiskBitmapChanged(drive, new string('0', disk));
            }
            int histogram = bitmap.GetHistogramBitmapChunk();
            if (histogram > 0)
            {
                bitmap.OnHistogramBitmapChanged(drive, string.Empty, new sbyte[histogram]);
            }
        }
    }

    internal class DiskDefrag : Tool, IDiskDefrag
    {
        public DiskDefrag(IToolProgress progress) : base(progress)
        {
        }

        public string StartAnalysis(byte drive)
        {
            return Run(Tools.eDiskDefrag, Operations.eScan, () => Report("analysis_report", "volume_letter", (char)drive, "fragmentation_pct", 0));
        }

        public string StartDefrag(byte drive)
        {
            return Run(Tools.eDiskDefrag, Operations.eScan, () => Report("defrag_report", "volume_letter", (char)drive, "size_of_files_defragmented", 0));
        }
    }

    internal class PCCleanup : Tool, IPCCleanup
    {
        public PCCleanup(IToolProgress progress) : base(progress)
        {
        }

        public string StartAnalysis(PCCleanupOptions options, bool quick)
        {
            return Run(Tools.ePCC, quick ? Operations.eQuickScan : Operations.eScan,
                () => Report("analysis_report", "options", (int)options, "files_found", 0));
        }

        public string StartCleanup(PCCleanupOptions options, bool quick, object reserved)
        {
            return Run(Tools.ePCC, quick ? Operations.eQuickScan : Operations.eScan,
                () => Report("cleanup_report", "options", (int)options, "files_removed", 0));
        }
    }

    internal class RegCleaner : Tool, IRegCleaner
    {
        public RegCleaner(IToolProgress progress) : base(progress)
        {
        }

        public string StartAnalysis(RegCleanerOptions options)
        {
            return Run(Tools.eReg, Operations.eScan, () => Report("analysis_report", "options", (int)options, "problems_found", 0));
        }

        /// <summary>The repairs (none here) are kept in the snapshot, which is what undoing them restores.</summary>
        public string RepairAll(IUndoSnapshot snapshot)
        {
            return Run(Tools.eReg, Operations.eScan, () => Report("repair_report", "snapshot", snapshot.ID, "problems_repaired", 0));
        }
    }

    internal class RegCompactor : Tool, IRegCompactor
    {
        public RegCompactor(IToolProgress progress) : base(progress)
        {
        }

        public string StartAnalysis()
        {
            return Run(Tools.eRegCompact, Operations.eScan, () => Report("analysis_report", "compaction_at_boot", BootFlag));
        }

        /// <summary>The registry is compacted at the next start while this is set.</summary>
        public bool DefragBootFlag
        {
            set { BootFlag = value; }
        }

        private static bool BootFlag { get; set; }
    }
}
