/*
 * Reads and writes whole UTF-8 text files for subclasses, retrying up to ten times on an
 * IOException such as a locked file, and giving up at once on any other error. Failures are
 * logged, never thrown, so callers get an empty string or simply return.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading;
using Solution.Types.Logger;

namespace Solution.ServiceCore.Helpers
{
    public abstract class BaseFileHelper
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected static string ReadFileToString(string filePath)
        {
            var content = string.Empty;

            // A missing file is not an error: the loop is skipped and the empty string is
            // returned.
            if (File.Exists(filePath))
            {
                for (int tryNo = 1; tryNo < 11; tryNo++)
                {
                    try
                    {
                        // FileShare.ReadWrite lets the open succeed while another handle holds the
                        // file for reading or writing.
                        using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        using (var streamReader = new StreamReader(fileStream, Encoding.UTF8))
                        {
                            content = streamReader.ReadToEnd();
                        }
                    } 
                    catch ( IOException ex )
                    {
                        LoggerEx.Instance.ErrorException(string.Format("Failed to read file {0}. Try {1} of 10", filePath, tryNo), ex);
                        // Waits 150 ms before the next try; ten failed tries cost about 1.5 s of
                        // sleep in all.
                        Thread.Sleep(150);
                        continue;
                    }
                    catch (Exception ex)
                    {
                        LoggerEx.Instance.ErrorException(string.Format("UNABLE TO READ FILE {0}!", filePath), ex);
                    }

                    break;
                }
            }

            return content;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        protected static void WriteStringToFile(string filePath, string content)
        {
            for (int tryNo = 1; tryNo < 11; tryNo++)
            {
                try
                {
                    // FileMode.Create truncates an existing file or creates a new one, so the
                    // content fully replaces what was there.
                    using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                    using (var streamWriter = new StreamWriter(fileStream, Encoding.UTF8))
                    {
                        streamWriter.Write(content);
                    }
                }
                catch (IOException ex)
                {
                    LoggerEx.Instance.ErrorException(string.Format("Failed to write file {0}. Try {1} of 10", filePath, tryNo), ex);
                    Thread.Sleep(150);
                    continue;
                }
                catch (Exception ex)
                {
                    LoggerEx.Instance.ErrorException(string.Format("UNABLE TO WRITE FILE {0}!", filePath), ex);
                }

                // After the tenth IOException the loop just ends, and the caller is not told the
                // write failed.
                break;
            }
        }
    }
}
