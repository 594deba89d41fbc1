/*
 * Holds four self-heal update flags; the two auto-install flags raise PropertyChanged for data
 * binding, while the other two change silently, and Equals compares all four.
 */
using System.ComponentModel;

namespace SelfHealAPI
{
	public class SelfHealConfigSettings : INotifyPropertyChanged
    {
		private bool _autoInstallUpdates;
		public bool AutoInstallUpdates
		{
            get { return this._autoInstallUpdates; }
            set 
            { 
				// Whatever value is assigned, the critical-only flag is then cleared, so its
				// PropertyChanged fires before this property's own.
				this._autoInstallUpdates = value;
				if (_autoInstallUpdates)
					AutoInstallOnlyCriticalUpdates = false;
				else if (!_autoInstallUpdates)
					AutoInstallOnlyCriticalUpdates = false;

                // The null check skips raising the event when nothing has subscribed.
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("AutoInstallUpdates"));
            }
		}

		private bool _autoInstallOnlyCriticalUpdates;
		public bool AutoInstallOnlyCriticalUpdates
		{
			get { return this._autoInstallOnlyCriticalUpdates; }
			set
			{
				this._autoInstallOnlyCriticalUpdates = value;

				if (this.PropertyChanged != null)
					this.PropertyChanged(this, new PropertyChangedEventArgs("AutoInstallOnlyCriticalUpdates"));
			}
		}

		private bool _MiteVelUpdates;
		public bool MiteVelUpdates
		{
			get { return this._MiteVelUpdates; }
			// Unlike the two auto-install flags, this setter raises no change notification.
			set { _MiteVelUpdates = value; }
		}

		private bool _EnableSelfUpdate;
		public bool EnableSelfUpdate
		{
			get { return this._EnableSelfUpdate; }
			set { _EnableSelfUpdate = value; }
		}

		/// <summary>
		/// An overload rather than an override of object.Equals; passing null throws
		/// NullReferenceException.
		/// </summary>
		public bool Equals(SelfHealConfigSettings settings)
		{
			return settings.AutoInstallUpdates == this.AutoInstallUpdates &&
				   settings.AutoInstallOnlyCriticalUpdates == this.AutoInstallOnlyCriticalUpdates &&
				   settings.MiteVelUpdates == this.MiteVelUpdates &&
					settings.EnableSelfUpdate == this.EnableSelfUpdate;
		}

		public event PropertyChangedEventHandler PropertyChanged;
    }
}
