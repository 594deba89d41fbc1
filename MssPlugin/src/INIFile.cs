/*
 * Holds the file as a list of lines. The constructor loads it, or starts empty when there is no
 * file, SetValue edits only the list, and Flush rewrites the whole file from it. Section and key
 * names match regardless of case.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MssPlugin
{
    /// <summary>
    /// An INI file ("[Section]" lines, then "Key=Value" lines) read when it is opened and written back
    /// by Flush; other sections, keys and lines stay as they were.
    /// </summary>
    internal class INIFile
    {
        private readonly string _path;
        private readonly List<string> _lines;

        public INIFile(string path)
        {
            _path = path;
            _lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
        }

        public void SetValue(string section, string key, string value)
        {
            int start = _lines.FindIndex(l => l.Trim().Equals("[" + section + "]", StringComparison.OrdinalIgnoreCase));
            if (start < 0)
            {
                _lines.Add("[" + section + "]");
                _lines.Add(key + "=" + value);
                return;
            }
            int end = _lines.FindIndex(start + 1, l => l.Trim().StartsWith("["));
            end = end < 0 ? _lines.Count : end;
            for (int i = start + 1; i < end; i++)
            {
                int equals = _lines[i].IndexOf('=');
                // Lines with no '=' or starting with one are skipped; a matching key is rewritten
                // in place, losing its old spacing.
                if (equals > 0 && _lines[i].Substring(0, equals).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    _lines[i] = key + "=" + value;
                    return;
                }
            }
            // An absent key goes after the section's last line, just before the next header.
            _lines.Insert(end, key + "=" + value);
        }

        public void Flush()
        {
            File.WriteAllLines(_path, _lines);
        }
    }
}
