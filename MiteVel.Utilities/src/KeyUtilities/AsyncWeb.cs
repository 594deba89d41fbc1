using System;
using System.IO;
using System.Net;

namespace MiteVel.Utilities.KeyUtilities
{
    /// <summary>Tells a download's handler how far it got.</summary>
    public class PercentDoneEventArgs : EventArgs
    {
        public int PercentDone { get; set; }
    }

    /// <summary>Asks a download's handler whether to stop; the handler sets Abort.</summary>
    public class AbortCheckEventArgs : EventArgs
    {
        public bool Abort { get; set; }
    }

    /// <summary>
    /// Downloads a file over HTTP(S) or FTP into a local file, reporting progress and asking
    /// whether to stop after each block.
    /// </summary>
    public class AsyncWeb
    {
        public enum ErrorCode
        {
            RET_OK = 0,
            RET_ERR = 1,
            RET_ABORT = 2
        }

        public delegate void PercentDoneEventHandler(object sender, PercentDoneEventArgs args);
        public delegate void AbortCheckEventHandler(object sender, AbortCheckEventArgs args);

        public event PercentDoneEventHandler OnPercentDone;
        public event AbortCheckEventHandler OnAbortCheck;

        private ICredentials _credentials;

        public void SetCredential(string userName, string password)
        {
            _credentials = new NetworkCredential(userName, password);
        }

        /// <summary>
        /// Writes the resource at url to localFile; RET_OK when it is complete, RET_ABORT when the
        /// handler stopped it, RET_ERR otherwise. An incomplete file is removed.
        /// </summary>
        public int Download(string url, string localFile)
        {
            ErrorCode result = ErrorCode.RET_ERR;
            try
            {
                WebRequest request = WebRequest.Create(url);
                if (_credentials != null)
                {
                    request.Credentials = _credentials;
                }
                using (WebResponse response = request.GetResponse())
                using (Stream input = response.GetResponseStream())
                using (FileStream output = File.Create(localFile))
                {
                    long total = response.ContentLength;
                    long done = 0;
                    byte[] buffer = new byte[64 * 1024];
                    int read;
                    result = ErrorCode.RET_OK;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        done += read;
                        if (total > 0 && OnPercentDone != null)
                        {
                            OnPercentDone(this, new PercentDoneEventArgs { PercentDone = (int)(done * 100 / total) });
                        }
                        AbortCheckEventArgs abort = new AbortCheckEventArgs();
                        if (OnAbortCheck != null)
                        {
                            OnAbortCheck(this, abort);
                        }
                        if (abort.Abort)
                        {
                            result = ErrorCode.RET_ABORT;
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                result = ErrorCode.RET_ERR;
            }
            if (result != ErrorCode.RET_OK && File.Exists(localFile))
            {
                try
                {
                    File.Delete(localFile);
                }
                catch (Exception)
                {
                }
            }
            return (int)result;
        }

        /// <summary>The size in bytes of the resource at uri, 0 when it can't be had.</summary>
        public long GetTotalSize(Uri uri)
        {
            try
            {
                WebRequest request = WebRequest.Create(uri);
                if (_credentials != null)
                {
                    request.Credentials = _credentials;
                }
                request.Method = request is FtpWebRequest ? WebRequestMethods.Ftp.GetFileSize : "HEAD";
                using (WebResponse response = request.GetResponse())
                {
                    return Math.Max(0, response.ContentLength);
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
