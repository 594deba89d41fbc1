/*
 * Converts samples from an interval window into compact value vectors for decision tree work.
 * MarkDTSamplesClass reads the window's current element on each AtSample call and appends at most
 * one genericSample to a list owned by the caller. With a process index of -1 it takes the
 * system-wide counters. Otherwise it uses the first per-process entry whose index matches. In
 * every genericSample, Value[i] holds the reading for AttribList[i], so each vector lines up with
 * the attribute list used to build it. dtTuple groups four named doubles.
 */
using System;
using System.Collections.Generic;

namespace Analyzer
{
    /// <summary>
    /// Iterate over samples of Sample Summary Information and mark samples from processes we want to examine for
    /// another Attribute.
    /// </summary>
    internal class MarkDTSamplesClass : Interval.SampleIterator
    {
        /// <summary>
        /// -1 selects system-wide samples; any other value selects one process by index.
        /// </summary>
        int DTProcIdx;
        List<dtAttrib> DTAttribList;
        /// <summary>
        /// Caller-owned list; this class only appends to it and never clears it.
        /// </summary>
        List<genericSample> MarkedSetOfSamples;
 
        internal MarkDTSamplesClass(int __DTProcIdx, List<dtAttrib> __DTAttribList, List<genericSample> __MarkedSetOfSamples)
        {
            DTProcIdx = __DTProcIdx;
            DTAttribList = __DTAttribList;
            MarkedSetOfSamples = __MarkedSetOfSamples;
        }
        /// <summary>
        /// Reads the current element of the inherited window. Nothing is added when a process is
        /// selected and the sample has no matching process entry.
        /// </summary>
        internal override void AtSample()
        {
            Interval.Sample myCurrSample = window.CurElem.sample;
            genericSample newSample;

            if (DTProcIdx == -1)
            {
                // For system samples the stored ProcIdx is -1.
                newSample = new genericSample(myCurrSample.timestamp, DTProcIdx, DTAttribList.Count);
                newSample.SystemSampleToValue(myCurrSample, DTAttribList);
                // Add to list
                MarkedSetOfSamples.Add(newSample);
            }
            else
            {
                // A null process list yields no sample for this window.
                if (myCurrSample.procs != null)
                {
                    for (int i = 0; i < myCurrSample.procs.Count; i++)
                    {
                        int currProcIdx = myCurrSample.procs[i].procidx;
                        if (currProcIdx != DTProcIdx)
                            continue;
                        // Only the first entry with a matching procidx is converted; the break
                        // skips any later duplicates.
                        newSample = new genericSample(myCurrSample.timestamp, DTProcIdx, DTAttribList.Count);
                        newSample.ProcSampleToValue(myCurrSample.procs[i], DTAttribList);
                        // Add to list
                        MarkedSetOfSamples.Add(newSample);
                        // Only one sample for this process in this window
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Structure to hold sample information only for the relevant subset of attributes,
    /// together with the timestamp and the process index.
    /// </summary>
    internal struct genericSample
    {
        /// <summary>
        /// genericSample is a struct, but Value is an array. Copies of the struct share one array,
        /// so writing through one copy changes the others.
        /// </summary>
        internal genericSample(double __TimeStamp, int __ProcIdx, int CountOfValues)
        {
            Timestamp = __TimeStamp;
            ProcIdx = __ProcIdx;
            Value = new double[CountOfValues];
            for (int i = 0; i < CountOfValues; i++)
                Value[i] = 0.0F;
        }

        /// <summary>
        /// Convert from an IPC sample into the structure for the ArrayList<>
        /// </summary>
        /// <param name="myCurrSample"></param>
        /// <param name="AttribList"></param>
        internal void SystemSampleToValue(Interval.Sample myCurrSample, List<dtAttrib> AttribList)
        {
            // The output slot follows each attribute's position in AttribList, not its enum value.
            int AttribIndex = 0;

            foreach (dtAttrib currAttrib in AttribList)
            {
                switch (currAttrib)
                {
                    case dtAttrib.dtCtrNetBytesPerSec:
                        // ctrvals is indexed by the enum's integer value, so these counter members
                        // must equal their positions in ctrvals.
                        Value[AttribIndex] = myCurrSample.ctrvals[(int)currAttrib];
                        break;
                    case dtAttrib.dtCtrDiskBytesPerSec:
                        Value[AttribIndex] = myCurrSample.ctrvals[(int)currAttrib];
                        break;
                    case dtAttrib.dtCtrPercentProcTime:
                        Value[AttribIndex] = myCurrSample.ctrvals[(int)currAttrib];
                        break;
                    default:
                        // Any other attribute fails the assert in debug builds. In release builds
                        // its slot stays 0.0.
                        System.Diagnostics.Debug.Assert(false);
                        break;
                }
                AttribIndex++;
            }
        }

        /// <summary>
        /// Fills the slots from one process's counters. Composite attributes are sums of their
        /// parts: IORead 100, IOWrite 50 and IOOther 10 give dtCtrIOAll = 160.
        /// </summary>
        internal void ProcSampleToValue(Interval.procSample myCurrSample, List<dtAttrib> AttribList)
        {
            int AttribIndex = 0;

            foreach (dtAttrib currAttrib in AttribList)
            {
                switch (currAttrib)
                {
                    case dtAttrib.dtCtrIORead:
                        Value[AttribIndex] = myCurrSample.IORead;
                        break;
                    case dtAttrib.dtCtrIOWrite:
                        Value[AttribIndex] = myCurrSample.IOWrite;
                        break;
                    case dtAttrib.dtCtrIOOther:
                        Value[AttribIndex] = myCurrSample.IOOther;
                        break;
                    case dtAttrib.dtCtrProcKernel:
                        Value[AttribIndex] = myCurrSample.ProcKernel;
                        break;
                    case dtAttrib.dtCtrProcUser:
                        Value[AttribIndex] = myCurrSample.ProcUser;
                        break;
                    case dtAttrib.dtCtrProcPF:
                        Value[AttribIndex] = myCurrSample.ProcPF;
                        break;
                    case dtAttrib.dtCtrProcPFRate:
                        Value[AttribIndex] = myCurrSample.ProcPFRate;
                        break;
                    case dtAttrib.dtCtrIOAll:
                        // The casts make each addition happen in double arithmetic.
                        Value[AttribIndex] = (double)myCurrSample.IORead + (double)myCurrSample.IOWrite + myCurrSample.IOOther;
                        break;
                    case dtAttrib.dtCtrIOAllRate:
                        Value[AttribIndex] = (double)myCurrSample.IOReadRate + (double)myCurrSample.IOWriteRate + (double)myCurrSample.IOOtherRate;
                        break;
                    case dtAttrib.dtCtrProcTime:
                        // Total processor time is user time plus kernel time; the rate variant
                        // below adds the two rates the same way.
                        Value[AttribIndex] = myCurrSample.ProcUser + myCurrSample.ProcKernel;
                        break;
                    case dtAttrib.dtCtrProcTimeRate:
                        Value[AttribIndex] = myCurrSample.ProcUserRate + myCurrSample.ProcKernelRate;
                        break;
                    default:
                        // An attribute not handled here, such as a system counter, leaves its slot
                        // at 0.0 in release builds.
                        System.Diagnostics.Debug.Assert(false);
                        break;
                }
                AttribIndex++;
            }
        }

        // Index Information 
        internal double Timestamp;
        /// <summary>
        /// -1 marks a system-wide sample.
        /// </summary>
        internal int ProcIdx;
        // Additional columns for the ArrayList<> in Value[i]
        internal double[] Value;
    }

    /// <summary>
    /// A Cross Section of Sample Information
    /// </summary>
    internal struct dtTuple
    {
        /// <summary>
        /// The arguments map by position: ci to Proc, cj to Disk, ck to Net, c3 to Syst.
        /// </summary>
        internal dtTuple(double ci, double cj, double ck, double c3)
        {
            Proc = ci;
            Disk = cj;
            Net = ck;
            Syst = c3;
        }
        internal double Proc;
        internal double Disk;
        internal double Net;
        internal double Syst;
    }
}
