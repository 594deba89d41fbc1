/*
 * A plain status record whose constructor fills only the start-up path, taken from the given
 * registry reader; the argument string, file-type and port lists, exit code, exception text and
 * request start are left for callers to set.
 */
using System;
using System.Collections.Generic;

    namespace Analyzer
    {
        public class CollectorStatusObject
        {
            public enum EnumProcOk { OK=0,  NO=1 };

            public string startUpPath;
            public string cmdArgs;
            public List<String> fileTypes = new List<String>();
            public List<String> ports = new List<String>();
            public int exitCode;
            public string procExceptionString;
            public DateTime procReqStart;

            public CollectorStatusObject( EsrvRegistryReader reader )
            {
                startUpPath = reader.ExtractStartUpPath();
            }
        }
    }
