/*
 * Empty model class that declares PropertyChanged; nothing in it raises the event.
 */
using ContactAndSupportAPI;
using System.ComponentModel;

namespace ContactAndSupportPL.Model
{
    class ContactAndSupportHubModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
