/*
 * Returns the machine identifier read from the stored string value named MachineID.
 */
namespace MetricsLogging {
	internal static class Machine {
		public static string GetGuid() {
			string ReturnValue = Registry.GetStringValue("MachineID");
			return ReturnValue;
		}
	}
}
