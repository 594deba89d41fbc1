namespace Analyzer
{
	using System.Collections.Generic;

	internal class SamplesListClass
	{	
		/*********************************************************************
		*  Partition a list of samples according to the attribute that is being
		*  considered at the current node
		*********************************************************************/
		internal void PartitionSamples(
			 List<genericSample> __SetOfSamples,
			 List<dtAttrib> __AttribList,
			 dtAttrib __BestAttrib,
			 double __LoCutPoint,
			 double __HiCutPoint,
			 List<genericSample> __SubsetOfSamplesBelow,
			 List<genericSample> __SubsetOfSamplesInside,
 			 List<genericSample> __SubsetOfSamplesAbove
			 )
		{
			/* Scan through all the samples */
			foreach (genericSample __gSmpl in __SetOfSamples)
			{
				/* Scan through all the attributes */
				int __SmplIter = 0;
				// Finds the attribute's position, which must match the order used to fill each
				// sample's Value array.
				for (; __SmplIter < __AttribList.Count; ++__SmplIter)
				{
					/* When we reach the Attrib being considered
					 * break out of the loop */
					if (__AttribList[__SmplIter] == __BestAttrib)
						break;
				}
				
				/* Get the value corresponding to the attrib at hand. The value returned 
				 * here is the value at array index SmplIter.*/
				double __ValueAtSmpl = __gSmpl.Value[__SmplIter];

				/* Depending on the position of the value we add this node to the
				 * corresponding low or hi subset */
				if (__ValueAtSmpl < __LoCutPoint)
					__SubsetOfSamplesBelow.Add(__gSmpl);
				else if (__ValueAtSmpl > __HiCutPoint)
					__SubsetOfSamplesAbove.Add(__gSmpl);
				else
					__SubsetOfSamplesInside.Add(__gSmpl);
			}
		}
		
		
		/// <summary>
		/// Adds all of A, then all of B, to the end of C, keeping order; C is not cleared first.
		/// </summary>
		internal void AppendSamples(
			List<genericSample> __SubsetOfSamplesA,
			List<genericSample> __SubsetOfSamplesB,
			List<genericSample> __SubsetOfSamplesC)
		{
			foreach (genericSample __gSmpl in __SubsetOfSamplesA)
				__SubsetOfSamplesC.Add(__gSmpl);
			
			foreach (genericSample __gSmpl in __SubsetOfSamplesB)
				__SubsetOfSamplesC.Add(__gSmpl);				
		}
		
		
	}
}
