/*
 * Declares the COM event interface whose callbacks report each update's download and install
 * steps: start, next update, progress, failure, completion, and continuation after a reboot or
 * shutdown.
 */
using System;
using System.Runtime.InteropServices;

namespace VUAgentLib
{
    /// <summary>
    /// The interface is IDispatch-based, so events are delivered by DispId. Each DispId must match
    /// the COM source, and declaration order does not matter.
    /// </summary>
    [ComImport]
    [Guid("0bb9ad71-8e8b-4230-9d36-207e43ef1d52")]
    [TypeIdentifier]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _IMiteVelObjectEvents
    {
        #region Public Methods

        [DispId(7)]
        void InstallCompleteAfterRebooting();

        /// <summary>
        /// Both lists arrive as single BSTR strings rather than as collections.
        /// </summary>
        [DispId(13)]
        void InstallComplete([MarshalAs(UnmanagedType.BStr)] string bstrUpdtedSuccessfulList, [MarshalAs(UnmanagedType.BStr)] string bstrUpdatedFailedList);

        [DispId(12)]
        void InstallCompleteAfterShutdown();

        [DispId(5)]
        void InstallUpdateStart([MarshalAs(UnmanagedType.BStr)] string bstrUpdateID);

        [DispId(6)]
        void InstallNextUpdate([MarshalAs(UnmanagedType.BStr)] string bstrUpdateID);

        [DispId(4)]
        void DownloadComplete();

        #region IMiteVelObjectEvents Members

        /// <summary>
        /// Carries the downloaded size as an unsigned 64-bit count, passed alongside the update's
        /// ID.
        /// </summary>
        [DispId(2)]
        void DownloadProgressChanged([MarshalAs(UnmanagedType.BStr)] string bstrUpdateID, ulong ullDownloadedSize);

        [DispId(8)]
        void DownloadFailed([MarshalAs(UnmanagedType.BStr)] string bstrUpdateID);

        [DispId(3)]
        void DownloadNextUpdate([MarshalAs(UnmanagedType.BStr)] string bstrUpdateID);

        [DispId(1)]
        void DownloadUpdateStart([MarshalAs(UnmanagedType.BStr)] string bstrUpdateID);

        #endregion

        #region IMiteVelObjectEvents Members

        [DispId(10)]
        void ContinueInstallingAfterRebooting();

        [DispId(11)]
        void ContinueInstallingAfterShutdown();

        #endregion

        #endregion
    }
}
