using System.ComponentModel.Composition;
using System.Security.Principal;

namespace MiteVelToolkit.UserAccountCheck
{
    public interface IUserAccountCheck
    {
        /// <summary>True when the user runs as a guest, who may not change settings.</summary>
        bool IsGuestAccount();
    }

    [Export(typeof(IUserAccountCheck))]
    public class UserAccountCheck : IUserAccountCheck
    {
        public bool IsGuestAccount()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            return identity.IsGuest || new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Guest);
        }
    }
}
