using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Analyzer.Tests
{
    /// <summary>
    /// Writes a raw collector sample file (version 4 or 5): one application process, test.exe
    /// (version 1.0.0.1, stats IORead 100, IOWrite 200, IOOther 300, kernel 50 s, user 0), with
    /// two modules, the given counter paths and strings, and one sample a minute from start.
    /// Each sample entry is (type, index, value); type 1 values are doubles, the rest integers.
    /// </summary>
    static class SampleFile
    {
        public const ulong Frequency = 1000;

        public static void Write(string path, int version, DateTime start, string[] counters, string[] strings,
            IList<(ushort type, uint index, double value)[]> samples)
        {
            DateTime end = start.AddMinutes(samples.Count);
            int total = 0;
            foreach (var s in samples) total += s.Length + 1;
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write(version); w.Write(0u); w.Write(2u); w.Write(1u); w.Write((uint)counters.Length);
                w.Write((uint)samples.Count); w.Write((uint)total);
                w.Write(start.ToFileTime()); w.Write(end.ToFileTime()); w.Write(Frequency); w.Write(4);
                if (version >= 5) w.Write(strings.Length);

                // the process: main module 0, flags 2 (application), six stats, parent, sid, modules
                w.Write(0); w.Write(start.ToFileTime()); w.Write(end.ToFileTime()); w.Write(2);
                foreach (ulong stat in new ulong[] { 100, 200, 300, 500000000, 0, 50 }) w.Write(stat);
                w.Write(0); Str(w, "S-1-5-21-1001"); w.Write(2u);
                for (int m = 0; m < 2; m++) { w.Write(m); w.Write(0UL); }

                foreach (string name in new[] { "test.exe", "helper.dll" })
                {
                    foreach (int v in new[] { unchecked((int)0xFEEF04BD), 0x10000, 0x10000, 1, 0x10000, 1, 0, 0, 0, 1, 0 }) w.Write(v);
                    w.Write(start.ToFileTime()); w.Write(1000L); w.Write(start.ToFileTime());
                    Str(w, name); Str(w, "c:\\test\\" + name);
                }
                foreach (string c in counters) Str(w, c);

                for (int i = 0; i < samples.Count; i++)
                {
                    w.Write((ushort)0); w.Write((ushort)0); w.Write((uint)samples[i].Length + 1); w.Write((ulong)i * 60 * Frequency);
                    foreach (var e in samples[i])
                    {
                        w.Write((ushort)0); w.Write(e.type); w.Write(e.index);
                        if (e.type == 1) w.Write(e.value); else w.Write((ulong)(long)e.value);
                    }
                }
                if (version >= 5) foreach (string s in strings) Str(w, s);
            }
        }

        // uint16 length, UTF-16 chars, zero padding to a 4-byte boundary counting the length
        static void Str(BinaryWriter w, string s)
        {
            w.Write((ushort)s.Length);
            w.Write(Encoding.Unicode.GetBytes(s));
            for (int n = 2 * s.Length + 2; n % 4 != 0; n++) w.Write((byte)0);
        }
    }
}
