/*
 * Data types for decision trees built over sets of samples. dtDtree links a root node to the
 * process, the time interval and the attribute list it covers. dtNode holds a node's samples,
 * histograms, split choice and two children. dtDtreeStatistics keeps build-wide settings and
 * counters in static fields, which dtZeroDtreeStatistics resets and each new instance copies into
 * its Log fields.
 */
namespace Analyzer
{
	using System;
	using System.Collections.Generic;
	using Interval;
	
	internal class dtDtree
	{
		internal int DtProcIdx;
		internal processType DtProcType;
		internal string DtMainModuleName;
		internal string DtIconId;
		internal string DtProcessDescription;
		internal DateTime DtIntervalStart;
		internal DateTime DtIntervalEnd;
		internal List<dtAttrib> DtreeAttribs;
		internal dtNode DtreeRoot;
		internal dtDtreeStatistics DtreeStatistics;

		internal dtDtree(
			int __DtProcIdx, processType __DtProcType, string __DtMainModuleName, string __DtIconId, string __DTProcessDescription,
			DateTime __DtIntervalStart, DateTime __DtIntervalEnd,
			List<dtAttrib> __DtreeAttribs, dtNode __DtreeRoot)
		{
			DtProcIdx = __DtProcIdx;
			DtProcType = __DtProcType;
			DtMainModuleName = __DtMainModuleName;
			DtIconId = __DtIconId;
			DtProcessDescription = __DTProcessDescription;
			DtIntervalStart = __DtIntervalStart;
			DtIntervalEnd = __DtIntervalEnd;
			DtreeAttribs = __DtreeAttribs;
			DtreeRoot = __DtreeRoot;
			// A tree starts with no statistics snapshot attached.
			DtreeStatistics = null;
		}
	}
	
	internal class dtDtreeStatistics
	{
		/// <summary>
		/// These fields are static, so each sample-built dtNode updates one shared set of counters
		/// until the next reset.
		/// </summary>
		internal static int DtProcIdx;
		internal static double dtInfoGainCutOff;
		internal static double dtNodeCriticalMass;
		internal static double dtMinSplitOff;
		internal static double dtFractionInMinCluster;
		internal static int DtStatNumNodes;
		internal static int DtStatNotCriticalMass;
		internal static int DtStatNotEnoughInfoGain;
		internal static int DtStatNotEnoughSplitOff;
		internal static int DtStatNum3WaySplits;
		internal int LogDtProcIdx;
		internal double LogdtInfoGainCutOff;
		internal double LogdtNodeCriticalMass;
		internal double LogdtMinSplitOff;
		internal double LogdtFractionInMinCluster;
		internal int LogDtStatNumNodes;
		internal int LogDtStatNotCriticalMass;
		internal int LogDtStatNotEnoughInfoGain;
		internal int LogDtStatNotEnoughSplitOff;
		internal int LogDtStatNum3WaySplits;

		/// <summary>
		/// Copies the current static settings and counters into instance fields, freezing their
		/// values at this moment while the statics go on changing.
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
		/// Resets every setting and counter to zero and records which process the next build is
		/// for.
		/// </summary>
		internal static void dtZeroDtreeStatistics(int __DtProcIdx)
		{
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
	}
	
	internal class dtNode
	{
		internal string NodeName;
		internal int NumberOfElements;
		internal List<genericSample> SetOfSamples;
		
		internal dtHistograms Histograms;
		
		internal dtAttrib DecisionAttribute;
		internal string DecisionCriteria;
		internal double DecisionValue;
		/// <summary>
		/// Neither constructor sets LowerBound or UpperBound, so both stay 0 until assigned.
		/// </summary>
		internal double LowerBound;
		internal double UpperBound;
		
		internal dtNode LeftDT;
		internal dtNode RightDT;
		
		/// <summary>
		/// Creates an empty node; unlike the other constructor, it does not add to DtStatNumNodes.
		/// </summary>
		internal dtNode (string __NodeName, List<dtAttrib> __Attriblist)
		{
			NodeName = __NodeName;
			SetOfSamples = new List<genericSample>();
			NumberOfElements = 0;
			Histograms = new dtHistograms(__Attriblist);
			// Every node starts as a leaf until a split sets its decision attribute.
			DecisionAttribute = dtAttrib.dtLeafNode;
			DecisionCriteria = "";
			DecisionValue = 0.0;
			LeftDT = null;
			RightDT = null;
		}
		
		internal dtNode (string __NodeName, List<genericSample> __SetOfSamples, List<dtAttrib> __Attriblist)
		{
			NodeName = __NodeName;
			// Keeps the caller's list rather than a copy, and reads its count once here, so later
			// additions to the list do not change NumberOfElements.
			SetOfSamples = __SetOfSamples;
			NumberOfElements = SetOfSamples.Count;
			Histograms = new dtHistograms(__Attriblist);
			DecisionAttribute = dtAttrib.dtLeafNode;
			DecisionCriteria = "";
			DecisionValue = 0.0;
			LeftDT = null;
			RightDT = null;
			
			// Each node built from samples adds one to the shared node count.
			++dtDtreeStatistics.DtStatNumNodes;
		}

		//
		//------------------------------------------------------------------------------
		// Denotes whether certain config option has to be turned off or on.
		//
		//------------------------------------------------------------------------------
		//
		private enum dtNodeConfigOpts
        {
            dtSamples,
            dtHistograms
   		}
	}
	
	internal struct dtTuple
	{
		internal double Proc;
		internal double Disk;
		internal double Net;
		internal double Syst;
		
		internal dtTuple (double __Proc, double __Disk, double __Net, double __Syst)
		{
			Proc = __Proc;
			Disk = __Disk;
			Net = __Net;
			Syst = __Syst;
		}
	}
    

}
