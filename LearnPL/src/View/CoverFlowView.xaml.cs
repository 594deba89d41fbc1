/*
 * A WPF page, exported through MEF as a plugin, that shows a cover-flow of learning items, a
 * search combo and an embedded media player. The imported view model is wired in by the ViewModel
 * setter, which subscribes to its events, sets the DataContext and binds the search combo, so the
 * combo must already exist, which the constructor ensures. Media controls are captured into fields
 * by their Loaded handlers, and the play, pause, seek, volume and mute handlers act on those
 * fields. Seek bar and time label follow the media clock unless the user is dragging, and
 * OnImportsSatisfied registers a navigation hook that closes open media.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Controls;
using LearnPL.ViewModel;
using MiteVelToolkit;
using App = MiteVelToolkit.App.AppCore; // App.AppCore is the framework's AppCore class
using MiteVelToolkit.App;

namespace LearnPL.View
{
    using System.IO;
    using MiteVelToolkit.Plugins;
    using System.Windows;
    using MiteVelToolkit.Localization;
    using MiteVelToolkit.BaseClasses;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for CoverFlowView.xaml
    /// </summary>
    [PluginExport("CoverFlowView", PluginType.LearnView, "", 10, PluginProperties.SOFTWARE_HUB, Category="10.H_HubAreaTitle_2a", Description="10.H_HubAreaText_2b")]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class CoverFlowView : Page, IPlugin, IPartImportsSatisfiedNotification
    {    
        #region Fields

        private CoverFlowViewModel _viewModel;
        /// <summary>
        /// Set by SetParent; while null, GetParent returns null.
        /// </summary>
        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;
        /// <summary>
        /// Assigned in the constructor from the filter control's combo, so it exists before the
        /// ViewModel setter binds to it.
        /// </summary>
        private readonly ComboBox _searchBox;
        /// <summary>
        /// These element references are filled by the matching Loaded handlers and stay null until
        /// that element has loaded.
        /// </summary>
        private Slider volumeControl;
        private Slider seekBar;
        private MediaElement media;
        private Grid mediaPanel;
        private TextBlock DurationLabel;
        /// <summary>
        /// Receives the slider value when MuteSound is raised by a control.
        /// </summary>
        private double iOrigVolume = 0.5;
        /// <summary>
        /// While true, clock ticks do not move the seek bar, so the thumb the user holds is not
        /// overwritten.
        /// </summary>
        private Boolean _isDraggingSeekbar = false;
        /// <summary>
        /// Last whole second written to the seek bar; -1 makes the first tick always write.
        /// </summary>
        private int iCurrentTime = -1;

        [Import]
        private INavigationManager _navigationManager;
        [Import]
        private ILocalizationService _localizationService;

        #endregion

        /// <summary>
        /// Besides storing the view model, the setter subscribes to three of its events and binds
        /// the combo's ItemsSource and SelectedItem to SoftwareSearchItems and SelectedSearchItem.
        /// </summary>
        [Import]
        public CoverFlowViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                _viewModel = value;

                _viewModel.ShowLearnFlowEvent += ViewModelShowLearnFlow;
                _viewModel.CloseLearnItemEvent += _viewModel_CloseLearnItemEvent;
                _viewModel.LearnItemSelectedEvent += _viewModel_LearnItemSelectedEvent;
                this.DataContext = _viewModel;

                _searchBox.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding("SoftwareSearchItems") { Source = _viewModel });
                _searchBox.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new System.Windows.Data.Binding("SelectedSearchItem") { Source = _viewModel });
                _searchBox.SelectionChanged += SearchBox_SelectionChanged;
            }
        }

        /// <summary>
        /// Runs synchronously on the UI dispatcher: closes the media and restores the panel to its
        /// normal size.
        /// </summary>
        private void _viewModel_LearnItemSelectedEvent(object sender, EventArgs e)
        {
            App.AppCore.UIDispatcher.Invoke(new Action(delegate
                {
                    CloseMedia();
                    AdjustMediaScreen(false);
                })
            );
        }
    
        private void myVolumeControl_Loaded(object sender, RoutedEventArgs e)
        {
            volumeControl = sender as Slider;
        }

        private void myMedia_Loaded(object sender, RoutedEventArgs e)
        {
            media = sender as MediaElement;
        }

        private void myMediaPanel_Loaded(object sender, RoutedEventArgs e)
        {
            mediaPanel = sender as Grid;
        }

        private void mySeekBar_Loaded(object sender, RoutedEventArgs e)
        {
            seekBar = sender as Slider;
        }

        private void myDurationLabel_loaded(object sender, RoutedEventArgs e)
        {
            DurationLabel = sender as TextBlock;
        }

        public CoverFlowView()
        {
            this.InitializeComponent();

            _searchBox = _SearchFilter.FilterCombo;
            _searchBox.IsEnabled = true;
        }

        void _viewModel_CloseLearnItemEvent(object sender, EventArgs e)
        {
            CloseMedia();
        }

        /// <summary>
        /// Stops and releases the media, then collapses the panel; used by the view model close
        /// event, item selection, the close button and the navigation hook.
        /// </summary>
        private void CloseMedia()
        {
            media.Stop();
            media.Close();
            mediaPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Runs at DataBind priority; the show storyboard starts only when the flow has items, but
        /// the progress indicator is hidden either way.
        /// </summary>
        private void ViewModelShowLearnFlow(object sender, EventArgs e)
        {
            App.AppCore.UIDispatcher.Invoke(new Action(delegate
                {
                    if (_learnFlow.Items.Count > 0)
                    {
                        ((System.Windows.Media.Animation.Storyboard)this.Resources["ShowLearnFlowSb"]).Begin();
                    }

                    ProgressIndicator.Visibility = Visibility.Hidden;
                })
                , System.Windows.Threading.DispatcherPriority.DataBind);
        }

        /// <summary>
        /// NaturalDuration.TimeSpan throws when the duration has no time span yet, so the empty
        /// catch leaves the seek bar maximum unchanged in that case.
        /// </summary>
        void MediaOpened(object sender, RoutedEventArgs e)
        {
            ProgressIndicator.Visibility = System.Windows.Visibility.Hidden;
            try {
                seekBar.Maximum = media.NaturalDuration.TimeSpan.TotalSeconds;
            }
            catch{
            }
        }

        /// <summary>
        /// Leaves full screen, applies the slider volume, starts playback and swaps the play and
        /// pause buttons through the view model.
        /// </summary>
        void PlayMedia(object sender, RoutedEventArgs e)
        {           
            AdjustMediaScreen(false);
            this.ViewModel.IsFullScreen = false;
            media.Volume = volumeControl.Value;
            media.Play();
            this.ViewModel.PauseBtnVisibility = Visibility.Visible;
            this.ViewModel.PlayBtnVisibility = Visibility.Hidden;
        }

        void PauseMedia(object sender, RoutedEventArgs e)
        {
            media.Pause();
            this.ViewModel.PauseBtnVisibility = Visibility.Hidden;
            this.ViewModel.PlayBtnVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Only a source whose OriginalString names an existing file shows the panel and starts
        /// playback; otherwise nothing happens.
        /// </summary>
        void AutoPlayMedia(object sender, RoutedEventArgs e)
        {
            if (media.Source != null && !String.IsNullOrEmpty(media.Source.OriginalString) && File.Exists(media.Source.OriginalString))
            {
                ProgressIndicator.Visibility = Visibility.Visible;
                mediaPanel.Visibility = Visibility.Visible;
                PlayMedia(null, null);
            }
        }


        void CloseMedia(object sender, RoutedEventArgs e)
        {
            CloseMedia();
        }
        void OpenApp(object sender, RoutedEventArgs e)
        {
            this.ViewModel.OpenApplication();
        }

        void HelpIcon_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.OpenHelpFile();
        }

        /// <summary>
        /// Media volume follows the slider; a value of 0 shows the muted state. The calls pass a
        /// null sender so the mute handlers only switch icons and leave the volume as the slider
        /// set it.
        /// </summary>
        private void volumeControl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            media.Volume = volumeControl.Value;

            if (volumeControl.Value > 0)
            {
                UnmuteSound(null, null);
            }
            else
            {
                MuteSound(null, null);
            }
        }

        private void seekBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
      
        }

        private void seekBar_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            _isDraggingSeekbar = true;
        }

        /// <summary>
        /// The position is committed only when the drag ends, using the slider value in seconds.
        /// </summary>
        private void seekBar_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            _isDraggingSeekbar = false;
            media.Position = TimeSpan.FromSeconds(seekBar.Value);
        }

        /// <summary>
        /// Flips the view model flag and resizes the panel to match the new value.
        /// </summary>
        private void ChangeMediaScreenFormat(object sender, RoutedEventArgs e)
        {
            this.ViewModel.IsFullScreen = !this.ViewModel.IsFullScreen;
            AdjustMediaScreen(this.ViewModel.IsFullScreen);
        }

        /// <summary>
        /// Full screen scales the panel with a render transform so its on-screen size matches the
        /// work area minus 298 wide and the full work-area height. visualSize comes from
        /// PointToScreen in device pixels, so M11 and M22 convert the work area into device pixels
        /// as well. Example at 96 DPI (factor 1) with a 1920x1040 work area and a 640x360 panel: x
        /// scale (1920-298)/640 = 2.53, y scale 1040/360 = 2.89.
        /// </summary>
        private void AdjustMediaScreen(Boolean fullScreen)
        {
            if (fullScreen)
            {
                // The panel-local position of the screen origin becomes the transform's offset.
                var relativeStartPosition = this.mediaPanel.PointFromScreen(new Point(0, 0));

                var startScreenPosition = this.mediaPanel.PointToScreen(new Point(0, 0));
                var maxScreenPosition = this.mediaPanel.PointToScreen(new Point(this.mediaPanel.ActualWidth, this.mediaPanel.ActualHeight));

                Vector visualSize = maxScreenPosition - startScreenPosition;

                var source = PresentationSource.FromVisual(this.mediaPanel);

                this.mediaPanel.RenderTransform = new MatrixTransform(
                    (SystemParameters.WorkArea.Width - 298) * source.CompositionTarget.TransformToDevice.M11 / visualSize.X, 0,
                    0, SystemParameters.WorkArea.Height * source.CompositionTarget.TransformToDevice.M22 / visualSize.Y,
                    relativeStartPosition.X, relativeStartPosition.Y);
            }
            else
            {
                // Leaving full screen clears the background and drops any scaling.
                this.mediaPanel.Background = new SolidColorBrush(Colors.Transparent);
                this.mediaPanel.RenderTransform = Transform.Identity;
            }
        }


        /// <summary>
        /// The flag is raised around the position change so a tick during it does not write the
        /// seek bar back.
        /// </summary>
        private void seekBar_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // needed as DragCompleted is not raised on normal clicking
            _isDraggingSeekbar = true;
            media.Position = TimeSpan.FromSeconds(seekBar.Value);
            _isDraggingSeekbar = false;
        }


        /// <summary>
        /// Shows the unmute button. Only a call from a control (non-null sender) saves the slider
        /// value and silences the media; from the slider handler the volume already follows the
        /// slider.
        /// </summary>
        private void MuteSound(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.MutedVisibility = Visibility.Collapsed;
                this.ViewModel.UnmutedVisibility = Visibility.Visible;
                if (sender != null)
                {
                    iOrigVolume = volumeControl.Value;
                    media.Volume = 0;
                }
            }
        }

        /// <summary>
        /// Shows the mute button; a call from a control restores the media volume from the slider.
        /// </summary>
        private void UnmuteSound(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.MutedVisibility = Visibility.Visible;
                this.ViewModel.UnmutedVisibility = Visibility.Collapsed;
                if (sender != null)
                {
                    media.Volume = volumeControl.Value;
                }
            }
        }


        /// <summary>
        /// The seek bar moves only when the whole-second position changes and no drag is active.
        /// </summary>
        private void MediaTimeline_CurrentTimeInvalidated(object sender, EventArgs e)
        {
            // here be the seekbar
            if (!_isDraggingSeekbar)
            {
                if (iCurrentTime != (int)media.Position.TotalSeconds)
                {
                    seekBar.Value = (int)media.Position.TotalSeconds;
                    iCurrentTime = (int)seekBar.Value;
                }
            }

            // here be the text
            if (Duration.Automatic != media.NaturalDuration)
            {
                TimeSpan totalTime = media.NaturalDuration.TimeSpan;
                TimeSpan currentTime = media.Position;
                DurationLabel.Text = string.Format("{0:00}:{1:00}", currentTime.Minutes, currentTime.Seconds);
                DurationLabel.Text += string.Format("/{0:00}:{1:00}", totalTime.Minutes, totalTime.Seconds);
            }
        }

        #region IPlugin implementation

        UIElement IPlugin.GetUIView()
        {
            return this;
        }

        string IPlugin.GetTitle()
        {
            return _localizationService.GetLocalizedResource("LearnView", "10.H_HubAreaTitle_2a");
        }

        /// <summary>
        /// Reading _parentPlugin.Value creates the lazy parent plugin if it does not exist yet, so
        /// its title can be used for the breadcrumb.
        /// </summary>
        NavItem IPlugin.GetParent()
        {
            if (_parentPlugin == null)
            {
                return null;
            }

            NavItem parent = new NavItem
            {
                ViewTitle = _parentPlugin.Value.GetTitle(),
                Parent = null,
                ParentPlugin = _parentPlugin,
            };

            return parent;
        }

        /// <summary>
        /// Always switches ViewSelectorIndex to 1; non-null data is cast with as, so data of
        /// another type leaves LearnTarget null while still marking an item open.
        /// </summary>
        public void SetData(object data)
        {
            _viewModel.ViewSelectorIndex = 1;
            if (data != null)
            {
                _viewModel.LearnTarget = data as LearnSelection;
                _viewModel.IsLearnItemOpen = true;
            }
        }

        public void NavigateToView()
        {
            //We're called from the menu so no need to give us any data
            _navigationManager.NavigateTo(this, null);
        }

        public ShellState RequestedSize { get { return ShellState.Small2; } }

        #endregion

        #region IPlugin implementation

        public string HubKey
        {
            get { return "02.00_MenuItem_6"; }
        }

        public string HelpFilePath
        {
            get { return string.Empty; }
        }

        public int HelpFileIndex
        {
            get { return 40300; }
        }

        public bool SwitchPluginOnCreateBreadcrumb
        {
            get { return true; }
        }

        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
            _parentPlugin = plugin;
        }

        #endregion

        #region Search Box

        /// <summary>
        /// Only the first added item is used. Equal main and sub IDs mean a top-level category;
        /// otherwise a sub-category is built from the sub ID as text and the filter value.
        /// </summary>
        private void SearchBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
            {
                return;
            }

            SearchItemModel item = (SearchItemModel)e.AddedItems[0];

            if (item.MainCategoryID == item.SubCategoryID)
            {
                _viewModel.SelectCategory(item.MainCategoryID);
            }
            else
            {
                _viewModel.SelectSubCategory(new MiteVel.Utilities.VCUtilities.LearnCategory()
                    {
                        CategoryId = item.SubCategoryID.ToString(),
                        CategoryName = item.CategoryFilterValue
                    });
            }
        }

        /// <summary>
        /// The scale factor is computed only while it is still 1 and the viewbox has a size, so in
        /// practice once.
        /// </summary>
        private void Learn_LayoutUpdated(object sender, EventArgs e)
        {
            //The reason for doing it this way is that its very easy to display a bad image
            //on our canvas when we're using very large images.  By scaling to the screen width
            //we can make sure we can keep things looking nice
            if (_viewModel.ViewBoxScaleFactor == 1 && _viewbox.ActualWidth != 0 && _viewbox.ActualHeight != 0)
            {
                // Average of the width and height ratios. Example: flow 1200x800 over a 400x400
                // viewbox gives (3 + 2) / 2 = 2.5; flow 2000x1600 gives 4.5, which the next line
                // caps at 4.
                _viewModel.ViewBoxScaleFactor = (_learnFlow.ActualWidth / _viewbox.ActualWidth + _learnFlow.ActualHeight / _viewbox.ActualHeight) / 2;

                _viewModel.ViewBoxScaleFactor = Math.Min(4, _viewModel.ViewBoxScaleFactor);
            }
        }

        /// <summary>
        /// With the media panel open, any navigation closes the media first; only Back then returns
        /// true. With the panel closed or not yet loaded it returns false.
        /// </summary>
        private bool CancelNavigateAway(object content, System.Windows.Navigation.NavigationMode mode)
        {
            if (mediaPanel != null && mediaPanel.Visibility == System.Windows.Visibility.Visible)
            {
                CloseMedia();

                if (mode == System.Windows.Navigation.NavigationMode.Back)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs after MEF has filled the imports, so _navigationManager is set before the hook is
        /// assigned to it.
        /// </summary>
        public void OnImportsSatisfied()
        {
            _navigationManager.QueryCancelNavigationDelegate = (content, mode) => this.CancelNavigateAway(content, mode);
        }
        #endregion

    }
}
