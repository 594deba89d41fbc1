/*
 * Holds the texts and widths that the embedded browser's surrounding controls bind to. Every
 * setter stores its value and raises PropertyChanged with its property's name, even when the value
 * is unchanged, so bound controls refresh on each assignment.
 */
using System.ComponentModel;

namespace EmbeddedWebBrowserPL.Model
{
    /// <summary>What the browser window shows around the page: its title, address, status and bar widths.</summary>
    public class EmbeddedWebBrowserModel : INotifyPropertyChanged
    {
        private string _title;
        private string _address;
        private string _status;
        /// <summary>
        /// The widths are plain doubles; the model neither checks nor constrains them.
        /// </summary>
        private double _addressBarWidth;
        private double _defaultButtonWidth;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged("Title"); }
        }

        public string Address
        {
            get { return _address; }
            set { _address = value; OnPropertyChanged("Address"); }
        }

        public string Status
        {
            get { return _status; }
            set { _status = value; OnPropertyChanged("Status"); }
        }

        public double AddressBarWidth
        {
            get { return _addressBarWidth; }
            set { _addressBarWidth = value; OnPropertyChanged("AddressBarWidth"); }
        }

        public double DefaultButtonWidth
        {
            get { return _defaultButtonWidth; }
            set { _defaultButtonWidth = value; OnPropertyChanged("DefaultButtonWidth"); }
        }

        private void OnPropertyChanged(string name)
        {
            // The handler is copied first, so a subscriber removed on another thread between the
            // null check and the call can't make it null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
