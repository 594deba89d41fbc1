using System.ComponentModel;

namespace MiteVelToolkit.BaseClasses
{
    /// <summary>
    /// The base of the view models: raises PropertyChanged for the bindings of the views.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
