/*
 * Turns one system or process sample into a flat array of doubles, with one slot per attribute in
 * the order of the given list. PartitionSamples later finds an attribute's slot by its position in
 * that same list.
 */
namespace Analyzer
{
	using System.Collections.Generic;

	internal struct genericSample
	{
		internal double Timestamp;
		internal int ProcIdx;
		internal double[] Value;
		
		internal genericSample (double __TimeStamp, int __ProcIdx, int CountOfValues)
		{
			Timestamp = __TimeStamp;
			ProcIdx = __ProcIdx;
			// Value refers to an array, so filling it through any copy of this struct fills the
			// same array.
			Value = new double[CountOfValues];
			for (int Iter = 0; Iter < CountOfValues; ++Iter)
				Value[Iter] = 0;
		}
	
		internal void SystemSampleToValue(Interval.Sample s, List<dtAttrib> AttribList)
		{
			int __AttribIter = 0;
			foreach (dtAttrib __Attrib in AttribList)
			{
				// An attribute not handled by this switch leaves its slot at 0.
				switch (__Attrib)
				{
				case dtAttrib.dtCtrNetBytesPerSec:
					// The attribute's numeric enum value is used directly as the index into
					// ctrvals.
					Value[__AttribIter] = s.ctrvals[(int)__Attrib];
					break;
				case dtAttrib.dtCtrDiskBytesPerSec:
					Value[__AttribIter] = s.ctrvals[(int)__Attrib];
					break;
				case dtAttrib.dtCtrPercentProcTime:
					Value[__AttribIter] = s.ctrvals[(int)__Attrib];
					break;
				}
				++__AttribIter;
			}
		}

		internal void ProcSampleToValue(Interval.procSample s, List<dtAttrib> AttribList)
		{
			int __AttribIter = 0;
			foreach (dtAttrib __Attrib in AttribList)
			{
				switch (__Attrib)
				{
				case dtAttrib.dtCtrIORead:
					Value[__AttribIter] = s.IORead;
					break;
				case dtAttrib.dtCtrIOWrite:
					Value[__AttribIter] = s.IOWrite;
					break;
				case dtAttrib.dtCtrIOOther:
					Value[__AttribIter] = s.IOOther;
					break;
				case dtAttrib.dtCtrProcKernel:
					Value[__AttribIter] = s.ProcKernel;
					break;
				case dtAttrib.dtCtrProcUser:
					Value[__AttribIter] = s.ProcUser;
					break;
				case dtAttrib.dtCtrProcPF:
					Value[__AttribIter] = s.ProcPF;
					break;
				case dtAttrib.dtCtrProcPFRate:
					Value[__AttribIter] = s.ProcPFRate;
					break;
				case dtAttrib.dtCtrIOAll:
					// Composite attributes add their parts; for example, 100 read + 50 write + 10
					// other bytes give 160.
					Value[__AttribIter] = ((double)s.IORead + (double)s.IOWrite + (double)s.IOOther);
					break;
				case dtAttrib.dtCtrIOAllRate:
					Value[__AttribIter] = ((double)s.IOReadRate + (double)s.IOWriteRate + (double)s.IOOtherRate);
					break;
				case dtAttrib.dtCtrProcTime:
					Value[__AttribIter] = (s.ProcUser + s.ProcKernel);
					break;
				case dtAttrib.dtCtrProcTimeRate:
					Value[__AttribIter] = (s.ProcUserRate + s.ProcKernelRate);
					break;
				}
				++__AttribIter;				
			}
		}
	}
}
