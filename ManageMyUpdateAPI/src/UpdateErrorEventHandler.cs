/*
 * Declares the update-error delegate and error kinds; InvalidCRC aliases E_CRCNotSame.
 */
namespace ManageMyUpdateAPI
{	
	public delegate void UpdateErrorEventHandler(object sender, UpdateErrorEventArgs e);

	public enum UpdateErrorType
	{
		E_XMLFILENOTFOUND,
		E_POWERNOTPLUGIN,
		E_CRCNotSame,
		InvalidCRC = E_CRCNotSame,
		Success
	}
}
