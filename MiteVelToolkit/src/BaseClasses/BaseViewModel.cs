using System.Collections.Generic;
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

        /// <summary>Stores the value and, when it differs from the field's, tells the bindings.</summary>
        protected void Set<T>(string propertyName, ref T field, T value)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                OnPropertyChanged(propertyName);
            }
        }

        /// <summary>Has WPF ask the commands again whether they can run.</summary>
        protected void OnRefreshCommandsRequested()
        {
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }
    }
}
