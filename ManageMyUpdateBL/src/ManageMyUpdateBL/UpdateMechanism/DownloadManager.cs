using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using MiteVel.Utilities.KeyUtilities;

namespace ManageMyUpdateBL.UpdateMechanism
{
    /// <summary>
    /// A self-heal patch handed to the download manager: where from (UrlPath) and where to
    /// (DownLoadPath).
    /// </summary>
    public class Patch : SelfHealPatch
    {
    }

    public class DownloadBaseEventArgs : EventArgs
    {
        public string EPID { get; set; }
    }

    public class DownloadFailEventArgs : DownloadBaseEventArgs
    {
        public uint Error { get; set; }
    }

    /// <summary>How far the download of one patch got; UsedTime is in seconds.</summary>
    public class DownloadingInfo
    {
        public string ID { get; set; }
        public long DownloadedBytes { get; set; }
        public long TotalBytes { get; set; }
        public double UsedTime { get; set; }
    }

    public class DownloadPercentChangedEventArgs : EventArgs
    {
        public DownloadingInfo DownloadingInfo { get; set; }
    }

    /// <summary>
    /// DownloadResult is 0 when the pass went through the whole list, 1 when it was cancelled;
    /// InstalledPatchList holds the patches that are now on disk.
    /// </summary>
    public class DownloadCompleteEventArgs : EventArgs
    {
        public int DownloadResult { get; set; }
        public List<Patch> InstalledPatchList { get; set; }
    }

    /// <summary>
    /// Downloads the self-heal catalog and its patches over HTTP.
    /// </summary>
    public interface IDownloadManager
    {
        event EventHandler<DownloadBaseEventArgs> DownloadStart;
        event EventHandler<DownloadBaseEventArgs> DownloadNext;
        event EventHandler<DownloadPercentChangedEventArgs> DownloadPercentChanged;
        event EventHandler<DownloadFailEventArgs> DownloadFail;
        event EventHandler<DownloadCompleteEventArgs> DownLoadCompleted;

        /// <summary>The size in bytes of the file at uri, 0 when the server does not tell it.</summary>
        long GetTotalSize(Uri uri);

        /// <summary>Saves the file at url to path; 0 on success.</summary>
        int DownLoadXmlFile(string url, string path);

        /// <summary>Downloads the patches one after another, continuing a partial file.</summary>
        void Download(List<Patch> patches);

        void CancelDownloading();
    }

    public class DownloadManager : IDownloadManager
    {
        public event EventHandler<DownloadBaseEventArgs> DownloadStart;
        public event EventHandler<DownloadBaseEventArgs> DownloadNext;
        public event EventHandler<DownloadPercentChangedEventArgs> DownloadPercentChanged;
        public event EventHandler<DownloadFailEventArgs> DownloadFail;
        public event EventHandler<DownloadCompleteEventArgs> DownLoadCompleted;

        private volatile bool _cancel;

        public long GetTotalSize(Uri uri)
        {
            return new AsyncWeb().GetTotalSize(uri);
        }

        public int DownLoadXmlFile(string url, string path)
        {
            return new AsyncWeb().Download(url, path);
        }

        public void Download(List<Patch> patches)
        {
            _cancel = false;
            List<Patch> downloaded = new List<Patch>();
            for (int i = 0; i < patches.Count && !_cancel; i++)
            {
                Patch patch = patches[i];
                EventHandler<DownloadBaseEventArgs> starting = i == 0 ? DownloadStart : DownloadNext;
                if (starting != null)
                {
                    starting(this, new DownloadBaseEventArgs { EPID = patch.Id });
                }

                if (DownloadPatch(patch))
                {
                    downloaded.Add(patch);
                }
                else if (!_cancel && DownloadFail != null)
                {
                    DownloadFail(this, new DownloadFailEventArgs { EPID = patch.Id, Error = 1 });
                }
            }

            if (DownLoadCompleted != null)
            {
                DownLoadCompleted(this, new DownloadCompleteEventArgs { DownloadResult = _cancel ? 1 : 0, InstalledPatchList = downloaded });
            }
        }

        public void CancelDownloading()
        {
            _cancel = true;
        }

        /// <summary>
        /// A file that is already as long as the server's copy is kept; a shorter one is continued
        /// from its end.
        /// </summary>
        private bool DownloadPatch(Patch patch)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(patch.DownLoadPath.Replace('\\', Path.DirectorySeparatorChar)));
                long total = GetTotalSize(new Uri(patch.UrlPath));
                long offset = File.Exists(patch.DownLoadPath) ? new FileInfo(patch.DownLoadPath).Length : 0;
                if (offset > 0 && offset >= total)
                {
                    return true;
                }

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(patch.UrlPath);
                if (offset > 0)
                {
                    request.AddRange(offset);
                }
                Stopwatch watch = Stopwatch.StartNew();
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream input = response.GetResponseStream())
                using (FileStream output = new FileStream(patch.DownLoadPath, response.StatusCode == HttpStatusCode.PartialContent ? FileMode.Append : FileMode.Create))
                {
                    byte[] buffer = new byte[64 * 1024];
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if (_cancel)
                        {
                            return false;
                        }
                        output.Write(buffer, 0, read);
                        if (DownloadPercentChanged != null)
                        {
                            DownloadPercentChanged(this, new DownloadPercentChangedEventArgs
                            {
                                DownloadingInfo = new DownloadingInfo { ID = patch.Id, DownloadedBytes = output.Position, TotalBytes = Math.Max(total, output.Position), UsedTime = watch.Elapsed.TotalSeconds }
                            });
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
