/*
 * Reads the collector service's ImagePath command line from the HKEY_LOCAL_MACHINE key whose path
 * is built from globalData, then pulls pieces out of it by splitting on a delimiter, which the
 * callers here set to the double quote. Each extraction calls ReadImagePath again, so every result
 * reflects the registry at the time of the call. Failures come back as empty strings, and warnings
 * go to globalData.addmsg.
 */
using System;
using Microsoft.Win32;

namespace Analyzer
{
    public class EsrvRegistryReader
    {
        public string ReadImagePath()
        {
            string keyName = globalData.EsrvRegistryPath + globalData.EsrvRegistryKey;
            string imagePath = string.Empty;

            try
            {
                // A missing key gives null rather than an exception, so imagePath stays empty.
                // Whatever registry type the value holds is turned into text by ToString.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName))
                {
                    if (key != null)
                    {
                        var value = key.GetValue("ImagePath");
                        if (value != null)
                            imagePath = key.GetValue("ImagePath").ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                globalData.addmsg("Warning: Exception in ReadImagePath() with msg: " + ex.Message);
            }

            return imagePath;
        }

        /// <summary>
        /// Returns the piece at itemPosition only when the split yields at least 13 pieces. It
        /// returns empty for an empty path or a shorter split.
        /// </summary>
        public string ExtractItemFromImagePath(int itemPosition, char delimeter)
        {
            string imagePath = this.ReadImagePath();
            string returnResult = string.Empty;
            if (!string.IsNullOrEmpty(imagePath)) //not empty
            {
                string[] imagePathSplit = imagePath.Split(delimeter); //split the string by quote symbol
                if (imagePathSplit.Length >= 13) //there are at least 13 elements
                {
                    returnResult = imagePathSplit[itemPosition];
                }
            }
            return returnResult;
        }

        /// <summary>
        /// Returns the piece two after the piece equal to argument. With quote splitting, a quoted
        /// value follows its quoted flag after a separator piece: "--port" "5000" splits into
        /// --port, a space, 5000. The loop does not stop early, so the last match wins.
        /// </summary>
        public string ExtractItemFromImagePath(string argument, char delimeter)
        {
            string imagePath = this.ReadImagePath();
            string returnResult = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(imagePath)) //not empty
                {
                    globalData.addmsg("Info: Collector image path is: " + imagePath);
                    string[] imagePathSplit = imagePath.Split(delimeter); //split the string by quote symbol
                    for (int i = 0; i < imagePathSplit.Length; i++)
                    {
                        if (string.Equals(imagePathSplit[i], argument) && i + 2 < imagePathSplit.Length)
                            returnResult = imagePathSplit[i + 2];
                    }
                }
                else
                {
                    globalData.addmsg("Info: get empty collector image path.");
                }
            }
            catch (Exception ex)
            {
                globalData.addmsg("WARNING: Exception in parsing port number: " + ex.Message);
            }
            return returnResult;
        }

        public string ExtractStartUpPath()
        {
            string startUpPath = string.Empty;
            // Piece 1 is the text inside the first pair of quotes, the executable path. Cutting it
            // at the last backslash keeps its folder, so "C:\a\svc.exe" gives C:\a.
            string temp = this.ExtractItemFromImagePath(1, '\"');
            if (!string.IsNullOrEmpty(temp))
                startUpPath = temp.Substring(0, temp.LastIndexOf('\\'));

            return startUpPath;
        }

        public string ExtractPort()
        {
            return this.ExtractItemFromImagePath("--port", '\"');
        }        
    }
}
