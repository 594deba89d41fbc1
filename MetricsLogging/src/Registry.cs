using System.Linq;
using Microsoft.Win32;

namespace MetricsLogging
{
	/// <summary>
	/// The Registry
	/// </summary>
	static class Registry
	{
		/// <summary>
		/// Gets the bool value.
		/// </summary>
		/// <param name="valueName">Name of the value.</param>
		/// <returns></returns>
		public static bool GetBoolValue(string valueName)
		{
			object value = GetValue(valueName);

			if (value == null) return false;

			// The cast assumes a DWORD; a value stored as another registry type throws
			// InvalidCastException.
			int result = (int)value;
			bool bRet = result != 0;
			return bRet;
		}

		public static string GetStringValue(string valueName)
		{
			object value = GetValue(valueName);

			// A missing key or value returns an empty string, so callers cannot tell it apart from
			// a stored empty string.
			if (value == null) return "";

			string result = (string) value;
			return result;
		}

        /// <summary>
        /// Gets the raw value from the registry.
        /// </summary>
        /// <param name="valueName">Name of the value.</param>
        /// <returns></returns>
		private static object GetValue(string valueName)
		{
			// Read from HKEY_LOCAL_MACHINE, so the setting is machine-wide and the same for every
			// user; the opened key is not disposed.
			RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Sony Corporation\\PELVOVAN Improvement");
			
			if (key == null) return null;
			
			object value = key.GetValue(valueName);
			return value;
		}
	}
}
