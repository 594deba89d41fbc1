using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using ContactAndSupportAPI;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.Logger;
using SolveAPI;
using SolveAPI.Entities;

namespace SolveBL
{
    /// <summary>
    /// The troubleshooter hub's work. The troubleshooters are Windows' troubleshooting packs, which
    /// msdt.exe of the system folder runs; Troubleshooters.xml beside this library lists them by category:
    /// &lt;Troubleshooters&gt;&lt;Troubleshooter Category="Network" Name="..." Description="..." Action="pack id" RequiresElevation="false"/&gt;...
    /// Where msdt.exe is missing, as on newer Windows, no troubleshooter is listed. The control center
    /// is the program the set-up recorded (VCCPath); support and the manual are links of the contact files.
    /// </summary>
    [Export(typeof(ISolve))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class Solve : ISolve
    {
        public const string TROUBLESHOOTERS_FILE_NAME = "Troubleshooters.xml";
        private const string MSDT_PATH = @"%windir%\System32\msdt.exe";

        [Import]
        private IContactAndSupport _contactAndSupport;

        [Import]
        private IContactAndSupportPelvovanUpdateLinks _supportLinks;

        [Import]
        private ILogger _logger;

        public event VCCFinishEventHandler VCCFinishEvent;

        public List<TroubleshooterCategory> GetCategories()
        {
            return ListedTroubleshooters().Select(t => t.GetAttribute("Category")).Distinct()
                .Select(name => new TroubleshooterCategory(name)).ToList();
        }

        public List<TroubleshooterEntity> GetEntitiesForCategory(TroubleshooterCategory category)
        {
            return ListedTroubleshooters().Where(t => t.GetAttribute("Category") == category.Name).Select(t => new TroubleshooterEntity
            {
                Name = t.GetAttribute("Name"),
                Description = t.GetAttribute("Description"),
                Action = t.GetAttribute("Action"),
                RequiresElevation = t.GetAttribute("RequiresElevation") == "true"
            }).ToList();
        }

        /// <summary>
        /// Runs the pack in msdt's window and calls completed when that window has closed, also when
        /// msdt could not start, so a page hidden for the run comes back. Interactive runs ask the
        /// user before each fix (/custom); the others apply the fixes the pack finds.
        /// </summary>
        public void ExecuteTroubleshooterAsync(TroubleshooterEntity entity, Action<TroubleshooterEntity> completed, bool interactive)
        {
            string arguments = "/id " + entity.Action + (interactive ? " /custom" : string.Empty);
            var worker = new Thread(() =>
            {
                RunAndWait(Environment.ExpandEnvironmentVariables(MSDT_PATH), arguments, entity.RequiresElevation);
                if (completed != null)
                {
                    completed(entity);
                }
            }) { IsBackground = true, Name = "Troubleshooter " + entity.Action };
            worker.Start();
        }

        /// <summary>
        /// Nothing in the suite keeps or reads a list of troubleshooters to offer after a run, so there
        /// is nothing to forget.
        /// </summary>
        public void ClearPostList()
        {
        }

        /// <summary>
        /// Nothing in the suite names the crash analysis (OCA) files the hub would update, nor a reader of
        /// them: nothing is done.
        /// </summary>
        public void UpdateOCAFiles()
        {
        }

        /// <summary>
        /// Nothing in the suite names the recorder the programs page would start, nor its data:
        /// nothing is done.
        /// </summary>
        public void RunFlightDataRecorder()
        {
        }

        public bool IsVCCInstalled()
        {
            return File.Exists(VCCPath());
        }

        /// <summary>Starts the control center; VCCFinishEvent is raised when it has closed or could not start.</summary>
        public void LaunchVCC()
        {
            string path = VCCPath();
            var worker = new Thread(() =>
            {
                RunAndWait(path, string.Empty, false);
                VCCFinishEventHandler finished = VCCFinishEvent;
                if (finished != null)
                {
                    finished();
                }
            }) { IsBackground = true, Name = "Control center" };
            worker.Start();
        }

        /// <summary>The manual is shown where the contacts hold a manual with a link, as the manual page opens it.</summary>
        public bool IsPELVOVANManualVisible()
        {
            return _contactAndSupport.GetContactInformation().MyPELVOVAN.Any(c => c.ContactId == ContactId.Manual && !string.IsNullOrEmpty(c.LinkUrl));
        }

        public bool IsSupportVisible()
        {
            return !string.IsNullOrEmpty(_supportLinks.SupportWebsiteURL);
        }

        public void LaunchSupport()
        {
            _supportLinks.LaunchSupportWebsite();
        }

        private static string VCCPath()
        {
            string name, fullPath;
            VCCommonFunc.Instance.GetVCCInfor(out name, out fullPath);
            return fullPath;
        }

        /// <summary>The troubleshooters of the list when msdt.exe is there; none without it or without a readable list.</summary>
        private static IEnumerable<XmlElement> ListedTroubleshooters()
        {
            string list = Path.Combine(Path.GetDirectoryName(typeof(Solve).Assembly.Location), TROUBLESHOOTERS_FILE_NAME);
            if (!File.Exists(Environment.ExpandEnvironmentVariables(MSDT_PATH)) || !File.Exists(list))
            {
                return Enumerable.Empty<XmlElement>();
            }

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(list);
                return doc.DocumentElement.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "Troubleshooter").ToList();
            }
            catch (XmlException)
            {
                return Enumerable.Empty<XmlElement>();
            }
        }

        /// <summary>
        /// Runs the program (as administrator when elevated) and waits for its end; one that can't
        /// start (missing, or the user declined the elevation) is logged.
        /// </summary>
        private void RunAndWait(string fileName, string arguments, bool elevated)
        {
            try
            {
                var startInfo = new ProcessStartInfo(fileName, arguments)
                {
                    UseShellExecute = elevated,
                    Verb = elevated ? "runas" : string.Empty,
                    WorkingDirectory = Path.GetDirectoryName(fileName)
                };
                using (Process process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                    _logger.Log(string.Format("{0} {1} ended with {2}", fileName, arguments, process.ExitCode), Category.Info, Priority.Low);
                }
            }
            catch (Exception e)
            {
                _logger.Log(string.Format("{0} {1} did not run: {2}", fileName, arguments, e.Message), Category.Exception, Priority.High);
            }
        }
    }
}
