/*
 * Declares enums and a table-entry struct for classifying processes and indexing counters and
 * samples.
 */
using System;
using System.Management;

namespace Analyzer {
   /// <summary>
   /// Without a Flags attribute these are sequential codes, so 0x3 is its own value, not Table
   /// combined with SID.
   /// </summary>
   internal enum processTypeAlgorithm {
      algorithmNone = 0x0,
      algorithmTable = 0x1,
      algorithmSID = 0x2,
      algorithmWindow = 0x3,
      algorithmInternal = 0x4,
   }

   public enum processType {
      processUnknown,
      processApplication,
      processSystem,
      processIgnore,
   }

   internal struct procTableEntry {
      internal string exename;
      internal processType type;
      internal bool stop_aggregation;
   }

   /// <summary>
   /// Bits combine, for example bitAppProc with bitNoModules gives 0xA.
   /// </summary>
   [Flags]
   internal enum procBits : uint {
      bitIdleProc = 0x1,
      bitAppProc = 0x2,
      bitDummyProc = 0x4,
      bitNoModules = 0x8,

      // Internal flags - upper 16 bits.
      bitTemp = 0x80000000,

   }   

   internal enum dtAttrib {
       /// <summary>
       /// The value -1 marks a leaf, outside the counter range 0 to 18.
       /// </summary>
       dtLeafNode = -1,

       dtCtrNetBytesPerSec = 0,
       dtCtrDiskBytesPerSec = 1,
       dtCtrPercentProcTime = 2,

       /// <summary>
       /// Counters 3 to 8 follow procStats order offset by 3, and 9 to 14 are their rate forms
       /// offset by 9.
       /// </summary>
       dtCtrIORead = 3,
       dtCtrIOWrite = 4,
       dtCtrIOOther = 5,
       dtCtrProcKernel = 6,
       dtCtrProcUser = 7,
       dtCtrProcPF = 8,
       dtCtrIOReadRate = 9,
       dtCtrIOWriteRate = 10,
       dtCtrIOOtherRate = 11,
       dtCtrProcKernelRate = 12,
       dtCtrProcUserRate = 13,
       dtCtrProcPFRate = 14,
       dtCtrIOAll = 15,

       dtCtrIOAllRate = 16,

       dtCtrProcTime = 17,
       dtCtrProcTimeRate = 18,

       /// <summary>
       /// dtLastAttrib, 19, is one past the highest counter value.
       /// </summary>
       dtLastAttrib = 19
   }

   internal enum dtProcType {
      dtSystem = -1,
      dtProc = 0,
   }

   internal enum sampleBits {
      bitRequested = 1,
   }

   internal enum sampleTypes {
      sampleHdr = 0,
      sampleCtr = 1,
      /// <summary>
      /// Types 2 to 7 follow procStats order offset by 2.
      /// </summary>
      sampleProcIORead = 2, 
      sampleProcIOWrite = 3, 
      sampleProcIOOther = 4, 
      sampleProcKernel = 5, 
      sampleProcUser = 6, 
      sampleProcPF = 7, 
      /// <summary>
      /// sampleLast, 8, counts the types 0 to 7.
      /// </summary>
      sampleLast = 8, 
   }

}
