using System.ComponentModel.Composition;
using System.Globalization;
using System.ServiceModel;
using MiteVelToolkit.Localization;

namespace MiteVelToolkit.WcfLocalization
{
    /// <summary>
    /// Sets the UI culture of the administrative service, so that the messages it shows for a tool
    /// are in the user's language.
    /// </summary>
    [ServiceContract]
    public interface ILocalizationVCAdminServiceContract
    {
        [OperationContract(IsOneWay = true)]
        void SetUICultureInfo(string cultureName);
    }

    /// <summary>
    /// The service behind the contract, in the process that hosts it: the culture becomes the
    /// process's localization culture.
    /// </summary>
    [Export(typeof(ILocalizationVCAdminServiceContract))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class LocalizationVCAdminService : ILocalizationVCAdminServiceContract
    {
        public void SetUICultureInfo(string cultureName)
        {
            var localization = App.AppCore.AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
            if (localization != null && !string.IsNullOrEmpty(cultureName))
            {
                localization.SetUICulture(new CultureInfo(cultureName));
            }
        }
    }
}
