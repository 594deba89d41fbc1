/*
 * Contact categories; the registry and partners views each assign one to ContactViewType when
 * their view model import is set.
 */
using System.ComponentModel.Composition;
using ContactAndSupportAPI;
using MiteVelToolkit.App.AppCore;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Plugins;

namespace ContactAndSupportPL.ViewModel
{
    public enum ContactType
    {
	ContactSony,
        OnTheWeb,
        SonyPartners,
        MyPELVOVAN,
        SonyCenter,
        PremiumServices,
        SonyPartner,
        QRCode
    }
}
