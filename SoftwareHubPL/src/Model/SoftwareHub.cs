/*
 * Declares a model type exposing only a property-change notification event.
 */
using System.ComponentModel;

namespace SoftwareHubPL.Model
{
    internal class SoftwareHub : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
