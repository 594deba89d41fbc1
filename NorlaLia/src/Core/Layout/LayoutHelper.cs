/*
 * Sizes and places the shell's main window to fill the screen's working area and works out how
 * wide the plugin content may be. SetMainWindow stores the window that every other instance member
 * reads, so it must be called first. SetMainWindowLocation then pins the window size, computes a
 * half-page and a full-page width, and wraps that work between saving and restoring plugin state.
 * When navigation starts, LayoutContentPanel maps the plugin's requested ShellState to one of
 * those widths and applies it to the presenter and the content grid. Static helpers convert device
 * pixels to WPF device-independent units.
 */
namespace NorlaLia.Core.Layout
{
    using System;
    using System.Windows;
    using MiteVelToolkit;
    using MiteVelToolkit.BaseClasses;
    using System.Windows.Controls;
  using System.Windows.Navigation;
  using System.ComponentModel.Composition;
    using NorlaLia.View;
    using MiteVelToolkit.App;
    using System.Runtime.InteropServices;
  using Forms = System.Windows.Forms;
    using System.Drawing;
    using MiteVelToolkit.Plugins;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class LayoutHelper
    {
        #region Public Properties

        public double ContentWindowSize
        {
            get { return _mainWindow.ContentGrid.Width; }
        }

        #endregion

        #region Private Members

        private MainWindow _mainWindow;
        private ShellState _currentDesiredSize;
        private double _fullPageWidth;
        private double _halfPageWidth;
        private double _sidebarWidth;
        private Rectangle _bounds;
        private Rectangle _workingArea;

        #endregion

        #region Win32 interop


    [DllImport("SHELL32", CallingConvention = CallingConvention.StdCall)]
    public static extern uint SHAppBarMessage(
        Int32 dwMessage, ref APPBARDATA pData);

    
    
    public enum ABMsg : int
    {
      ABM_NEW = 0,
      ABM_REMOVE = 1,
      ABM_QUERYPOS = 2,
      ABM_SETPOS = 3,
      ABM_GETSTATE = 4,
      ABM_GETTASKBARPOS = 5,
      ABM_ACTIVATE = 6,
      ABM_GETAUTOHIDEBAR = 7,
      ABM_SETAUTOHIDEBAR = 8,
      ABM_WINDOWPOSCHANGED = 9,
      ABM_SETSTATE = 10
    }

    public struct APPBARDATA
    {
      public int cbSize;
      public IntPtr hWnd;
      public uint uCallbackMessage;
      public uint uEdge;
      public RECT rc;
      public int lParam; // message specific
    } 
    
    public struct RECT
    {
      public int left;
      public int top;
      public int right;
      public int bottom;
    }
    #endregion

        /// <summary>
        /// Scales device pixels to 96-DPI units using the screen's DPI and truncates to whole
        /// numbers. For example, at 144 DPI a width of 1920 becomes 1920 * 96 / 144 = 1280.
        /// </summary>
        public static System.Drawing.Size ToPixelSize(double width, double height)
        {
            System.Drawing.Size size = new System.Drawing.Size();
            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
            {
                int wid = (int)(width * 96.0 / g.DpiX);
                int hgt = (int)(height * 96.0 / g.DpiY);
                size.Height = hgt;
                size.Width = wid;
            }
            return size;
        }

        public static System.Drawing.Size ToPixelSize(System.Drawing.Size sz)
        {
            return ToPixelSize(sz.Width, sz.Height);
        }

        /// <summary>
        /// Applies the same DPI scaling to a screen coordinate, treating X and Y as a width and a
        /// height.
        /// </summary>
        public static System.Drawing.Point ScreenPointToLogicalPoint(System.Drawing.Point p)
        {
            System.Drawing.Size size = ToPixelSize(p.X, p.Y);
            var point = new System.Drawing.Point(size.Width, size.Height);
            return point;
        }

        #region Public Methods

        public void SetMainWindow(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
            SetMainWindowLocation();
        }

        public void SetMainWindowLocation()
        {
            INavigationManager navigationManager = AppCore.ApplicationService.GetInstanceOf<INavigationManager>();
            navigationManager.SaveCurrentPluginState();
            // The content panel is set to ShellState.None while the window is laid out again.
            // RestorePluginState at the end restores what SaveCurrentPluginState captured here.
            navigationManager.SetContentPanelSize(ShellState.None);

            var workingArea = System.Windows.Forms.SystemInformation.WorkingArea;
            var realSize = ToPixelSize(workingArea.Size);
            var screenpoint = new System.Drawing.Point(workingArea.Left, workingArea.Top);
            System.Drawing.Point realLoc = ScreenPointToLogicalPoint(screenpoint);
            if (_mainWindow.Top != realLoc.Y)
            {
                _mainWindow.Top = realLoc.Y;
            }
            if (_mainWindow.Left != realLoc.X)
            {
                _mainWindow.Left = realLoc.X;
            }
            // Equal minimum and maximum values fix the window at exactly the working-area size, so
            // the user cannot resize it.
            if (_mainWindow.MaxHeight != realSize.Height)
            {
                _mainWindow.MaxHeight = realSize.Height;
            }
            if (_mainWindow.MinHeight != realSize.Height)
            {
                _mainWindow.MinHeight = realSize.Height;
            }
            if (_mainWindow.MaxWidth != realSize.Width)
            {
                _mainWindow.MaxWidth = realSize.Width;
            }
            if (_mainWindow.MinWidth != realSize.Width)
            {
                _mainWindow.MinWidth = realSize.Width;
            }
            if (_mainWindow.Width != realSize.Width)
            {
                _mainWindow.Width = realSize.Width;
            }
            if (_mainWindow.Height != realSize.Height)
            {
                _mainWindow.Height = realSize.Height;
            }

       
      #region Taskbar

      APPBARDATA appBar = new APPBARDATA();

      // SHAppBarMessage with ABM_GETSTATE returns the taskbar's state flags. Only the exact value
      // 1, auto-hide alone, trims one unit off MinHeight and Height.
      uint _isTaskbarAutohide = SHAppBarMessage((Int32)ABMsg.ABM_GETSTATE, ref appBar);
      if (_isTaskbarAutohide == 1)
      {
        _mainWindow.MinHeight = _mainWindow.MinHeight - 1;
        _mainWindow.Height = _mainWindow.Height - 1;
      }

      #endregion

            _workingArea.Size = ToPixelSize(Forms.SystemInformation.WorkingArea.Size);
            // The sidebar takes 298 units. In landscape, for a working area 1280 wide, the half
            // page is min(1280 - 298, 640) = 640 and the full page is 982.
            _sidebarWidth = 218d + 80d;
            _halfPageWidth = Math.Min(_workingArea.Width - (_sidebarWidth), 640);
            _fullPageWidth = _workingArea.Width - (_sidebarWidth);
            // A window that is no wider than it is tall counts as portrait, and both widths become
            // the whole working-area width, for example 800 for an 800 by 1280 area.
            if (_mainWindow.Width <= _mainWindow.Height)
            {
                // PORTRAIT MODE
                _fullPageWidth += _sidebarWidth;
                _halfPageWidth = _workingArea.Width;
            }

            _mainWindow.ControlDockPanel.Height = _mainWindow.Height;

            _mainWindow.ContentPanel.Width = _fullPageWidth;
            _mainWindow.PluginPresenter.Height = _mainWindow.Height;
            navigationManager.RestorePluginState();
        }

        /// <summary>
        /// Any state other than Left or Full, including None, yields a width of 0.
        /// </summary>
        private double GetWidthForShellState(ShellState shellState)
        {
            switch (shellState)
            {
                case ShellState.Left:
                    {
                        return _halfPageWidth;
                    }
                case ShellState.Full:
                    {
                        return _fullPageWidth;
                    }
            }
            return 0;
        }

        /// <summary>
        /// Both widths are assigned at once, without animation.
        /// </summary>
        public void AnimateToContentWidth(ShellState requestedSize)
        {
            double desiredPageWidth = GetWidthForShellState(requestedSize);

            _mainWindow.PluginPresenter.Width = desiredPageWidth;
            _mainWindow.ContentGrid.Width = desiredPageWidth;
        }

        public Frame GetPluginPresenter()
        {
            return _mainWindow.PluginPresenter;
        }

        /// <summary>
        /// Handles a navigating event. Content that is not an IPlugin cancels the navigation;
        /// otherwise the content area takes the width the plugin requests.
        /// </summary>
        public void LayoutContentPanel(object sender, NavigatingCancelEventArgs e)
        {

            IPlugin plugin = e.Content as IPlugin;

            if (plugin != null)
            {
                AnimateToContentWidth(plugin.RequestedSize);
            }
            else
            {
                e.Cancel = true;
            }
        }
        #endregion
    }
}
