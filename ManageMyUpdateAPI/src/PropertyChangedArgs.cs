/*
 * Declares the update-success event delegate, which carries PropertyChangedArgs.
 */
namespace ManageMyUpdateAPI
{
	public delegate void UpdateSuccessedEventHandler(object sender, PropertyChangedArgs e);
}
