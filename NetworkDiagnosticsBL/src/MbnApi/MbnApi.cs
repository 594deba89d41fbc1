/*
 * Declares COM interfaces used through interop: the connection-point pair that lets a client
 * subscribe to a COM object's events, a mobile broadband connection, and the event sink for that
 * connection. A client asks IConnectionPointContainer.FindConnectionPoint for the IID of
 * IMbnConnectionEvents, calls Advise with an object implementing that interface, and keeps the
 * returned cookie for Unadvise. Connect and Disconnect hand back a request ID. Their outcome
 * arrives later on the sink through OnConnectComplete or OnDisconnectComplete, which carry a
 * request ID and an HRESULT status.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace MbnApi
{
    [TypeIdentifier]
    [Guid("B196B286-BAB4-101A-B69C-00AA00341D07")]
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IConnectionPoint
    {
        void GetConnectionInterface(out Guid pIID);

        void GetConnectionPointContainer([MarshalAs(UnmanagedType.Interface)] out IConnectionPointContainer ppCPC);

        /// <summary>
        /// The cookie returned here is the value Unadvise takes to end this subscription.
        /// </summary>
        void Advise(
            [In,
            MarshalAs(UnmanagedType.IUnknown)] object pUnkSink, 
            out uint pdwCookie);

        void Unadvise([In] uint dwCookie);
    }

    [TypeIdentifier]
    [Guid("B196B284-BAB4-101A-B69C-00AA00341D07")]
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IConnectionPointContainer
    {
        void EnumConnectionPoints([MarshalAs(UnmanagedType.Interface)] out object ppEnum);

        /// <summary>
        /// riid is passed by ref so it marshals as a pointer to the GUID the native method expects.
        /// </summary>
        void FindConnectionPoint(
            [In] ref Guid riid,
            [MarshalAs(UnmanagedType.Interface)] out IConnectionPoint ppCP);
    }


    /// <summary>
    /// IUnknown vtable layout, so the methods must stay in the native order.
    /// </summary>
    [TypeIdentifier]
    [ComImport]
    [Guid("DCBBBAB6-200D-4BBB-AAEE-338E368AF6FA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMbnConnection
    {
        string ConnectionID { [return: MarshalAs(UnmanagedType.BStr)] get; }

        string InterfaceID { [return: MarshalAs(UnmanagedType.BStr)] get; }

        void Connect(
            [In] MBN_CONNECTION_MODE connectionMode,
            [In, MarshalAs(UnmanagedType.LPWStr)] string strProfile,
            out uint requestID);

        void Disconnect(out uint requestID);

        void GetConnectionState(
            out MBN_ACTIVATION_STATE ConnectionState,
            [MarshalAs(UnmanagedType.BStr)] out string ProfileName);
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("DCBBBAB6-200E-4BBB-AAEE-338E368AF6FA")]
    [TypeIdentifier]
    public interface IMbnConnectionEvents
    {
        /// <summary>
        /// status is marshaled as an HRESULT, so a negative value means the request failed.
        /// </summary>
        void OnConnectComplete(
            [In, MarshalAs(UnmanagedType.Interface)] IMbnConnection newConnection,
            [In] uint requestID,
            [In, MarshalAs(UnmanagedType.Error)] int status);

        void OnDisconnectComplete(
            [In, MarshalAs(UnmanagedType.Interface)] IMbnConnection newConnection, 
            [In] uint reqeustID,
            [In, MarshalAs(UnmanagedType.Error)] int status);

        void OnConnectStateChange([In, MarshalAs(UnmanagedType.Interface)] IMbnConnection newConnection);

        void OnVoiceCallStateChange([In, MarshalAs(UnmanagedType.Interface)] IMbnConnection newConnection);
    }
}
