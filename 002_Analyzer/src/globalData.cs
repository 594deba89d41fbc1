/*
 * Holds process-wide static values: the core count, the SID text and the user name, copied from
 * sysinfo once by the static constructor the first time the class is used. It also keeps a list of
 * trace messages that is created when first needed. ncores and Sid can be overwritten later, while
 * user is read-only.
 */
using System.Collections.Generic;

namespace Analyzer
{
    public static class globalData
    {
        public static readonly string UPLOAD_DIR = "\\UpldReports";
        static int _ncores;
        static string _Sid;
        static string _User;

        // messages list
        static List<string> _messages;

        // default static constructor
        static globalData()
        {
            _ncores     = sysinfo.ncores;
            // sysinfo.sid is stored in its ToString form, so Sid is always text.
            _Sid        = sysinfo.sid.ToString();
            _User       = sysinfo.username;
        }

        public static int ncores
        {
            set
            {
                _ncores = value;
            }
            get
            {
                return _ncores;
            }
        }
        public static string Sid
        {
            get
            {
                return _Sid;
            }
            set
            {
                _Sid = value;
            }
        }

        //
        // user name of logged-in user
        //
        public static string user
        {
            get
            {
                return _User;
            }
        }

        // list of trace messages
        public static List<string> messages
        {
            get
            {
                // This getter and addmsg both create the list on first use with capacity 32, so
                // neither one needs the other to run first.
                if (_messages == null)
                {
                    _messages = new List<string>(32);
                }
                return _messages;
            }
        }

        // add a string to _messages.
        internal static void addmsg(string s)
        {
            if (_messages == null)
            {
                _messages = new List<string>(32);
            }
            _messages.Add(s);
        }
    }
}
