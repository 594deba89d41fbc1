/*
 * Holds the data of one process's decision tree and of its build. The tree record bundles the
 * process identity, the analysis interval, the attribute list and the root node. The static fields
 * of dtDtreeStatistics are a scratch area shared by every build: the thresholds and counters keep
 * accumulating until dtZeroDtreeStatistics resets them. A dtDtreeStatistics instance copies their
 * values at the moment it is constructed. Each node carries its samples, its histograms, and the
 * attribute and cut values of its split.
 */
using System;
using System.Collections.Generic;

namespace Analyzer
{
    /// <summary>
    /// Build a Decision Tree:  dtDtree references the attributes, the root node and a Statistics object.
    /// </summary>
    internal class dtDtree
    {
        /// <summary>
        /// Copies every argument as given. A null description is replaced with "UnkDes", so
        /// DtProcessDescription is never null after construction.
        /// </summary>
        internal dtDtree(int __DtProcIdx, processType __DtProcType, string __DtMainModuleName, string __DtIconId, string __DTProcessDescription,
                         DateTime __DtIntervalStart, DateTime __DtIntervalEnd, List<dtAttrib> __DtreeAttribs, dtNode __DtreeRoot)
        {
            DtProcIdx = __DtProcIdx;
            DtProcType = __DtProcType;
            DtMainModuleName = __DtMainModuleName;
            DtIconId = __DtIconId;
            if (__DTProcessDescription != null)
                DtProcessDescription = __DTProcessDescription;
            else
                DtProcessDescription = "UnkDes";
            DtIntervalStart = __DtIntervalStart;
            DtIntervalEnd = __DtIntervalEnd;
            DtreeAttribs = __DtreeAttribs;
            DtreeRoot = __DtreeRoot;
            // No statistics exist yet; nothing in this constructor creates them, so readers must
            // allow for null until a dtDtreeStatistics object is assigned.
            DtreeStatistics = null;
        }
         
        // The process that this decision tree is built to analyze.
        internal int DtProcIdx;
        internal processType DtProcType;
        internal string DtMainModuleName;  // main .exe
        internal string DtIconId;
        internal string DtProcessDescription;  // e.g. "notepad" or "explorer"
        internal DateTime DtIntervalStart;
        internal DateTime DtIntervalEnd;
        // The list of decision attribute
        internal List<dtAttrib> DtreeAttribs;
        // The root node of the decision tree
        internal dtNode DtreeRoot;
        // Statistics about the Decision Tree.
        internal dtDtreeStatistics DtreeStatistics;

    }

    /// <summary>
    /// Decision Tree Statistics record.
    /// </summary>
    internal class dtDtreeStatistics
    {
        /// <summary>
        /// Snapshot constructor: copies the current static values into instance fields. These are
        /// value types, so a later zeroing or a later build does not change a snapshot already
        /// taken.
        /// </summary>
        internal dtDtreeStatistics()
        {
            LogDtProcIdx = DtProcIdx;
            LogdtInfoGainCutOff = dtInfoGainCutOff;
            LogdtNodeCriticalMass = dtNodeCriticalMass;
            LogdtMinSplitOff = dtMinSplitOff;
            LogdtFractionInMinCluster = dtFractionInMinCluster;
            LogDtStatNumNodes = DtStatNumNodes;
            LogDtStatNotCriticalMass = DtStatNotCriticalMass;
            LogDtStatNotEnoughInfoGain = DtStatNotEnoughInfoGain;
            LogDtStatNotEnoughSplitOff = DtStatNotEnoughSplitOff;
            LogDtStatNum3WaySplits = DtStatNum3WaySplits;
        }

        /// <summary>
        /// Zero/initialize the static decisiontree statistic variables
        /// </summary>
        /// <param name="__DtProcIdx"></param>
        internal static void dtZeroDtreeStatistics(int __DtProcIdx)
        {
            // Only DtProcIdx takes a caller value; the four thresholds become 0.0 and the five
            // event counters become 0. Call this before a build, or DtStatNumNodes keeps counting
            // from the previous tree.
            DtProcIdx = __DtProcIdx;
            dtInfoGainCutOff = 0.0;
            dtNodeCriticalMass = 0.0;
            dtMinSplitOff = 0.0;
            dtFractionInMinCluster = 0.0;
            DtStatNumNodes = 0;
            DtStatNotCriticalMass = 0;
            DtStatNotEnoughInfoGain = 0;
            DtStatNotEnoughSplitOff = 0;
            DtStatNum3WaySplits = 0;
        }

        // Attributes of builds
        internal static int DtProcIdx;
        /// <summary>
        /// The static fields are shared by all builds in the process, so two trees built at the
        /// same time would mix their counts.
        /// </summary>
        internal static double dtInfoGainCutOff;
        internal static double dtNodeCriticalMass;
        internal static double dtMinSplitOff;
        internal static double dtFractionInMinCluster;
        // events in building the tree
        internal static int DtStatNumNodes;
        internal static int DtStatNotCriticalMass;
        internal static int DtStatNotEnoughInfoGain;
        internal static int DtStatNotEnoughSplitOff;
        internal static int DtStatNum3WaySplits;

        // Unshared statistics (to be written)
        internal int LogDtProcIdx;      
        /// <summary>
        /// Per-instance copies of the static fields of the same name, fixed at construction.
        /// </summary>
        internal double LogdtInfoGainCutOff;
        internal double LogdtNodeCriticalMass;
        internal double LogdtMinSplitOff;
        internal double LogdtFractionInMinCluster;
        internal int LogDtStatNumNodes;
        internal int LogDtStatNotCriticalMass;
        internal int LogDtStatNotEnoughInfoGain;
        internal int LogDtStatNotEnoughSplitOff;
        internal int LogDtStatNum3WaySplits;
    }

    /// <summary>
    /// dtNode describes one node in a Decision Tree
    /// </summary>
    internal class dtNode
    {
        private enum dtNodeConfigOpts { dtSamples, dtHistograms };

        /// <summary>
        /// Creates an empty leaf with no samples. Unlike the other constructor, it does not
        /// increment DtStatNumNodes.
        /// </summary>
        internal dtNode(string __NodeName, List<dtAttrib> __Attriblist)
        {
            NodeName = __NodeName;
            SetOfSamples = new List<genericSample>();
            NumberOfElements = 0;
            // Histograms get one entry per attribute and start empty; they are filled separately
            // from the node's samples.
            Histograms = new dtHistograms(__Attriblist);
            DecisionAttribute = dtAttrib.dtLeafNode;
            DecisionCriteria = "";
            DecisionValue = 0.0;
            LeftDT = null;
            RightDT = null;
        }

        /// <summary>
        /// Keeps the caller's list reference rather than a copy. NumberOfElements is fixed at the
        /// list's size at this moment and does not track later additions.
        /// </summary>
        internal dtNode(string __NodeName, List<genericSample> __SetOfSamples, List<dtAttrib> __Attriblist)
        {
            NodeName = __NodeName;
            SetOfSamples = __SetOfSamples;
            NumberOfElements = SetOfSamples.Count;
            Histograms = new dtHistograms(__Attriblist);
            DecisionAttribute = dtAttrib.dtLeafNode;
            DecisionCriteria = "";
            DecisionValue = 0.0;
            LeftDT = null;
            RightDT = null;

            // Count the number of nodes
            dtDtreeStatistics.DtStatNumNodes++;
        }

        // Attributes of a single dtree node
        internal string NodeName;
        internal int NumberOfElements;
        internal List<genericSample> SetOfSamples;
        internal dtHistograms Histograms;
        
        /// <summary>
        /// dtLeafNode marks the node as a leaf until a split assigns a real attribute.
        /// </summary>
        internal dtAttrib DecisionAttribute;
        internal string DecisionCriteria;
        internal double DecisionValue;
        /// <summary>
        /// Neither constructor sets the bounds, so they stay 0.0 until assigned.
        /// </summary>
        internal double LowerBound;
        internal double UpperBound;
        // Subtrees...
        internal dtNode LeftDT;
        internal dtNode RightDT;
    }
}
