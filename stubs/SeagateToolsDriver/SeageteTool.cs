// Stand-in for the drive-test library (SeagateToolsDriver), which is outside code: SeageteTool runs
// a short or long read test over the drives and tells its caller the progress, the status text and
// the end of the run by its events. Like the library, it raises them on the thread that started the
// test, through that thread's message loop, and ends the loop once the run is over.
// The drives are files that stand for disks, named by the setting SEAGATE_TEST_DEVICES (an
// environment variable, paths separated by ';'); unset, there is no drive to test. A finished run
// writes HDDReport<NNNNN>.xml into the product's drive report folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using AdvancedToolsAPI;
using MiteVel.Utilities.VCUtilities;

namespace SeagateToolsDriver
{
    /// <summary>
    /// The library's handle on the drives; the stand-in keeps nothing in it.
    /// </summary>
    public class SeagateTools
    {
    }

    public class SeageteTool
    {
        public const string DevicesSetting = "SEAGATE_TEST_DEVICES";
        private const int BlockSize = 64 * 1024;
        private const int ShortTestStride = 16;
        private static int _running;

        private Control _caller;
        private volatile bool _cancel;
        private int _percent = -1;

        public event SeagateFinishEventHandle SetPresentation;
        public event ProgressbarEventHandle SetProgressbar;
        public event StatusTextEventHandle SetStatusText;
        public event ShowDlgBoxEventHandle ShowDlgBoxEvent;

        /// <summary>The short test reads every 16th block; the long one reads them all after it.</summary>
        public string[] shortTests = { "Short Generic" };
        public string[] longTests = { "Short Generic", "Long Generic" };
        public string[] seaCurrentTests;

        /// <summary>
        /// Starts the tests of seaCurrentTests (or those of the given length) on every drive and
        /// returns at once; the events follow on this thread's message loop.
        /// </summary>
        public void InitializeSeagateTest(bool isShortTest)
        {
            // A window of the calling thread, through which the events reach that thread.
            _caller = new Control();
            IntPtr handle = _caller.Handle;
            string[] tests = seaCurrentTests ?? (isShortTest ? shortTests : longTests);
            if (Interlocked.CompareExchange(ref _running, 1, 0) != 0)
            {
                Finish(FinishStatus.ALREADY_RUNNING, string.Empty, false);
                return;
            }
            Thread worker = new Thread(() => Run(tests, isShortTest)) { IsBackground = true };
            worker.Start();
        }

        public void CancelClick()
        {
            _cancel = true;
        }

        private void Run(string[] tests, bool isShortTest)
        {
            string[] devices = (Environment.GetEnvironmentVariable(DevicesSetting) ?? string.Empty)
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (devices.Length == 0)
            {
                Finish(FinishStatus.NO_DEVICE, string.Empty, true);
                return;
            }
            if (!devices.All(File.Exists))
            {
                Finish(FinishStatus.UNABLE_INITIAL, string.Empty, true);
                return;
            }

            XElement report = new XElement("HDDReport", new XAttribute("Type", isShortTest ? "Short" : "Long"),
                new XAttribute("Date", DateTime.Now.ToString("s")));
            long total = devices.Sum(d => new FileInfo(d).Length) * tests.Length;
            long done = 0;
            foreach (string device in devices)
            {
                XElement drive = new XElement("Drive", new XAttribute("Name", Path.GetFileName(device)),
                    new XAttribute("Size", new FileInfo(device).Length));
                report.Add(drive);
                foreach (string test in tests)
                {
                    Raise(() => SetStatusText?.Invoke(test + " - " + Path.GetFileName(device)));
                    bool passed = ReadDrive(device, test == shortTests[0] ? ShortTestStride : 1, total, ref done);
                    if (_cancel)
                    {
                        Finish(FinishStatus.CANCELED, string.Empty, true);
                        return;
                    }
                    drive.Add(new XElement("Test", new XAttribute("Name", test), new XAttribute("Result", passed ? "Pass" : "Fail")));
                    if (!passed)
                    {
                        Raise(() => ShowDlgBoxEvent?.Invoke(Path.GetFileName(device) + ": " + test + " failed"));
                    }
                }
            }

            string folder = VCPathManager.HddDiagnosticsReportFolderPath;
            try
            {
                Directory.CreateDirectory(folder);
                int number = Directory.GetFiles(folder, "HDDReport*.xml")
                    .Select(f => Path.GetFileNameWithoutExtension(f).Substring("HDDReport".Length))
                    .Select(n => { int i; return int.TryParse(n, out i) ? i : 0; })
                    .DefaultIfEmpty(0).Max() + 1;
                report.SetAttributeValue("Number", number);
                report.Save(Path.Combine(folder, "HDDReport" + number.ToString("D5") + ".xml"));
                Finish(FinishStatus.SUCCESS, number.ToString(), true);
            }
            catch (IOException)
            {
                Finish(FinishStatus.HDDSPACE_NOT_ENOUGH, string.Empty, true);
            }
        }

        /// <summary>Reads every stride-th block; a block that can't be read fails the test.</summary>
        private bool ReadDrive(string device, int stride, long total, ref long done)
        {
            byte[] buffer = new byte[BlockSize];
            try
            {
                using (FileStream stream = new FileStream(device, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    long length = stream.Length;
                    for (long offset = 0; offset < length && !_cancel; offset += BlockSize)
                    {
                        if ((offset / BlockSize) % stride == 0)
                        {
                            stream.Position = offset;
                            stream.Read(buffer, 0, buffer.Length);
                        }
                        done += Math.Min(BlockSize, length - offset);
                        double percent = done * 100.0 / total;
                        if ((int)percent != _percent)
                        {
                            _percent = (int)percent;
                            Raise(() => SetProgressbar?.Invoke(percent));
                        }
                    }
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        private void Finish(FinishStatus status, string reportNumber, bool wasRunning)
        {
            if (wasRunning)
            {
                Interlocked.Exchange(ref _running, 0);
            }
            Raise(() =>
            {
                SetPresentation?.Invoke(status, reportNumber);
                _caller.Dispose();
                Application.ExitThread();
            });
        }

        private void Raise(Action action)
        {
            _caller.BeginInvoke(action);
        }
    }
}
