/*
 * Declares process sort orders and indexes for per-process I/O and processor statistics.
 */
namespace Analyzer {
   public enum ProcessSortType {
      ByName,
      ByProcessorTime,
      ByIO,
      ByInvocations,
      ByBusyTime,
   }

   internal enum procStats {
      statIORead,
      statIOWrite,
      statIOOther,
      statProcKernel,
      statProcUser,
      statProcPF,
      /// <summary>
      /// statN, 6, equals the number of statistics before it.
      /// </summary>
      statN
   }
}
