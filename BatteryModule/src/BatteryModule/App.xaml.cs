/*
 * Starts the program in one of seven modes chosen by the first command-line argument. Two modes
 * build a page in MainWindow and show it, which keeps the process running. The other five call a
 * MainWindow method without showing the window, print any returned lines, and shut down. An
 * unknown argument, or no argument at all, shuts the process down at once.
 */
namespace BatteryModule
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Each constant is compared with e.Args[0] using string ==, so the match is exact and
        /// case-sensitive, and any later arguments are ignored.
        /// </summary>
        private const string SHOW_INFO = "Show";
        private const string SHOW_HEALTH_INFO = "ShowH";
        private const string CHECK_INFO = "Check";
        private const string COLLECT_INFO = "Collect";
        private const string COLLECT_BATT_INFO = "CollectBattInfo";
        private const string DELETE_LAST_COLLECT = "DeleteLastCollect";
        private const string LOG_INFO = "Log";

        protected override void OnStartup(StartupEventArgs e)
        {
            // Count() comes from LINQ, and an empty argument array takes the outer else branch and
            // ends the process.
            if (e.Args != null && e.Args.Count() > 0)
            {
                MainWindow mainWindow = new MainWindow();
                // The culture is set before any mode runs, so it is already in place when the
                // pages below are built.
                mainWindow.SetLanguage();

                if (SHOW_INFO == e.Args[0])
                {
                    // ChangePage1 returns false when no battery is found, after showing a message,
                    // so the process exits instead of showing an empty window.
                    if (mainWindow.ChangePage1())
                    {
                        mainWindow.Show();
                    }
                    else
                    {
                        Application.Current.Shutdown(-1);
                    }
                }
                else if (SHOW_HEALTH_INFO == e.Args[0])
                {
                    if (mainWindow.ChangePage2())
                    {
                        mainWindow.Show();
                    }
                    else
                    {
                        Application.Current.Shutdown(-1);
                    }
                }
                else if (CHECK_INFO == e.Args[0])
                {
                    // The lines are written to standard output in list order; MainWindow.Check
                    // describes their layout.
                    List<string> checkInfoList = mainWindow.Check();
                    foreach (string checkInfoString in checkInfoList)
                    {
                        Console.WriteLine(checkInfoString);
                    }
                    // Every path that does not show the window ends with exit code -1, whether or
                    // not the action succeeded.
                    Application.Current.Shutdown(-1);
                }
                else if (COLLECT_INFO == e.Args[0])
                {
                    mainWindow.Collect();
                    Application.Current.Shutdown(-1);
                }
                else if (COLLECT_BATT_INFO == e.Args[0])
                {
                    mainWindow.CollectBatteryInfo();
                    Application.Current.Shutdown(-1);
                }
                else if (DELETE_LAST_COLLECT == e.Args[0])
                {
                    mainWindow.DeleteLastCollect();
                    Application.Current.Shutdown(-1);
                }
                else if (LOG_INFO == e.Args[0])
                {
                    List<string> battLogInfoList = mainWindow.GetBattInfo();
                    foreach (string battLogInfoString in battLogInfoList)
                    {
                        Console.WriteLine(battLogInfoString);
                    }
                    Application.Current.Shutdown(-1);
                }
                else
                {
                    Application.Current.Shutdown(-1);
                }
            }
            else
            {
                Application.Current.Shutdown(-1);
            }
        }
    }
}
