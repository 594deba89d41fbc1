/*
 * A plain data holder for one patch: its id, title, file name, URL, CRC and priority as strings, a
 * download path, and an API group and priority type.
 */
using ManageMyUpdateAPI;

namespace ManageMyUpdateBL.UpdateMechanism
{
    public class SelfHealPatch
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string FileName { get; set; }
        public string UrlPath { get; set; }
        public string FileCrc { get; set; }
        public string PatchPriority { get; set; }
        public string DownLoadPath { get; set; }
        public SoftwareUpdateGroup UpdatePatchGroup { get; set; }
        public SoftwarePriorityType SoftwarePriorityType { get; set; }
    }
}
