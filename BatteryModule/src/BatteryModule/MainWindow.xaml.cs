/*
 * Hosts the battery pages and exposes the actions that App calls for each mode. When the window's
 * handle is created, it hooks the window procedure, registers a named window message and asks
 * battModuleInit to post data-change and platform events to this handle. WndProc forwards one kind
 * of platform event through SetEvent, and closing the window undoes the registration. The page
 * methods check for a battery and then swap Content between the diagnostics view and the
 * BatteryCheck view. The collect and query methods delegate to battModuleInit or to a fresh
 * BatteryStatus.
 */
namespace BatteryModule
{
    using BatteryCheckBL;
    using BatteryCheckPL;
    using BatteryCheckPL.View;
    using BatteryCheckPL.ViewModel;
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Microsoft.Win32;
    using MiteVel.Common.Framework;
    using MiteVelToolkit.HighPrivilegeCommonFunc;
    using System.Runtime;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// This name is passed to RegisterWindowMessage, and every process that registers the same
        /// string gets the same message id.
        /// </summary>
        string msgstr = "SonyAsyncEvent";
        /// <summary>
        /// The value stays 0 until OnSourceInitialized registers the message, and WndProc compares
        /// incoming message ids against it.
        /// </summary>
        uint SonyAsyncEvent = 0;
        /// <summary>
        /// The handle is set in OnSourceInitialized; while it is zero, the hook and the event
        /// registration were never made, so OnClosed skips undoing them.
        /// </summary>
        IntPtr hwnd = IntPtr.Zero;
        BattModuleInit battModuleInit = new BattModuleInit();

        [DllImport("Shell32.dll")]
        static extern IntPtr SetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)] string AppID);

        [DllImport("user32.dll", SetLastError=true, CharSet = CharSet.Auto)]
        private static extern uint RegisterWindowMessage(string lpString);

        public MainWindow()
        {

            // Sets the shell's explicit app user model ID for the whole process before any window
            // exists; the returned value is ignored.
            IntPtr hr = SetCurrentProcessExplicitAppUserModelID("Sony.MiteVel");

            this.InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // Loads the embedded style set that matches the current contrast setting into the
            // application's resources.
            LoadResources.LoadNormalOrHighContrastResources(LoadResources.Mode.Embedded);

            // SystemEvents is static, so this subscription keeps the window referenced until
            // OnClosed removes it.
            SystemEvents.UserPreferenceChanged += new UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);
        }

        private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            // Every category other than Color triggers a reload, and each reload appends one more
            // merged dictionary, which WPF searches before the earlier ones.
            if (e.Category.ToString() != "Color")
            {
                LoadResources.LoadNormalOrHighContrastResources(LoadResources.Mode.Embedded);
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The handle exists only once the window is shown, and in App's console modes the
            // window is never shown, so the hook and the event registration are not made there.
            hwnd = new WindowInteropHelper(this).Handle;
            if (hwnd != IntPtr.Zero)
            {
                HwndSource.FromHwnd(hwnd).AddHook(new HwndSourceHook(WndProc));
                SonyAsyncEvent = RegisterWindowMessage(msgstr);
                // RegisterWindowMessage returns 0 on failure, and in that case no events are
                // requested.
                if (SonyAsyncEvent != 0)
                {
                    const uint SONYASYNCEVENT_PLATFORMEVENT = 0x00000002;
                    const uint SONYASYNCEVENT_DATACHANGEEVENT = 0x00000001;
                    // The two flags combine to 0x3, which asks for both kinds of event.
                    uint eventType = SONYASYNCEVENT_DATACHANGEEVENT | SONYASYNCEVENT_PLATFORMEVENT;
                    battModuleInit.RegWnd(hwnd, eventType);
                    battModuleInit.EnableSNCXEvents();
                }
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            //remove the hook object
            try
            {
                if (hwnd != IntPtr.Zero)
                {
                    battModuleInit.UnRegWnd(hwnd);
                    // A new delegate for the same method and target compares equal to the
                    // original, so this removes the hook added in OnSourceInitialized.
                    HwndSource.FromHwnd(hwnd).RemoveHook(new HwndSourceHook(WndProc));
                    SystemEvents.UserPreferenceChanged -= new UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);                
                }
            }
            catch (Exception){ }

            // Any failure while unregistering is swallowed above, so this base call always runs.
            base.OnClosed(e);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {            
            if (msg == SonyAsyncEvent)
            {
                // Only this one wParam value calls SetEvent; the registered message with any other
                // value is ignored.
                if ((int)wParam == (int)0x00000170) //PlatformEvent
                {                  
                    battModuleInit.SetEvent();                    
                }
            }
            // handled is never set, so every message, including the registered one, also goes on
            // to default processing.
            return IntPtr.Zero;
        }

        public bool ChangePage1()
        {
            BatteryStatus batteryStatus = new BatteryStatus();
            BatteryHealthDiagnostics batteryHealthDiagnostics = new BatteryHealthDiagnostics();

            // With no battery, the diagnostics view only shows its message and is never set as
            // Content, and App then shuts down.
            if (!batteryStatus.IsBatteryExist())
            {
                //there is no exist battery
                batteryHealthDiagnostics.ShowMessage();
                return false;
            }
            else
            {
                // The view's changePage callback is bound to whichever ChangePage2 overload
                // matches the ChangePage delegate, which lets the view move to the health page by
                // itself.
                batteryHealthDiagnostics.changePage = new ChangePage(ChangePage2);
                this.Content = batteryHealthDiagnostics;
                return true;
            }
        }

        public bool ChangePage2()
        {
            BatteryStatus batteryStatus = new BatteryStatus();
            BatteryHealthDiagnostics batteryHealthDiagnostics = new BatteryHealthDiagnostics();

            if (!batteryStatus.IsBatteryExist())
            {
                //there is no exist battery
                batteryHealthDiagnostics.ShowMessage();
                return false;
            }
            else
            {
                BatteryCheckModel batteryCheckModel = new BatteryCheckModel();
                // The model is refreshed before the view is attached, so the page opens with
                // current data.
                batteryCheckModel.RefreshBatteryHealthDiagnostics();
                ChangePage2(batteryCheckModel);  
                return true;
            }
        }

        private void ChangePage2(object batteryCheckModel)
        {            
            this.Content = null;
            BatteryCheck page2 = new BatteryCheck();
            // The as-cast yields null for any argument that is not a BatteryCheckModel, and the
            // view is then left without a model.
            page2.ViewModel = batteryCheckModel as BatteryCheckModel;
            this.Content = page2;
        }

        public void SetLanguage()
        {
            LocalizationSupport localizationSupport = new LocalizationSupport();
            // App calls this method right after creating the window and before any page is built.
            LocalizationService.Culture = localizationSupport.GetLanguageRegion();
        }

        public void Collect()
        {
            battModuleInit.Collect();
        }

        public void CollectBatteryInfo()
        {
            battModuleInit.CollectBatteryInfo();
        }

        public void DeleteLastCollect()
        {
            // The last collection is deleted first, and battery information is then collected
            // anew.
            battModuleInit.DeleteLastCollect();
            battModuleInit.CollectBatteryInfo();
        }

        public List<string> Check()
        {
            // The lines are, in order: battery exists, BCF supported, BCF enabled (each True or
            // False), the count from GetBatteryDriverNum, the number N of health entries, and then
            // a key line and a value line for each entry. For example, one health entry gives 7
            // lines.
            List<string> sList = new List<string>();
            BatteryStatus batteryStatus = new BatteryStatus();

            sList.Add(batteryStatus.IsBatteryExist().ToString());
            sList.Add(batteryStatus.IsSupportBCF().ToString());
            sList.Add(batteryStatus.IsEnableBCF().ToString());
            int capacity = 0;
            // capacity starts at 0 and keeps that value unless GetBatteryDriverNum writes to it.
            batteryStatus.GetBatteryDriverNum(ref capacity);
            sList.Add(capacity.ToString());

            Dictionary<BatteryType, BatteryCheckBL.BatterHealthStatusEnum> batteryHealthMap = batteryStatus.GetBatteryHealth();

            sList.Add(batteryHealthMap.Count.ToString());
            foreach (KeyValuePair<BatteryType, BatteryCheckBL.BatterHealthStatusEnum> kvp in batteryHealthMap)
            {
                sList.Add(kvp.Key.ToString());
                sList.Add(kvp.Value.ToString());
            }

            return sList;
        }

        public List<string> GetBattInfo()
        {
            BatteryStatus batteryStatus = new BatteryStatus();
            // Returns the list as BatteryStatus builds it, and App prints each entry on its own
            // line.
            return batteryStatus.GetAndSendBatteryInformation();               
        }
    }
}
