using System;
using System.Diagnostics;

namespace Analyzer
{
    public enum ProcessSortType
    {
        ByName = 0,
        ByProcessorTime,
        ByIO,
        ByInvocations,
        ByBusyTime
    }

    enum procStats
    {
        statIORead = 0,
        statIOWrite,
        statIOOther,
        statProcKernel,
        statProcUser,
        statProcPF,
        /// <summary>
        /// statN (6) is the stats length before version 6. Later values reuse the same numbering,
        /// and statN_V6 and statProcWorkSetSize both equal 13.
        /// </summary>
        statN ,
        statProcHardPF = 6,
        statDiskIOReadEtw = 7,
        statDiskIOWriteEtw = 8,
        statTcpIpSend = 9,
        statTcpIpReceive = 10,
        statUdpIpSend = 11,
        statUdpIpReceive = 12,
        /// <summary>
        /// These counts set how many 64-bit stats are read per process, so the file layout depends
        /// on their values.
        /// </summary>
        statN_V6 = 13,
        statProcWorkSetSize = 13,
        statProcPeakWorkSetSize = 14,
        statN_V7 = 15,
    }

    // Both sample data and summary data add up these seven values on a per-module and per-process
    // basis.  The module and process objects keep track of these totals.

    // Additionally, sample data calculates (system-wide, no process breakdown):
    //	NETBYTES_PER_SEC - total for incoming plus outgoing net packets
    //	DISK_BYTES_PER_SEC - total read and write from disk
    //	PERCENT_PROCESSOR_TIME - CPU time fraction for this interval (July 28 obsolete - value only valid on 1 core)
    // These system usage values are stored directly with the sample objects
    //
    // Only the per-sample objects do these calculations, because we can now aggregate
    // summary objects, and we don't want summaries on summaries.

    // All of the sample values are integers (long) except for NETBYTES_PER_SEC,
    // DISK_BYTES_PER_SEC, and PERCENT_PROCESSOR_TIME, which are doubles.
    // The two disk values are also aggregated and display as NBYTES, rather than as
    // rates.  All these calculations manage to avoid floating point problems, except
    // those mentioned above, whose values are only used to display graphs.

    // modinfo_t is read directly from the file, so it must be identical.
    // These structure definitions must match on IA-32 and IA-64
    // long is the same as LONG, which is 32-bits on Windows (not sizeof(long)).

    // The Analyze part of the program collects informtion about performance counters
    // and processes and stores that in sample objects.  Up to this point, counter paths
    // are stored in strings and names of processes are not shared.

    // The Summarizer process reads samples object and interns them (replaces by a number)
    // the counter paths and process names (using the same numbers for name of sampled process and
    // name of parent process).  Then it discards all the sample objects.  For each interval,
    // it creates tables for samples (proc_t and module_t) and passes them to the Interval class.
    // It also creates a file that contains sample objects for the module and process tables.
    // These files always have the .sum extension.

    // The Interval class contains the tables for samples, and also a table that describes
    // the child processes and parent process of each interval.

    // The Process class is instantiated by the Interval class.  This is the way that it differs
    // from samples.  A modwrapper linked list is attached to each process instance, so that
    // all the modules can be visited.

    // The samples use generic Add and Increment functions to maintain sums, but the Process
    // class adds methods so that callers can add special module or process objects.

    // Also, several new fields get added for processes: average modules, children time, and primary module.
    // The module type sampleModule has a copy of the primary module field as well.

    // The following fields are defined for all three kinds of sample objects, whether created by
    // aggregating or reading the data file.  The aggregated sample objects (SampleRange,
    // SamplePeriod, SampleRow, SampleModule, and SampleProcess) maintain both sum fields and
    // average fields.  Initially, the average fields are set to the sum fields, and at the end
    // of aggregation, averaging is done by dividing the sums by the number of samples.

    // This is the base type for module and process tables.  It contains elements for all the
    // sample fields, plus places to store the interned module name and the full path name.
    //
    // There is also a flags field, which denotes an idle process, a dummy process (see below),
    // and a process with no modules (see below).

    // Flags bits

    [Flags]
    enum procBits : uint
    {
        bitIdleProc = 0x00000001,
        bitAppProc = 0x00000002,
        bitDummyProc = 0x00000004,
        bitNoModules = 0x00000008,
        bitStoreAppProc = 0x00000010,
        /// <summary>
        /// This bit is cleared from flags read from a file, so it is never loaded from disk.
        /// </summary>
        bitTemp = 0x80000000
    }

    // The audit process very often has modules already unloaded by the time we sample, which means
    // that PID of -1 is correct, since we cannot read any module information for it.  This is the only
    // process that I am aware of that has been doing things but does not get assigned to a parent.
    //
    // We introduce a dummy process for this purpose.  It is given the first invalid parent process ID,
    // and is also given the starttime and endtime of that parent process.  This is not strictly correct,
    // since the audit process may go away a while before its parent, but the only values we need are
    // ones that indicate that this dummy children process is included if (and only if) the parent process
    // is also included.

    // These are type codes that are written to the interval data files.

    enum dtProcType
    {
        /// <summary>
        /// These values are written to the interval data files, so changing them breaks files that
        /// already exist.
        /// </summary>
        dtSystem = -1,
        dtProc = 0
    }

    enum dtAttrib
    {
        /// <summary>
        /// The values are written to data files, and their order is part of the format. New
        /// attributes go before dtLastAttrib.
        /// </summary>
        dtLeafNode = -1,
        dtCtrNetBytesPerSec = 0,
        dtCtrDiskBytesPerSec,
        dtCtrPercentProcTime,
        dtCtrIORead,
        dtCtrIOWrite,
        dtCtrIOOther,
        dtCtrProcKernel,
        dtCtrProcUser,
        dtCtrProcPF,
        dtCtrIOReadRate,
        dtCtrIOWriteRate,
        dtCtrIOOtherRate,
        dtCtrProcKernelRate,
        dtCtrProcUserRate,
        dtCtrProcPFRate,
        dtCtrIOAll,
        dtCtrIOAllRate,
        dtCtrProcTime,
        dtCtrProcTimeRate,
        dtLastAttrib
    }

    enum processTypeAlgorithm
    {
        algorithmNone,
        algorithmTable,
        algorithmSID,
        algorithmWindow,
        algorithmInternal
    }
}
