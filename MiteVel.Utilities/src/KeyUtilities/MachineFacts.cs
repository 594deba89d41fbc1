using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace MiteVel.Utilities.KeyUtilities
{
    /// <summary>
    /// Stands in for WMI where the runtime has none (Mono's System.Management is not implemented):
    /// the WMI properties SystemInformationWrapper asks for, read from this machine's own files
    /// (/proc, /sys, /etc/os-release). A fact the machine doesn't give comes back as no row, as from
    /// a WMI class without instances.
    /// </summary>
    internal static class MachineFacts
    {
        private const string CPU_FOLDER = "/sys/devices/system/cpu/cpu0/";

        private static readonly Dictionary<string, Func<string>> Facts = new Dictionary<string, Func<string>>(StringComparer.OrdinalIgnoreCase)
        {
            { "Win32_ComputerSystem.Manufacturer", () => Dmi("sys_vendor") },
            { "Win32_ComputerSystem.Model", () => Dmi("product_name") },
            { "Win32_ComputerSystem.SystemType", SystemType },
            { "Win32_ComputerSystemProduct.Version", () => Dmi("product_version") },
            { "Win32_BIOS.SerialNumber", () => Dmi("product_serial") },
            { "Win32_BIOS.SMBIOSBIOSVersion", () => Dmi("bios_version") },
            { "Win32_Processor.Name", () => Field("/proc/cpuinfo", "model name") },
            { "Win32_Processor.MaxClockSpeed", MaxClockSpeed },
            { "Win32_Processor.L2CacheSize", () => CacheSize("2") },
            { "Win32_Processor.L3CacheSize", () => CacheSize("3") },
            { "Win32_PhysicalMemory.Capacity", MemoryCapacity },
            { "Win32_OperatingSystem.Caption", () => Unquote(Field("/etc/os-release", "PRETTY_NAME", '=')) },
            { "Win32_OperatingSystem.Version", () => ReadFile("/proc/sys/kernel/osrelease") },
        };

        /// <summary>The property of the class the query reads from, as one row, or no row.</summary>
        public static List<object> Query(string query, string property)
        {
            var rows = new List<object>();
            string[] words = query.Split(' ');
            int from = Array.FindIndex(words, word => word.Equals("FROM", StringComparison.OrdinalIgnoreCase));
            Func<string> fact;
            if (from >= 0 && from + 1 < words.Length && Facts.TryGetValue(words[from + 1] + "." + property, out fact))
            {
                try
                {
                    string value = fact();
                    if (!string.IsNullOrEmpty(value))
                    {
                        rows.Add(value);
                    }
                }
                catch (Exception)
                {
                    // Unreadable here (the serial number needs root): no row.
                }
            }
            return rows;
        }

        private static string ReadFile(string path)
        {
            return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
        }

        private static string Dmi(string name)
        {
            return ReadFile("/sys/class/dmi/id/" + name);
        }

        /// <summary>The value of the first "name: value" (or name=value) line.</summary>
        private static string Field(string path, string name, char separator = ':')
        {
            if (!File.Exists(path))
            {
                return null;
            }
            return File.ReadLines(path)
                .Select(line => line.Split(new[] { separator }, 2))
                .Where(parts => parts.Length == 2 && parts[0].Trim() == name)
                .Select(parts => parts[1].Trim())
                .FirstOrDefault();
        }

        private static string Unquote(string value)
        {
            return value == null ? null : value.Trim('"');
        }

        /// <summary>As Windows names it: x64-based PC, X86-based PC, ARM64-based PC.</summary>
        private static string SystemType()
        {
            Architecture architecture = RuntimeInformation.OSArchitecture;
            return (architecture == Architecture.X64 ? "x64" : architecture.ToString().ToUpperInvariant()) + "-based PC";
        }

        /// <summary>In MHz, from the kernel's kHz.</summary>
        private static string MaxClockSpeed()
        {
            string kHz = ReadFile(CPU_FOLDER + "cpufreq/cpuinfo_max_freq");
            return kHz == null ? null : (long.Parse(kHz, CultureInfo.InvariantCulture) / 1000).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>In KB, of the data or unified cache of that level.</summary>
        private static string CacheSize(string level)
        {
            if (!Directory.Exists(CPU_FOLDER + "cache"))
            {
                return null;
            }
            return Directory.GetDirectories(CPU_FOLDER + "cache", "index*")
                .Where(index => ReadFile(Path.Combine(index, "level")) == level && ReadFile(Path.Combine(index, "type")) != "Instruction")
                .Select(index => ReadFile(Path.Combine(index, "size")).TrimEnd('K'))
                .FirstOrDefault();
        }

        /// <summary>In bytes: the memory the kernel reports in /proc/meminfo.</summary>
        private static string MemoryCapacity()
        {
            string total = Field("/proc/meminfo", "MemTotal");
            return total == null ? null : (long.Parse(total.Split(' ')[0], CultureInfo.InvariantCulture) * 1024).ToString(CultureInfo.InvariantCulture);
        }
    }
}
