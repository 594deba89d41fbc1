using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using MiteVelToolkit.BaseClasses;

namespace HistoryPL.ViewModel
{
    /// <summary>
    /// A report shown in the report window. Its links "javascript:LaunchApp('path')" start the
    /// program at path.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ReportViewerViewModel : BaseViewModel
    {
        public ReportViewerViewModel()
        {
            BrowserNavigatingCommand = new DelegateCommand<string>(LaunchApp, path => !string.IsNullOrEmpty(path) && File.Exists(path));
        }

        public int ReportNumber { get; set; }
        public string ReportFileName { get; set; }

        public ICommand BrowserNavigatingCommand { get; private set; }

        /// <summary>The report's file as a URL, or "about:blank" when there is none.</summary>
        public string GetReportUrl()
        {
            if (string.IsNullOrEmpty(ReportFileName) || !File.Exists(ReportFileName))
            {
                return "about:blank";
            }
            return new Uri(Path.GetFullPath(ReportFileName)).AbsoluteUri;
        }

        private void LaunchApp(string applicationPath)
        {
            Process.Start(applicationPath);
        }
    }
}
