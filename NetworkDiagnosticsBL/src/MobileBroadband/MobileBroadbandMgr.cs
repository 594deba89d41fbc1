/*
 * Drives a mobile broadband device through the MbnApi COM interfaces: it connects with a stored
 * profile, disconnects active connections, and reads the signal strength, cellular class,
 * subscriber numbers and software radio state. It can also request that the radio be turned on.
 * The private helpers each take element 0 of a manager's list of interfaces, connections or
 * profiles, so the methods that use them act on the first one found. ConnectToWWANNetwork advises
 * an MbnConnectionEventsSink and issues Connect. It then blocks on the shared auto-reset handle
 * until OnConnectComplete sets it and stores the new connection in Global.g_IMbnConnection. Most
 * public methods catch every exception and report a false or zero result instead.
 */
using System;
using System.Net.NetworkInformation;
using System.Xml;
using System.Threading;
using MbnApi;
using NetworkDiagnosticsAPI.Entities;
using System.Runtime.InteropServices;

namespace NetworkDiagnosticsBL.MobileBroadband
{
    class MobileBroadbandMgr
    {
        /// <summary>
        /// Auto-reset means each Set releases one WaitOne and the handle drops back to unsignaled,
        /// so one connect attempt's signal is consumed by that attempt's wait.
        /// </summary>
        private EventWaitHandle _eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);

        /// <summary>
        /// Returns true in two cases: the first connection is already activated, or the completion
        /// event arrives within the timeout with an activated connection. Every other path,
        /// including an exception or a timeout, ends in false, because bRet is never set to true.
        /// </summary>
        public bool ConnectToWWANNetwork()
        {
            bool bRet = false;
            IConnectionPoint ipConPoint = null;
            uint pdwCookie = 0;

            try
            {
                // Get IMbnConnection interface
                IMbnConnection mbnConnection = null;
                bool bGetConnection = GetMbnConnection(ref mbnConnection);
                if (!bGetConnection)
                {
                    return false;
                }

                // This exit comes before any sink is advised, but the finally block still runs:
                // ipConPoint is null, so only the global is cleared.
                if(IsConnected(ref mbnConnection))
                {
                    return true;
                }
                
                // Get IConnectionPointContainer Interface
                MbnConnectionManager mbnConnectionMgr = new MbnConnectionManager();
                if (null == mbnConnectionMgr)
                {
                    return false;
                }
                IConnectionPointContainer conContainer = mbnConnectionMgr as IConnectionPointContainer;
                if (null == conContainer)
                {
                    return false;
                }

                // Get IConnectionPoint Interface
                Guid eventGUID = typeof(IMbnConnectionEvents).GUID;
                conContainer.FindConnectionPoint(ref eventGUID, out ipConPoint);
                if (null == ipConPoint)
                {
                    return false;
                }
                // Start to listen on IMbnConnectionEvents Interface
                MbnConnectionEventsSink sink = new MbnConnectionEventsSink(_eventWaitHandle);
                // Advise must come before Connect, or OnConnectComplete could fire with no sink
                // registered and the wait below would time out; pdwCookie is what finally hands to
                // Unadvise.
                ipConPoint.Advise(sink, out pdwCookie);

                // Get profile name
                string strProfileName = GetProfileName();
                // Failing here happens after Advise, so the finally block still unadvises the
                // sink.
                if ((strProfileName == null) || (string.Empty == strProfileName))
                {
                    return false;
                }

                // Connect to Mobile Broadband
                uint puRequestID;
                // Connect only starts the request; its outcome arrives through the sink, and
                // puRequestID is not matched against the event's requestID.
                mbnConnection.Connect(
                    MBN_CONNECTION_MODE.MBN_CONNECTION_MODE_PROFILE,
                    strProfileName,
                    out puRequestID);

                // Waits at most 10 * 1000 = 10000 ms; the connection checked is the one the sink
                // stored, not mbnConnection, and a timeout falls through to the false return.
                if (_eventWaitHandle.WaitOne((int)(10 * 1000)))
                {
                    if (IsConnected(ref Global.g_IMbnConnection))
                    {
                        return true;
                    }
                }

            }
            catch
            {
                return false;
            }
            finally
            {
                // ipConPoint stays null when the method fails before FindConnectionPoint, so
                // Unadvise is called only once a connection point was obtained.
                if (null != ipConPoint)
                {
                    ipConPoint.Unadvise(pdwCookie);
                }
                // Clearing the static after every attempt means the next call's IsConnected sees
                // only a connection delivered during that call.
                Global.g_IMbnConnection = null;
            }

            return bRet;
        }

        /// <summary>
        /// Returns 0 when no interface exists, when the object does not expose IMbnSignal, or on
        /// any exception, so 0 also stands for failure.
        /// </summary>
        public uint GetSignalStrength()
        {
            uint signalStrength = 0;
            try
            {
                IMbnInterface mbnInterface = null;
                bool bGetInterface = GetMbnInterface(ref mbnInterface);
                if (!bGetInterface)
                {
                    return signalStrength;
                }

                // The interface object is turned into its IUnknown pointer and back, and the as
                // cast then makes the runtime query the same COM object for IMbnSignal.
                IntPtr iMbnInterface = Marshal.GetIUnknownForObject(mbnInterface);
                if (IntPtr.Zero == iMbnInterface)
                {
                    return signalStrength;
                }

                IMbnSignal mbnSignal = Marshal.GetObjectForIUnknown(iMbnInterface) as IMbnSignal;
                if(null == mbnSignal)
                {
                    return signalStrength;
                }

                signalStrength = mbnSignal.GetSignalStrength();                
            }
            catch
            {
                return signalStrength;
            }

            return signalStrength;
        }

        /// <summary>
        /// Unlike the helpers, this walks every connection and calls Disconnect on each activated
        /// one. It returns true once at least one disconnect was requested, without waiting for
        /// completion. If an exception hits partway through, the value reached so far is returned.
        /// </summary>
        public bool DisconnectMobileBroadband()
        {
            bool bRet = false;

            MbnConnectionManager mbnConMgr = new MbnConnectionManager();
            // If the cast yields null, the GetConnections call inside the try throws and the
            // method returns false.
            IMbnConnectionManager mbnManager = mbnConMgr as IMbnConnectionManager;

            try
            {
                Array connections = mbnManager.GetConnections() as Array;
                MBN_ACTIVATION_STATE state;
                string strActiveId = string.Empty;
                uint puRequestID = 0;

                foreach (IMbnConnection connection in connections)
                {
                    /* Retrieves the state of the connection */
                    connection.GetConnectionState(out state, out strActiveId);
                    if (MBN_ACTIVATION_STATE.MBN_ACTIVATION_STATE_ACTIVATED == state)
                    {
                        connection.Disconnect(out puRequestID); // Disconnect
                        bRet = true;
                    }
                }
            }
            catch
            {
                return bRet;
            }

            return bRet;
        }

        /// <summary>
        /// The out value is set to Unknown first, so it is assigned on every path, including early
        /// returns and exceptions. CDMA and GSM classes map across and return true; any other class
        /// returns false.
        /// </summary>
        public bool GetCellularDeviceType(out NetworkDiagnosticsAPI.Entities.CellularDeviceType cellularDevType)
        {
            bool bRet = false;
            cellularDevType = CellularDeviceType.Unknown;

            try
            {
                IMbnInterface mbnInterface = null;
                bool bGetInterface = GetMbnInterface(ref mbnInterface);
                if (!bGetInterface)
                {
                    return bRet;
                }

                 MBN_INTERFACE_CAPS interfaceCap = mbnInterface.GetInterfaceCapability();
                 if (interfaceCap.cellularClass == MBN_CELLULAR_CLASS.MBN_CELLULAR_CLASS_CDMA)
                 {
                     cellularDevType = CellularDeviceType.CDMA;
                     bRet = true;
                 }
                 else if (interfaceCap.cellularClass == MBN_CELLULAR_CLASS.MBN_CELLULAR_CLASS_GSM)
                 {
                     cellularDevType = CellularDeviceType.GSM;
                     bRet = true;
                 }
                 else
                 {
                     cellularDevType = CellularDeviceType.Unknown;
                 }
            }
            catch
            {
                return bRet;
            }
            return bRet;
        }
        /// <summary>
        /// This method has no try block, so COM or null-reference exceptions reach the caller. An
        /// empty number list counts as activated. Otherwise, any number that starts with neither
        /// "00" nor "+00" makes it true: {"00", "+00"} gives false, while {"00", "123"} gives true.
        /// </summary>
        public bool IsWWANActivated()
        {
            bool bRet = false;

            IMbnInterface mbnInterface = null;
            bool bGetInterface = GetMbnInterface(ref mbnInterface);
            if (!bGetInterface)
            {
                return bRet;
            }

            IMbnSubscriberInformation mbnSubscriberInformation = mbnInterface.GetSubscriberInformation();
            if (null == mbnSubscriberInformation)
            {
                return bRet;
            }

            Array telephoneNumbers = mbnSubscriberInformation.TelephoneNumbers as Array;
            if (telephoneNumbers.Length == 0)
            {
                bRet = true;
                return bRet;
            }

            for (int i = 0; i < telephoneNumbers.Length; i++)
            {
                // Ordinal comparison keeps the prefix test independent of culture.
                if (!telephoneNumbers.GetValue(i).ToString().StartsWith("00", StringComparison.Ordinal))
                {
                    if (!telephoneNumbers.GetValue(i).ToString().StartsWith("+00", StringComparison.Ordinal))
                    {
                        bRet = true;
                        break;
                    }
                }
            }

            return bRet;
        }

        /// <summary>
        /// Picks element 0 of the interface list and returns false when the list is empty or an
        /// exception is caught.
        /// </summary>
        private bool GetMbnInterface(ref IMbnInterface mbnInterface)
        {
            bool bRet = false;

            // The explicit cast sits outside the try, so an InvalidCastException from it reaches
            // the caller instead of becoming false.
            IMbnInterfaceManager interfaceMgr = (IMbnInterfaceManager)new MbnInterfaceManager();
            try
            {
                if (null == interfaceMgr)
                {
                    return bRet;
                }

                Array interfaces = interfaceMgr.GetInterfaces() as Array;
                if (interfaces.Length > 0)
                {
                    mbnInterface = interfaces.GetValue(0) as IMbnInterface;
                    bRet = true;
                }
            }
            catch
            {
                return bRet;
            }

            return bRet;
        }

        /// <summary>
        /// Same pattern as GetMbnInterface, applied to connections: element 0 of the manager's list
        /// is returned, and false means none were found or an exception was caught.
        /// </summary>
        private bool GetMbnConnection(ref IMbnConnection mbnConnection)
        {
            bool bRet = false;

            IMbnConnectionManager connectionMgr = (IMbnConnectionManager)new MbnConnectionManager();
            try
            {
                if (null == connectionMgr)
                {
                    return bRet;
                }
                Array connections = connectionMgr.GetConnections() as Array;
                if (connections.Length > 0)
                {
                    mbnConnection = connections.GetValue(0) as IMbnConnection;
                    bRet = true;
                }
            }
            catch
            {
                return bRet;
            }

            return bRet;
        }

        /// <summary>
        /// Profiles are listed for the first interface only, and the first profile in that list is
        /// chosen.
        /// </summary>
        private bool GetMbnConnectionProfile(ref IMbnConnectionProfile mbnConnectionProfile)
        {
            bool bRet = false;

            IMbnConnectionProfileManager proManager = (IMbnConnectionProfileManager)new MbnConnectionProfileManager();

            try
            {
                if (null == proManager)
                {
                    return bRet;
                }
                IMbnInterface mbnInterface = null;
                bool bGetInterface = GetMbnInterface(ref mbnInterface);
                if (!bGetInterface)
                {
                    return bRet;
                }
                Array connections = proManager.GetConnectionProfiles(mbnInterface) as Array;
                if (connections.Length > 0)
                {
                    mbnConnectionProfile = connections.GetValue(0) as IMbnConnectionProfile;
                    bRet = true;
                }
            }
            catch
            {
                return bRet;
            }

            return bRet;
        }

        /// <summary>
        /// Returns an empty string when no profile exists. Otherwise it returns the inner text of
        /// the first element named "Name" anywhere in the profile XML. Malformed XML, or XML with
        /// no such element, throws to the caller, which ConnectToWWANNetwork catches.
        /// </summary>
        private string GetProfileName()
        {
            string profileName = string.Empty;

            IMbnConnectionProfile mbnConnectionProfile = null;
            bool bGetProfile = GetMbnConnectionProfile(ref mbnConnectionProfile);
            if (!bGetProfile)
            {
                return profileName;
            }

            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs or entities referenced by the profile XML are not
            // fetched during LoadXml.
            doc.XmlResolver = null;
            doc.LoadXml(mbnConnectionProfile.GetProfileXmlData());
            profileName = doc.GetElementsByTagName("Name")[0].InnerText.ToString();

            return profileName;
        }

        /// <summary>
        /// A null connection gives false without a COM call. Only the ACTIVATED state counts as
        /// connected, so activating or deactivating states give false.
        /// </summary>
        private bool IsConnected(ref IMbnConnection mbnConnection)
        {
            bool bRet = false;

            if (null == mbnConnection)
            {
                return bRet;
            }

            MBN_ACTIVATION_STATE state;
            string strConnId = string.Empty;
            mbnConnection.GetConnectionState(out state, out strConnId);

            if (state == MBN_ACTIVATION_STATE.MBN_ACTIVATION_STATE_ACTIVATED)
            {
                bRet = true;
            }

            return bRet;

        }

        /// <summary>
        /// Reports true only when a first interface exists and its capability structure has a
        /// non-null deviceID; any exception yields false.
        /// </summary>
        public bool IsWWANDeviceExist()
        {
            bool retVal = false;
            try
            {
                IMbnInterface iMBN = null;
                bool bRet = GetMbnInterface(ref iMBN);
                if (bRet)
                {
                    if (null != iMBN.GetInterfaceCapability().deviceID)
                    {
                        retVal = true;
                    }
                }
            }
            catch
            {
            }
            return retVal;
        }


        /// <summary>
        /// Returns true only when the software radio state is MBN_RADIO_ON. A failed query leaves
        /// radio null, and the resulting exception is caught as false.
        /// </summary>
        public bool IsWWANSoftwareRadioOn()
        {
            bool flag = false;
            IntPtr utf8Value = new IntPtr(0);

            try
            {
                IMbnInterface interaceMbn = null;
                bool bRet = GetMbnInterface(ref interaceMbn);

                if (true == bRet)
                {
                    IMbnRadio radio = null;
                    Guid iidd = Guid.Parse("{DCCCCAB6-201F-4BBB-AAEE-338E368AF6FA}");
                    // GetComInterfaceForObject yields the IMbnInterface pointer, and
                    // QueryInterface writes the pointer for the interface named by iidd into
                    // utf8Value.
                    Marshal.QueryInterface(Marshal.GetComInterfaceForObject(interaceMbn, typeof(IMbnInterface)), ref iidd, out utf8Value);
                    radio = Marshal.GetObjectForIUnknown(utf8Value) as IMbnRadio;

                    if (MBN_RADIO.MBN_RADIO_ON == radio.SoftwareRadioState)
                    {
                        flag = true;
                    }
                }
            }

            catch
            {
                flag = false;
            }
            finally
            {
                if (Marshal.IsComObject(utf8Value))
                {
                    Marshal.Release(utf8Value);
                }
            }
            return flag;
        }

        /// <summary>
        /// Only requests the radio be switched on: the request ID is discarded, completion is not
        /// awaited, and all exceptions are swallowed, so the outcome isn't reported here.
        /// </summary>
        public void TurnOnWWANSoftwareRadio()
        {
            IntPtr utf8Value = new IntPtr(0);
            uint puRequestId = 0;
            try
            {
                IMbnInterface interaceMbn = null;
                bool bRet = GetMbnInterface(ref interaceMbn);

                if (true == bRet)
                {
                    IMbnRadio radio = null;
                    Guid iidd = Guid.Parse("{DCCCCAB6-201F-4BBB-AAEE-338E368AF6FA}");
                    Marshal.QueryInterface(Marshal.GetComInterfaceForObject(interaceMbn, typeof(IMbnInterface)), ref iidd, out utf8Value);
                    radio = Marshal.GetObjectForIUnknown(utf8Value) as IMbnRadio;

                    radio.SetSoftwareRadioState(MBN_RADIO.MBN_RADIO_ON, out puRequestId);
                }
 
            }

            catch
            {
            }
            finally
            {
                if (Marshal.IsComObject(utf8Value))
                {
                    Marshal.Release(utf8Value);
                }
            }
        }
        
    }
}
