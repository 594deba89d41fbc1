/*
 * Defines the enums that classify a software record, and SoftwareData, a mutable class that
 * carries them together with text, link and time details for one item. Every member of
 * SoftwareData is a plain get/set property over its own field, with no validation. A fresh
 * instance therefore has each enum field at its first member, null reference fields, and a default
 * Installed time until a caller assigns values.
 */
using System;

namespace SelfHeal
{
    /// <summary>
    /// Values are numbered from zero in declaration order, so an unset HistoryCategory reads as
    /// SoftwareUpdate, not None.
    /// </summary>
    public enum HistoryCategory
    {
        SoftwareUpdate,
        PELVOVANStatusReport,
        HDDiagnostics,
        DiskAndRegCleaner,
        Other,
        None
    }

    /// <summary>
    /// Unknown is declared first, so it is the default for an unset SoftwareData.Group.
    /// </summary>
    public enum SoftwareDataGroup
    {
        Unknown,
        NewSoftware,
        Critical,
        Other
    }

    public enum SoftwareDataMethod
    {
        PelvovanAutoUpdate,
        PelvovanSoftwareSelfUpdate,
        MiteVelAuto,
        MiteVelManual,
        SelfHeal,
    }

    public enum SoftwareUpdateGroup
    {
        CriticalUpdates,
        NewSoftware,
        OptionalUpdates,
        IndividualUpdates,
    }

    public class SoftwareData
    {
        private HistoryCategory _category;
        private SoftwareDataGroup _group;
        private String _name;
        private SoftwareDataMethod _installedMethod;
        /// <summary>
        /// Size is kept as text, so no unit or numeric form is enforced.
        /// </summary>
        private String _size;

        private String _status;
        private String _errorCode;

        private String _description;
        private String _linkText;
        /// <summary>
        /// Only the address is a Uri; its display text is a separate string, and the two are not
        /// kept in step.
        /// </summary>
        private Uri _linkUrl;

        private DateTime _installed;

        /// <summary>
        /// The getter returns the same array instance it holds, so a caller's changes to its
        /// elements show in the record.
        /// </summary>
        private Object[] _customData;

        public HistoryCategory Category
        {
            get { return this._category; }
            set { this._category = value; }
        }
        public SoftwareDataGroup Group
        {
            get { return this._group; }
            set { this._group = value; }
        }
        public String Name
        {
            get { return this._name; }
            set { this._name = value; }
        }
        public SoftwareDataMethod InstalledMethod
        {
            get { return this._installedMethod; }
            set { this._installedMethod = value; }
        }
        public String Size
        {
            get { return this._size; }
            set { this._size = value; }
        }
        public String Status
        {
            get { return this._status; }
            set { this._status = value; }
        }
        public String ErrorCode
        {
            get { return this._errorCode; }
            set { this._errorCode = value; }
        }
        public String Description
        {
            get { return this._description; }
            set { this._description = value; }
        }
        public String LinkText
        {
            get { return this._linkText; }
            set { this._linkText = value; }
        }
        public Uri LinkUrl
        {
            get { return this._linkUrl; }
            set { this._linkUrl = value; }
        }
        /// <summary>
        /// DateTime is a struct, so an unset record reports DateTime.MinValue rather than null.
        /// </summary>
        public DateTime Installed
        {
            get { return this._installed; }
            set { this._installed = value; }
        }
        public Object[] CustomData
        {
            get { return this._customData; }
            set { this._customData = value; }
        }
    }
}
