/*
 * Forwards numbered UI events to the PELVOVANImprovement telemetry calls, but only after a
 * successful opt-in start. Init reads the CollectData registry flag through User.HasOptedIn and,
 * when that value is nonzero, starts the collector; a zero return from Initialize sets a static
 * flag that PhilatelistCall and FinalPhilatelist both check first. Callers are therefore expected
 * to run Init, then any number of PhilatelistCall, then FinalPhilatelist; before a successful Init
 * the other two do nothing. Init and FinalPhilatelist catch exceptions and write them to the log
 * file through Log.Append, while PhilatelistCall lets exceptions reach its caller.
 */
using System;

namespace MetricsLogging
{
	/// <summary>
	/// Static entry point for the host application; it holds no per-instance state, only the flag
	/// below and the constant timeout.
	/// </summary>
	public static class VECMetricsLogging
	{
		#region (Fields)
		/// <summary>
		/// Timeout in milliseconds used when finalizing
		/// </summary>
		private const int uiTimeoutInMs = 5000;

		/// <summary>
		/// Becomes true only inside Init, when the user has opted in and Initialize returned 0; it
		/// stays false if the registry key or value is missing, if the value is 0, or if any step
		/// of Init throws first.
		/// </summary>
		private static bool bAlreadyInitialized = false;
		#endregion

		/// <summary>
		/// Initializes this instance.
		/// </summary>
		public static void Init()
		{		
			try {
                // Runs before the opt-in check; if it throws, the catch below logs the exception
                // and both the opt-in check and Initialize are skipped, leaving the flag
                // unchanged.
                Diagnostics.MinimizeMaxWorkingSet();
				// The && short-circuits, so Initialize runs only for opted-in users; any nonzero
				// return is treated as failure and leaves telemetry off.
				if (User.HasOptedIn () && (PELVOVANImprovement.Initialize (Resource.ApplicationName) == 0))
				{
					bAlreadyInitialized = true;
				}
			} catch (Exception ex) {
                // Log.Append writes the message and stack trace to the log file and swallows its
                // own write errors, so a logged failure does not escape Init.
                Log.Append(ex);
            }
			return;
		}

		/// <summary>
		/// Submits the metrics for the given event.
		/// </summary>
		/// <param name="EventId">The event identifier.</param>
		/// <param name="value">The value.</param>
		public static void PhilatelistCall (int EventId, object value)
		{
			string strApplicationName = Resource.ApplicationName;
			// Without a successful Init the call is a silent no-op, and event IDs with no matching
			// case below are also ignored without error.
			if (bAlreadyInitialized) {
				// Cases match by exact value, not by their order in the list: 271, 281, 311 and
				// 411 are distinct IDs rather than ranges, and pairs such as 9 and 8 or 53 and 52
				// appear out of numeric order.
				switch (EventId) {
				case 1 : {
                        // In the braced cases the break sits outside the if, so a value of the
                        // wrong type simply skips the submission and leaves the switch; it does
                        // not fall through to the next case.
                        if (value is string) PELVOVANImprovement.SubmitEventAsync(strApplicationName, Resource.KeyOne_General, Resource.KeyTwo_Startup, (string)value); break;
                    }
				case 2: {
						if (value is string) PELVOVANImprovement.SubmitSettingAsync(strApplicationName, Resource.KeyOne_General, Resource.KeyTwo_AppLanguage, (string)value, 0);  break;
					}
				case 3 : {
						// This case uses the SubmitSettingAsync overload that takes a count of 3
						// and a key array, with the bool's text as the last entry; passing true
						// sends "True".
						if (value is bool) PELVOVANImprovement.SubmitSettingAsync (strApplicationName, 3, new string[] { Resource.KeyOne_General, Resource.KeyTwo_WWAN, value.ToString () }, 0); break;
					}

				// Unlike the type-checked cases, value is cast straight to string here and in case
				// 6, so callers must pass a string or null; a null is handed on as null.
				case 4 : PELVOVANImprovement.SubmitEventAsync(strApplicationName, Resource.KeyOne_General, Resource.KeyTwo_Exit, (string)value); break; // value is keythree
				// ID 404 reuses the Exit key pair but always sends KeyOne_ConnectWPSPINNetwork as
				// the third key, whatever value holds.
				case 404 : PELVOVANImprovement.SubmitEventAsync(strApplicationName, Resource.KeyOne_General, Resource.KeyTwo_Exit, Resource.KeyOne_ConnectWPSPINNetwork); break;
				case 5: PELVOVANImprovement.SubmitEventAsync (strApplicationName, Resource.KeyOne_General, Resource.KeyTwo_ButtonClicked, Resource.KeyThree_AboutVEC); break;
				case 6 : PELVOVANImprovement.SubmitEventAsync(strApplicationName, Resource.KeyOne_General, Resource.KeyTwo_Version, (string)value); break;
					
				// Events like this one send only two keys and ignore value entirely, so any
				// argument, including null, is accepted.
				case 7 : PELVOVANImprovement.SubmitEventAsync(strApplicationName, Resource.KeyOne_NotConnectInternet, Resource.KeyTwo_Display);  break;
				case 9 : PELVOVANImprovement.SubmitEventAsync (strApplicationName, Resource.KeyOne_NotConnectInternet, Resource.KeyTwo_ButtonClicked, Resource.KeyThree_StartMiteVelNetworkDiagnostics); break;
				case 8 : PELVOVANImprovement.SubmitEventAsync (strApplicationName, Resource.KeyOne_NotConnectInternet, Resource.KeyTwo_ButtonClicked, Resource.KeyThree_ConnectWFHotspot); break;
				case 10 : PELVOVANImprovement.SubmitEventAsync (strApplicationName, Resource.KeyOne_NotConnectInternet, Resource.KeyTwo_ButtonClicked, Resource.KeyThree_StartOver); break;
				case 11 : PELVOVANImprovement.SubmitEventAsync (strApplicationName, Resource.KeyOne_NotConnectInternet, Resource.KeyTwo_ButtonClicked, Resource.KeyThree_CloseClicked); break;
					
				case 12 : PELVOVANImprovement.SubmitEventAsync (strApplicationName, Resource.KeyOne_ConnectSuccess, Resource.KeyTwo_ButtonClicked, Resource.KeyThree_ChooseADifferentNetwork); break;
				case 13 : {
						if (value is string) PELVOVANImprovement.SubmitEventAsync(strApplicationName, Resource.KeyOne_ConnectSuccess, Resource.KeyTwo_Display, (string)value); break;
				}
				case 14 : PELVOVANImprovement.SubmitEventAsync (strApplicationName, Resource.KeyOne_ConnectSuccess, Resource.KeyTwo_ButtonClicked, Resource.KeyThree_StartBrowsingWeb); break;
				case 15 : PELVOVANImprovement.SubmitEventAsync (strApplicationName, Resource.KeyOne_ConnectSuccess, Resource.KeyTwo_ButtonClicked, Resource.KeyThree_CloseClicked); break;
					
				case 16: PELVOVANImprovement.SubmitEventAsync (strApplicationName, Resource.KeyOne_TurnOnWireless, Resource.KeyTwo_ButtonClicked, Resource.KeyThree_ConnectWithCable); break;
				case 17: PELVOVANImprovement.SubmitEventAsync (strApplicationName, Resource.KeyOne_TurnOnWireless, Resource.KeyTwo_ButtonClicked, Resource.KeyThree_StartOver); break;
				case 18 : PELVOVANImprovement.SubmitEventAsync (strApplicationName, Resource.KeyOne_TurnOnWireless, Resource.KeyTwo_Display); break;
				case 19: {
						// bool.ToString yields "True" or "False", so a call with false submits the
						// key pair with "False" as its third part.
						if (value is bool) PELVOVANImprovement.SubmitEventAsync(strApplicationName, Resource.KeyOne_TurnOnWireless, Resource.KeyTwo_SwitchTurnOn, value.ToString()); break; // true or false
				}
					
				case 20 : PELVOVANImprovement.SubmitEventAsync (strApplicationName, Resource.KeyOne_CableToPC, Resource.KeyTwo_Display); break;
				case 21: PELVOVANImprovement.SubmitEventAsync (strApplicationName, Resource.KeyOne_CableToPC, Resource.KeyTwo_ButtonClicked, Resource.KeyThree_NextClicked); break;
				case 22: PELVOVANImprovement.SubmitEventAsync (strApplicationName, Resource.KeyOne_CableToPC, Resource.KeyTwo_ButtonClicked, Resource.KeyThree_StartOver); break;
				case 23 : PELVOVANImprovement.SubmitEventAsync (strApplicationName, Resource.KeyOne_NoWirelessNetwork, Resource.KeyTwo_Display); break;
				case 24 : {
						// The int is sent as its decimal text, so passing 12 submits "12"; a boxed
						// long or other numeric type fails the is int test and sends nothing.
						if (value is int) PELVOVANImprovement.SubmitEventAsync(strApplicationName, Resource.KeyOne_Network, Resource.KeyTwo_Display, value.ToString()); break; // integer
				}
				case 25 : {
						if (value is int) PELVOVANImprovement.SubmitEventAsync(strApplicationName, Resource.KeyOne_Network, Resource.KeyTwo_Connect, Resource.KeyTwo_ButtonClicked, value.ToString()); break;
				}
				case 26 : {
						if (value is int) PELVOVANImprovement.SubmitEventAsync(strApplicationName,Resource.KeyOne_Network,Resource.KeyTwo_Connect,Resource.KeyThree_ListDoubleClicked,value.ToString()); break; //integer
					}
				case 271:PELVOVANImprovement.SubmitEventAsync (strApplicationName, Resource.KeyOne_Network, Resource.KeyTwo_ButtonClicked, Resource.KeyThree_StartOver); break;
				case 27 : PELVOVANImprovement.SubmitEventAsync (strApplicationName, Resource.KeyOne_ConnectWPSPushButton, Resource.KeyTwo_ButtonClicked, Resource.KeyThree_NoButton); break;
				case 281 :  PELVOVANImprovement.SubmitEventAsync (strApplicationName, Resource.KeyOne_ConnectWPSPushButton, Resource.KeyTwo_ButtonClicked, Resource.KeyThree_StartOver); break;
				case 28: PELVOVANImprovement.SubmitEventAsync (strApplicationName, Resource.KeyOne_ConnectWPSPushButton, Resource.KeyTwo_Display); break;
				case 29 : {
						if (value is bool) PELVOVANImprovement.SubmitEventAsync(strApplicationName, Resource.KeyOne_ConnectWPSPushButton, Resource.KeyTwo_PushSuccess, value.ToString()); break; // true or false
				}
				case 30 : PELVOVANImprovement.SubmitEventAsync (strApplicationName, Resource.KeyOne_ConnectWPSPINNetwork, Resource.KeyTwo_ButtonClicked, Resource.KeyThree_CantFindPINCode); break;
				case 311 : PELVOVANImprovement.SubmitEventAsync (strApplicationName,Resource.KeyOne_ConnectWPSPINNetwork,Resource.KeyTwo_ButtonClicked,Resource.KeyThree_StartOver); break;
				case 31 : {
						if (value is bool) PELVOVANImprovement.SubmitEventAsync(strApplicationName,Resource.KeyOne_ConnectWPSPINNetwork,Resource.KeyTwo_PinSuccess,value.ToString()); break;// true or false
					}
				case 32 : PELVOVANImprovement.SubmitEventAsync (strApplicationName,Resource.KeyOne_ConnectWPSPINNetwork,Resource.KeyTwo_Display);break;
				case 33 : PELVOVANImprovement.SubmitEventAsync (strApplicationName,Resource.KeyOne_CableRouterToPC,Resource.KeyTwo_Display); break;
				case 34: PELVOVANImprovement.SubmitEventAsync (strApplicationName, Resource.KeyOne_ConnectTrouble, Resource.KeyTwo_Display); break;
				case 35 : PELVOVANImprovement.SubmitEventAsync (strApplicationName,Resource.KeyOne_ConnectTrouble,Resource.KeyTwo_ButtonClicked,Resource.KeyThree_StartMiteVelNetworkDiagnostics); break;
				case 36 : PELVOVANImprovement.SubmitEventAsync (strApplicationName,Resource.KeyOne_ConnectTrouble,Resource.KeyTwo_ButtonClicked,Resource.KeyThree_ChooseADifferentNetwork); break;
				case 37 : PELVOVANImprovement.SubmitEventAsync (strApplicationName,Resource.KeyOne_ConnectTrouble,Resource.KeyTwo_ButtonClicked,Resource.KeyThree_SignupForMobileBroadband); break;
				case 38 : PELVOVANImprovement.SubmitEventAsync (strApplicationName,Resource.KeyOne_ConnectTrouble,Resource.KeyTwo_ButtonClicked,Resource.KeyThree_StartOver); break;
				case 39 : PELVOVANImprovement.SubmitEventAsync (strApplicationName,Resource.KeyOne_ConnectTrouble,Resource.KeyTwo_ButtonClicked,Resource.KeyThree_CloseClicked); break;
				case 40: PELVOVANImprovement.SubmitEventAsync(strApplicationName, Resource.KeyOne_ConnectSecurityKey, Resource.KeyTwo_ButtonClicked, Resource.KeyThree_ContinueClicked); break;
				case 411 : PELVOVANImprovement.SubmitEventAsync (strApplicationName, Resource.KeyOne_ConnectSecurityKey, Resource.KeyTwo_ButtonClicked, Resource.KeyThree_StartOver); break;
				case 41 : {
						if (value is bool) PELVOVANImprovement.SubmitEventAsync(strApplicationName, Resource.KeyOne_ConnectSecurityKey, Resource.KeyTwo_CorrectKey, value.ToString()); break;  //true or false
				}
				case 42 : PELVOVANImprovement.SubmitEventAsync (strApplicationName,Resource.KeyOne_ConnectSecurityKey,Resource.KeyTwo_Display); break;
				case 43 : PELVOVANImprovement.SubmitEventAsync (strApplicationName,Resource.KeyOne_MainMenuScreen,Resource.KeyTwo_Display); break;
				case 44 : PELVOVANImprovement.SubmitEventAsync (strApplicationName,Resource.KeyOne_MainMenuScreen,Resource.KeyTwo_ButtonClicked,Resource.KeyThree_ShareWirelessSettings); break;
				case 45: PELVOVANImprovement.SubmitEventAsync (strApplicationName, Resource.KeyOne_MainMenuScreen, Resource.KeyTwo_ButtonClicked, Resource.KeyThree_VECSetup); break;
				case 46 : PELVOVANImprovement.SubmitEventAsync (strApplicationName,Resource.KeyOne_MainMenuScreen,Resource.KeyTwo_ButtonClicked,Resource.KeyThree_MobileBroadband); break;
				case 47 : PELVOVANImprovement.SubmitEventAsync (strApplicationName,Resource.KeyOne_MainMenuScreen,Resource.KeyTwo_ButtonClicked,Resource.KeyThree_CloseClicked); break;
				case 48: {
						if (value is int) PELVOVANImprovement.SubmitEventAsync(strApplicationName, Resource.KeyOne_NetworkToExport, Resource.KeyTwo_Display, value.ToString()); break;
					}
				// Sends four keys after the application name, ending with KeyFour_Next; cases 25
				// and 26 likewise send four parts, the last being the int's text.
				case 49 : PELVOVANImprovement.SubmitEventAsync (strApplicationName,Resource.KeyOne_NetworkToExport,Resource.KeyTwo_ExportProfile,Resource.KeyThree_ButtonClick,Resource.KeyFour_Next); break;
				case 50 : PELVOVANImprovement.SubmitEventAsync (strApplicationName,Resource.KeyOne_NetworkToExport,Resource.KeyTwo_ExportProfile,Resource.KeyThree_ListDoubleClicked); break;
				case 51 : PELVOVANImprovement.SubmitEventAsync (strApplicationName,Resource.KeyOne_NetworkToExport,Resource.KeyTwo_ButtonClicked,Resource.KeyThree_StartOver); break;
				case 53:PELVOVANImprovement.SubmitEventAsync (strApplicationName, Resource.KeyOne_FromOOBE, Resource.KeyTwo_ButtonClicked, Resource.KeyThree_NextClicked); break;
				case 52 : PELVOVANImprovement.SubmitEventAsync (strApplicationName,Resource.KeyOne_FromOOBE,Resource.KeyTwo_Display); break;
				case 56 : PELVOVANImprovement.SubmitEventAsync (strApplicationName,Resource.KeyOne_SavedUnsecureNetwork,Resource.KeyTwo_Display); break;
				case 54 : PELVOVANImprovement.SubmitEventAsync (strApplicationName,Resource.KeyOne_SavedUnsecureNetwork,Resource.KeyTwo_ButtonClicked,Resource.KeyThree_DonNotSaveClicked); break;
				case 55 : PELVOVANImprovement.SubmitEventAsync (strApplicationName,Resource.KeyOne_SavedUnsecureNetwork,Resource.KeyTwo_ButtonClicked,Resource.KeyThree_SaveClicked); break;
				case 57 : {
                        if (value is bool) PELVOVANImprovement.SubmitEventAsync(strApplicationName, Resource.KeyOne_VWWFunction, Resource.KeyTwo_UPNP, value.ToString()); break;
				}
				case 58 : {
						if (value is bool) PELVOVANImprovement.SubmitEventAsync(strApplicationName,Resource.KeyOne_VWWFunction,Resource.KeyTwo_LoginDefaultPassword,value.ToString()); break;
					}
				case 59 : {
						if (value is bool) PELVOVANImprovement.SubmitEventAsync(strApplicationName, Resource.KeyOne_VWWFunction, Resource.KeyTwo_LoginAlteredPassword, value.ToString()); break;
					}
				case 60:PELVOVANImprovement.SubmitEventAsync (strApplicationName,Resource.KeyOne_NoWirelessNetwork,Resource.KeyTwo_ButtonClicked,Resource.KeyThree_ConnectWithCable); break;
				}
			}
		}

		/// <summary>
		/// Call PELVOVANImprovement.finalize.
		/// </summary>
		public static void FinalPhilatelist()
		{
			try {
				// Finalize is called only when Init succeeded, with the 5000 ms limit from
				// uiTimeoutInMs; what happens when that limit runs out is decided inside
				// PELVOVANImprovement.
				if (bAlreadyInitialized) PELVOVANImprovement.Finalize(Resource.ApplicationName, uiTimeoutInMs);
			} catch (Exception ex) {
                // As in Init, failures are logged rather than rethrown, so shutdown code that
                // calls this is not interrupted by a telemetry error.
                Log.Append(ex);
            }
		}
	}
}
