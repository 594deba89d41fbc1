/*
 * Tracks the download progress of one item and keeps derived figures in step. Setting the amount,
 * size or speed recomputes the remaining-time text, and setting the amount or size also recomputes
 * the completion fraction, all before the property change is raised. OnDownloadStatusChanged is
 * raised only from the time calculation, so progress events reach listeners only while the speed
 * is not zero. The remaining-time text is prefixed with a localized string looked up through the
 * localization service.
 */
using System;
using System.ComponentModel.Composition;
using MiteVelToolkit.App;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Localization;

namespace ManageMyUpdateAPI
{
    public class UpdateStatus:BaseViewModel
    {
        public const string PLUGIN_NAME = "ManageMyUpdateBL";
        /// <summary>
        /// The initializer fetches the service at construction, and CalculateTimeRemain fetches it
        /// again if the field is null.
        /// </summary>
        [Import]
        private ILocalizationService _localize = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();

        #region Properties

        public event UpdateAPI.DownloadProgressChangedEventHandler OnDownloadStatusChanged;
   
        private double _downloadAmount;
        private double _downloadSize;
        private double _downloadSpeed;
        private double _downloadPercentage;
        private string _timeRemain;
        private SoftwareUpdateState _state;
        private SoftwareUpdateState _prevState;
        
        public string TimeRemain
        {
            get { return _timeRemain; }
            set
            {
                _timeRemain = value;
                OnPropertyChanged("TimeRemain");
            }
        }
        public double DownloadPercentage
        {
            get { return _downloadPercentage; }
            set
            {
                _downloadPercentage = value;
                OnPropertyChanged("DownloadPercentage");
            }
        }

        public double DownloadAmount
        {
            get { return _downloadAmount; }
            set
            {
                _downloadAmount = value;
                this.CalculateTimeRemain();
                this.CalculatePercentage();
                OnPropertyChanged("DownloadAmount");
            }
        }
        public double DownloadSize
        {
            get { return _downloadSize; }
            set
            {
                // Values of zero or less are dropped, so once a positive size is set it never
                // returns to zero.
                if (value > 0)
                {
                    _downloadSize = value;
                    this.CalculateTimeRemain();
                    this.CalculatePercentage();
                    OnPropertyChanged("DownloadSize");
                }
            }
        }

        public double DownloadSpeed
        {
            get { return _downloadSpeed; }
            set
            {
                _downloadSpeed = value;
                this.CalculateTimeRemain();
                OnPropertyChanged("DownloadSpeed");
            }
        }

        public SoftwareUpdateState State
        {
            get { return _state; }
            set
            {
                _state = value;
                OnPropertyChanged("State");
            }
        }

        public SoftwareUpdateState PreviouState
        {
            get { return _prevState; }
            set
            {
                _prevState = value;
                OnPropertyChanged("PreviouState");
            }
        }

        #endregion

        #region Constructors

        public UpdateStatus()
        {
            this.DownloadAmount = 0;
            this.DownloadSize = 0;
            this.DownloadSpeed = 0;
            // Sets the field directly, so no State notification is raised. The DownloadSize = 0
            // above is ignored by its setter and leaves the size at 0.
            this._state = SoftwareUpdateState.Available;
        }
        #endregion

        #region Methods
        private void CalculateTimeRemain()
        {
            TimeSpan span = new TimeSpan();
            // With zero speed nothing is recalculated or raised, and TimeRemain keeps its last
            // text.
            if (this.DownloadSpeed != 0)
            {
                if (this._localize == null)
                {
                    this._localize = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
                }
                string localizedResource = this._localize.GetLocalizedResource<string>(PLUGIN_NAME, "RemainingTime");
                if (this.DownloadSpeed != 0)
                {
                    // Treats speed as units per second in the unit of the sizes: size 1000, amount
                    // 400 and speed 50 give 12 seconds, shown as 00:00:12. Because hh holds hours
                    // within a day, 90000 seconds also shows as 01:00:00.
                    span = TimeSpan.FromSeconds((this.DownloadSize - this.DownloadAmount) / this.DownloadSpeed);
                }
                this.TimeRemain = localizedResource + " " + string.Format(@"{0:hh\:mm\:ss}", span);
                SentStatusChangedEvent2UI();
            }
        }

        private void SentStatusChangedEvent2UI()
        {
            if (this.OnDownloadStatusChanged != null)
            {
                var arg = new UpdateAPI.ProcessChangedEventArgs()
                {
                    downloadSpeed = this.DownloadSpeed,
                    downloadedSize = this.DownloadAmount,
                    totalDownloadSize = this.DownloadSize
                };
                this.OnDownloadStatusChanged(this, arg);
            }
        }

        private void CalculatePercentage()
        {
            if (this.DownloadSize != 0)
            {
                // A fraction, not a percentage: 400 of 1000 gives 0.4. While the size is still
                // zero, the old value is kept.
                this.DownloadPercentage = this.DownloadAmount / this.DownloadSize;
            }
        }
        #endregion
    }
}
