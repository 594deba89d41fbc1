using System;
using System.Runtime.InteropServices;

namespace VSNConnector
{
    public class Utility
	{
		/***************************************************************
		 * OpenDevice.dll Constants
		 **************************************************************/
		const string openDeviceDLLName = @"C:\Program Files\Sony\PELVOVAN Smart Network\OpenDevice.dll";

		/// <summary>
		/// Library status codes count up from this base. Being above int.MaxValue, it must be cast
		/// unchecked before it can be subtracted from an int.
		/// </summary>
		const uint errorCodeStart = 0x80040300;

		// Initialize API
		[DllImport(openDeviceDLLName, EntryPoint = "Initialize")]
		public static extern int Initialize();
		// Turn On GPS Power API
		[DllImport(openDeviceDLLName, EntryPoint = "SetGPSPowerOn")]
		public static extern int SetGPSPowerOn();
		// Turn On WLAN API
		[DllImport(openDeviceDLLName, EntryPoint = "SetWirelessLANPowerOn")]
		public static extern int SetWirelessLANPowerOn();
		// Turn On WWAN API
		[DllImport(openDeviceDLLName, EntryPoint = "SetWirelessWANPowerOn")]
		public static extern int SetWirelessWANPowerOn();
		// Turn On BLUETOOTH API
		[DllImport(openDeviceDLLName, EntryPoint = "SetBluetoothPowerOn")]
		public static extern int SetBluetoothPowerOn();

		// Turn Off GPS Power API
		[DllImport(openDeviceDLLName, EntryPoint = "SetGPSPowerOff")]
		public static extern int SetGPSPowerOff();

		// Uninitialize API
		[DllImport(openDeviceDLLName, EntryPoint = "UnInitialize")]
		public static extern int UnInitialize();

		/// <summary>
		/// The other three methods follow the same open, set, close pattern and return the same
		/// status codes.
		/// </summary>
		public static int turnOnWWANPower()
		{
			int retVal = 0;

			try
			{
				// A zero from Initialize skips the radio call. retVal then stays 0, so this method
				// returns 0 - (int)0x80040300 = 0x7FFBFD00.
				if (Initialize() != 0)   // Initialize OpenDevice API 
				{
					retVal = SetWirelessWANPowerOn();   // To Turn ON WWAN 
					UnInitialize();
				}
			}
			catch (Exception)
			{
				// This also covers a missing DLL or entry point. The value is returned as is, with
				// no base offset.
				return 0x100;
			}

			// A library code of 0x80040305 comes out as 5.
			return retVal - unchecked((int)errorCodeStart);
		}

		public static int turnOnWLANPower()
		{
			int retVal = 0;
			try
			{
				if (Initialize() != 0)   // Initialize OpenDevice API 
				{
					retVal = SetWirelessLANPowerOn();   // To Turn ON WLAN 
					UnInitialize();
				}
			}
			catch (Exception)
			{
				return 0x100;
			}

			return retVal - unchecked((int)errorCodeStart);
		}

		public static int turnOnBTPower()
		{
			int retVal = 0;
			try
			{
				if (Initialize() != 0)   // Initialize OpenDevice API 
				{
					retVal = SetBluetoothPowerOn();   // To Turn ON Bluetooth 
					UnInitialize();
				}
			}
			catch (Exception)
			{
				return 0x100;
			}

			return retVal - unchecked((int)errorCodeStart);
		}

		public static int turnOffGPSPower()
		{
			int retVal = 0;
			try
			{
				if (Initialize() != 0)  // Initialize OpenDevice API
				{
					retVal = SetGPSPowerOff(); // To Turn OFF GPS 
					UnInitialize();
				}
			}
			catch (Exception)
			{
				return 0x100;
			}

			return retVal - unchecked((int)errorCodeStart);
		}
	}
}
