/*
 * Hosts the UpdateVCAdminManager service under the IUpdateVCAdminServiceContract contract; all of
 * its behaviour comes from the AbstractWcfHost base class.
 */
using System.ServiceModel;
using ManageMyUpdateAPI.CrossProcessCommunication;
using System.Xml.XPath;

using MiteVelToolkit.Logger;
using MiteVelToolkit.App.AppCore;
using MiteVelToolkit.WcfHelper;

namespace ManageMyUpdateBL
{
	public class UpdateManagerVCAdminHost : AbstractWcfHost<UpdateVCAdminManager, IUpdateVCAdminServiceContract>
	{
	}
}
