/*
 * Defines data contracts only. ISystemInfomation returns one SystemInfomation, a holder of string
 * properties with no logic of its own. IMessageBusiness has a single call that starts a message
 * check.
 */
namespace MiteVelToolkit.APIs
{
    /// <summary>The machine's description, as the system-information plug-in reads it.</summary>
    public interface ISystemInfomation
    {
        SystemInfomation GetSystemInformation();
    }

    /// <summary>
    /// Every property is a string that starts as null; nothing here converts, checks or formats the
    /// values the plug-in fills in.
    /// </summary>
    public class SystemInfomation
    {
        public string CPU { get; set; }
        public string CPUClockFrequency { get; set; }
        public string SystemMemory { get; set; }
        public string CacheMemory { get; set; }
        public string Manufacturer { get; set; }
        public string ModelName { get; set; }
        public string ServiceTagNumber { get; set; }
        public string SerialNumber { get; set; }
        public string BIOSVersion { get; set; }
        public string OSVersion { get; set; }
        public string MEVersion { get; set; }
        public string SystemType { get; set; }
        public string VersionVC { get; set; }
        public string Copyright { get; set; }
    }

    /// <summary>The message feed, checked by the shell's "check status".</summary>
    public interface IMessageBusiness
    {
        void StartCheckingForNewMessages();
    }
}
