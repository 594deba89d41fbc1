/*
 * Holds one process-wide COM tool manager and lazily creates each tool from it, caching that tool
 * so later callers get the same object. ReleaseTools frees the tools and clears their fields, so
 * the next getter builds a new one. ReleaseObjects also releases the tool manager, which is
 * readonly and is not created again.
 */
using System.Runtime.InteropServices;
using ioloToolsTypeLib;

namespace JalreZa
{
    public static class IoloSharedObjects
    {
        /// <summary>
        /// Built once in the static constructor; the field is readonly, so after ReleaseObjects it
        /// still refers to the released manager.
        /// </summary>
        private static readonly ToolManagerClass _toolManager;
        private static IMemCompact _memCompact;
        private static INetBooster _netBooster;
        private static IProgramAccelerator _programAccelerator;
        private static IPCCleanup _pcCleanup;
        private static IRegCleaner _regCleaner;
        private static IDiskDefrag _diskDefrag;
        private static IRegCompactor _regCompactor;
        

        static IoloSharedObjects()
        {
            _toolManager = new ToolManagerClass();
        }


        public static ToolManagerClass ToolManager
        {
            get
            {
                return _toolManager;
            }
        }

        /// <summary>
        /// The callback is used only when the tool is created. For example, a second call passing
        /// another callback gets the first tool, still wired to the first callback. Every getter
        /// below follows this pattern.
        /// </summary>
        public static IMemCompact GetMemoryCompactor(IToolProgress callback)
        {
            if (_memCompact == null)
            {
                _memCompact = (IMemCompact)ToolManager.CreateTool(Tools.ePM, callback);
            }

            return _memCompact;
        }

        public static INetBooster GetNetBooster(IToolProgress callback)
        {
            if (_netBooster == null)
            {
                _netBooster = (INetBooster)ToolManager.CreateTool(Tools.eNBT, callback);
            }

            return _netBooster;
        }

        public static IProgramAccelerator GetProgramAccelerator(IToolProgress callback)
        {
            if (_programAccelerator == null)
            {
                _programAccelerator = (IProgramAccelerator)ToolManager.CreateTool(Tools.ePA, callback);
            }

            return _programAccelerator;
        }

        public static IPCCleanup GetPCCleanupTool(IToolProgress callback)
        {
            if (_pcCleanup == null)
            {
                _pcCleanup = (IPCCleanup)ToolManager.CreateTool(Tools.ePCC, callback);
            }

            return _pcCleanup;
        }

        public static IRegCleaner GetRegCleaner(IToolProgress callback)
        {
            if (_regCleaner == null)
            {
                _regCleaner = (IRegCleaner)ToolManager.CreateTool(Tools.eReg, callback);
            }
            return _regCleaner;
        }

        public static IDiskDefrag GetDiskDefragTool(IToolProgress callback)
        {
            if (_diskDefrag == null)
            {
                _diskDefrag = (IDiskDefrag)ToolManager.CreateTool(Tools.eDiskDefrag, callback);
            }

            return _diskDefrag;
        }

        public static IRegCompactor GetRegCompactorTool(IToolProgress callback)
        {
            if (_regCompactor == null)
            {
                _regCompactor = (IRegCompactor)ToolManager.CreateTool(Tools.eRegCompact, callback);
            }

            return _regCompactor;
        }

        /// <summary>
        /// Tools are released before the manager that created them.
        /// </summary>
        public static void ReleaseObjects()
        {
            ReleaseTools();

            if (_toolManager != null)
            {
                ReleaseComObject(_toolManager);
            }
        }


        /// <summary>Releases a tool of the library; only a COM object holds a reference count to release.</summary>
        private static void ReleaseComObject(object tool)
        {
            // Only runtime callable wrappers have a COM reference count, so any other object is
            // skipped.
            if (Marshal.IsComObject(tool))
            {
                Marshal.ReleaseComObject(tool);
            }
        }

        /// <summary>
        /// Every non-null tool is released and its field cleared; a tool that was never created is
        /// skipped.
        /// </summary>
        public static void ReleaseTools()
        {
            if (_memCompact != null)
            {
                ReleaseComObject(_memCompact);
                _memCompact = null;
            }

            if (_netBooster != null)
            {
                ReleaseComObject(_netBooster);
                _netBooster = null;
            }

            if (_programAccelerator != null)
            {
                ReleaseComObject(_programAccelerator);
                _programAccelerator = null;
            }

            if (_regCleaner != null)
            {
                ReleaseComObject(_regCleaner);
                _regCleaner = null;
            }

            if (_regCompactor != null)
            {
                ReleaseComObject(_regCompactor);
                _regCompactor = null;
            }

            if (_diskDefrag != null)
            {
                ReleaseComObject(_diskDefrag);
                _diskDefrag = null;
            }

            if (_pcCleanup != null)
            {
                ReleaseComObject(_pcCleanup);
                _pcCleanup = null;
            }
        }
    }
}
