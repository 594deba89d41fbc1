/*
 * Holds one bindable height value and raises PropertyChanged on every set, even when the value
 * does not change.
 */
namespace ContactAndSupportPL.ViewModel
{
    using System.ComponentModel;

    class PELVOVANManualViewModel : INotifyPropertyChanged
    {
        private double _dGridHeight;

        public double dGridHeight 
        {
            get
            {
                return _dGridHeight;
            }
            set
            {
                _dGridHeight = value;
                OnPropertyChanged("dGridHeight");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string Name)
        {
            // The handler is copied to a local, so an unsubscribe between the null check and the
            // call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = this.PropertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(Name));
            }
        }


    }
}
