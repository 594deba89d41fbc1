using System.ServiceModel;

namespace SelfHealBL.SelfHealWCF
{
    /// <summary>
    /// What the administrative process does for self-heal: look for patches on the server, and run
    /// the patch installer with its rights, handing back the installer's exit code.
    /// </summary>
    [ServiceContract]
    public interface ISelfHealServiceContract
    {
        /// <summary>True when the catalog holds patches of that priority for this machine.</summary>
        [OperationContract]
        bool GetPatchesByPriority(int priority, string cultureFolder);

        /// <summary>Runs the installer; its exit code is the number of patches it installed.</summary>
        [OperationContract]
        int LaunchSelfHeal(string fileName, string commandLine, string workDirecotry, bool waitExist);
    }
}
