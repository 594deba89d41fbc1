using ManageMyUpdateAPI.UpdateAPI;

namespace ManageMyUpdateAPI
{	
	/// <summary>
	/// Event that gets raised when updates items are checked/unchecked.
	/// </summary>
	public delegate void CheckedUpdateChangeEventHandler(object sender, CheckedUpdateChangeEventArgs e);
}	
