using System.ComponentModel;

namespace MiteVelToolkit.BaseClasses
{
    /// <summary>
    /// The base of the view models: raises PropertyChanged for the bindings of the views.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The dispatcher of the program's UI thread, for work that must run on it.</summary>
        protected System.Windows.Threading.Dispatcher UIDispatcher
        {
            get { return App.AppCore.AppCore.UIDispatcher; }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>Stores value in field and tells the bindings of propertyName.</summary>
        protected void Set<T>(string propertyName, ref T field, T value)
        {
            field = value;
            OnPropertyChanged(propertyName);
        }
    }
}
