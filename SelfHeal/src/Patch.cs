/*
 * Holds the data for one patch as five strings. The constructor sets all five, and each property
 * can read or replace its field afterwards. Nothing is checked or converted: the priority stays
 * plain text rather than a Priority value, and the checksum is kept exactly as given.
 */
using System;

namespace SelfHeal
{
    public class Patch
    {
        private String _title;        
        private String _fileName;
        private String _urlPath;
        private String _fileCrc;
        private String _patchPriority;

        /// <summary>
        /// Arguments map one to one, in order, onto the fields; null or empty values are stored as
        /// they are.
        /// </summary>
        public Patch(String title, String fileName, String urlPath, String fileCrc, String priority)
        {
            this._title = title;            
            this._fileName = fileName;
            this._urlPath = urlPath;
            this._fileCrc = fileCrc;
            this._patchPriority = priority;
        }

        public String Title
        {
            get { return this._title; }
            set { this._title = value; }
        }        

        public String FileName
        {
            get { return this._fileName; }
            set { this._fileName = value; }
        }

        public String UrlPath
        {
            get { return this._urlPath; }
            set { this._urlPath = value; }
        }

        public String FileCrc
        {
            get { return this._fileCrc; }
            set { this._fileCrc = value; }
        }

        /// <summary>
        /// Returns whatever priority text was passed in or set, with no mapping to Priority values.
        /// </summary>
        public String PatchPriority
        {
            get { return this._patchPriority; }
            set { this._patchPriority = value; }
        }
    }
}
