namespace Analyzer
{
	using System;
	using System.Collections.Generic;
	using Interval;
	
	/// <summary>
	/// Collects one genericSample per window sample for the chosen process or the system.
	/// </summary>
	internal class MarkDTSamplesClass : SampleIterator
	{
		private int DTProcIdx;
		private List<dtAttrib> DTAttribList;
		private List<genericSample> MarkedSetOfSamples;

		internal MarkDTSamplesClass(int __DTProcIdx, List<dtAttrib> __DTAttribList, List<genericSample> __MarkedSetOfSamples)
		{
			DTProcIdx = __DTProcIdx;
			DTAttribList = __DTAttribList;
			MarkedSetOfSamples = __MarkedSetOfSamples;
		}
		
		internal override void AtSample()
		{
			Sample s = window.CurElem.sample; //array containing the sample 

			/* If this is the system Node */
			if (DTProcIdx == (int)dtNodeId.dtSystem)
			{
				/* Get the closest matching sample for the params that 
				 * were requested */
				genericSample __gSmpl = new genericSample(s.timestamp, DTProcIdx, DTAttribList.Count);
				__gSmpl.SystemSampleToValue(s, DTAttribList);

				/* Mark this sample */
				MarkedSetOfSamples.Add(__gSmpl);
				return;
			}

			if (s.procs != null)
			{
				/* Else, we can break out of the loope once we find a closest match */
				for (int __SmplIter = 0; __SmplIter < s.procs.Count; ++__SmplIter)
				{
					int __ActiveProc = s.procs[__SmplIter].procidx;
					// Only the first entry for the process in a sample is used; a sample without
					// it adds nothing.
					if (__ActiveProc == DTProcIdx)
					{
						/* Get the closest matching sample for the params that 
						 * were requested */
						genericSample __gSmpl = new genericSample(s.timestamp, DTProcIdx, DTAttribList.Count);
						__gSmpl.ProcSampleToValue(s.procs[__SmplIter], DTAttribList);

						/* Mark this sample */
						MarkedSetOfSamples.Add(__gSmpl);	
						return;
					}
				}
			}
		}
	}
}
