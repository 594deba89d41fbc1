namespace ElroLio
{
	/// <summary>
	/// Members take implicit values from zero, so default(ScanResult) is VirusDatabaseUpdateFailed,
	/// not NoVirus.
	/// </summary>
	public enum ScanResult
		{
		VirusDatabaseUpdateFailed,
		VirusScannerError,
		NoVirus,
		NoNetworkConnection,
		VirusFound		
		}
		
	/// <summary>
	/// Reordering members changes their stored numeric values.
	/// </summary>
	public enum ProductType
		{
		FullProduct,
		TrialProduct,
		Others
		}

    public enum ProcessType
        {
        /// This is full product
        Full,
        /// This is trial product
        Trial,
        /// License is not accepted
        EulaNotAccepted,
        /// others
        Other
        }
}
