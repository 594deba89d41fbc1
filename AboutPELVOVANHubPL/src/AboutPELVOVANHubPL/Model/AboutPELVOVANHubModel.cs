/*
 * Model type that only declares a PropertyChanged event.
 */
using System.ComponentModel;

namespace AboutPELVOVANHubPL.Model
{
    class AboutPELVOVANHubModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
