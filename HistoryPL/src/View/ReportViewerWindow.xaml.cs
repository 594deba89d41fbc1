/*
 * Shows a report in a window that hosts a Windows Forms browser. The constructor fits the window
 * to the desktop work area, gets a ReportViewerViewModel from ApplicationService, sets its report
 * number and file name, and navigates to the URL that GetReportUrl returns. The report reloads
 * whenever system user preferences change, and that subscription is removed on close. Navigations
 * to "javascript:LaunchApp" links are handed to the view model's command.
 */
using System.ComponentModel.Composition;
using System;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Forms;
using HistoryPL.ViewModel;
using MiteVelToolkit.APIs;
using MiteVelToolkit.App.AppCore;

namespace HistoryPL.View
{
    /// <summary>
    /// Interaction logic for ReportViewerWindow.xaml
    /// </summary>
    [Export(typeof(ReportViewerWindow))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ReportViewerWindow : Window
    {
        private ReportViewerViewModel _viewModel;

        public ReportViewerViewModel ViewModel
        {
            get { return _viewModel; }
            set 
            { 
                _viewModel = value;
                DataContext = _viewModel;
            }
        }

        /// <summary>
        /// CustomData must be an object array. Element 0 is the report number as a string, which
        /// Convert.ToInt32 parses, and a null element gives 0. Element 2 is the file name.
        /// </summary>
        public ReportViewerWindow(SoftwareData sd) :
            this(Convert.ToInt32(((object[])sd.CustomData)[0] as string), ((object[])sd.CustomData)[2] as string, sd.Name)
        {

        }

        public ReportViewerWindow(int reportNumber, string reportFileName, string reportName)
        {
            Double width;
            Double height;
            string urlFilePath;

            InitializeComponent();

            // MITEVEL-11137
            System.Windows.Rect desktopWorkingArea = System.Windows.SystemParameters.WorkArea;
            width = desktopWorkingArea.Width;
            height = SystemParameters.WorkArea.Height;
            
            // When the size set in XAML is larger than the work area, the window shrinks to the
            // truncated work-area size and the browser shows scrollbars.
            if (this.Height > height)
            {
                Height = (int)height;
                wbBrowser.ScrollBarsEnabled = true;
            }

            if (Width > width)
            {
                Width = (int)width;
                wbBrowser.ScrollBarsEnabled = true;
            }

            if (!string.IsNullOrEmpty(reportName))
            {
                Title = Title + " - " + reportName;
            }

            // SystemEvents is static, so it holds a reference to this window until Window_Closed
            // unsubscribes.
            SystemEvents.UserPreferenceChanged += new UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);

            ViewModel = ApplicationService.GetInstanceOf<ReportViewerViewModel>();

            // Both values are set before GetReportUrl is called below.
            ViewModel.ReportNumber = reportNumber;
            ViewModel.ReportFileName = reportFileName;

            urlFilePath = ViewModel.GetReportUrl();
            wbBrowser.Navigate(urlFilePath);
        }

        private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            string urlFilePath = ViewModel.GetReportUrl();
            wbBrowser.Navigate(urlFilePath);
        }

        private void wbBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            string applicationPath;

            if (e.Url.ToString().Contains("javascript:LaunchApp"))
            {
                applicationPath = e.Url.ToString();

                // The path is the text between the first and last single quote. For
                // "javascript:LaunchApp('tool')" the quotes are at 21 and 26. Remove(0, 22) leaves
                // "tool')", and Remove(4) leaves "tool".
                var indexFirstPath = applicationPath.IndexOf("'");
                var indexLastPath = applicationPath.LastIndexOf("'");

                applicationPath = applicationPath.Remove(0, indexFirstPath + 1);
                applicationPath = applicationPath.Remove(indexLastPath - indexFirstPath - 1);

                if (ViewModel.BrowserNavigatingCommand.CanExecute(applicationPath))
                {
                    ViewModel.BrowserNavigatingCommand.Execute(applicationPath);
                }
            }
        }

        private void wbBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            var height = wbBrowser.Document.Window.Size.Height;

            // MITEVEL-11137
            if (height > 568)
            {
                wbBrowser.ScrollBarsEnabled = true;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // A new delegate with the same target and method is equal to the one added in the
            // constructor, so this removes that subscription.
            SystemEvents.UserPreferenceChanged -= new UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);
        }
    }
}
