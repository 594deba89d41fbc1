/*
 * Carries patch install results to event handlers. AsyncUpdatedEventArgs reports success and
 * failure counts, a StatusTag and the installed patches. UpdatedProgressChangedEventArgs pairs one
 * Patch with a percentage for progress reports. Both are read-only after construction, since their
 * properties only expose getters.
 */
using System;

namespace SelfHeal
{
    public class AsyncUpdatedEventArgs : EventArgs
    {
        private int _successNumber = 0;
        private int _failedNumber = 0;
        private StatusTag _status = StatusTag.Undefined;
        private Patch[] _installedPatchesList = null;

        /// <summary>
        /// The counts are stored as given; nothing ties them to the length of installedPatchesList.
        /// </summary>
        public AsyncUpdatedEventArgs(int successNum, int failedNum, StatusTag status, Patch[] installedPatchesList)
        {
            this._successNumber = successNum;
            this._failedNumber = failedNum;
            this._status = status;
            this._installedPatchesList = installedPatchesList;
        }

        public int SuccessNum
        {
            get { return this._successNumber; }
        }

        public int FailedNum
        {
            get { return this._failedNumber; }
        }

        public StatusTag UpdateStatus
        {
            get { return this._status; }
        }

        /// <summary>
        /// Returns the array as passed, not a copy, so handlers share its elements; it may be null.
        /// </summary>
        public Patch[] InstalledPatchesList
        {
            get { return this._installedPatchesList; }
        }
    }

    public class UpdatedProgressChangedEventArgs : EventArgs
    {
        private int _progressPercentage = 0;
        private Patch _updatePatch = null;

        public UpdatedProgressChangedEventArgs(Patch updatePatch, int progressPercentage)
        {
            this._updatePatch = updatePatch;
            // The percentage is stored without a range check, so values outside 0 to 100 pass
            // through.
            this._progressPercentage = progressPercentage;
        }

        public int ProgressPercentage
        {
            get { return this._progressPercentage; }
        }

        public Patch UpatePatch
        {
            get { return this._updatePatch; }
        }
    }

}
