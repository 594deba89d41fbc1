using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ServiceModel;
using MiteVelToolkit.BaseClasses;

namespace MiteVelToolkit.ProgressBar
{
    /// <summary>
    /// The state of the shell's progress bar, which the plug-ins of the shell set directly and
    /// the other processes set through IProgressDataContract.
    /// </summary>
    public interface IProgressData : INotifyPropertyChanged
    {
        string Title { get; set; }
        string Description { get; set; }
        string ToolBranding { get; set; }
        int Progress { get; set; }
        bool IsIndeterminateProgress { get; set; }
        bool IsVisible { get; set; }
        bool EnableCancelButton { get; set; }

        /// <summary>Raised when the user cancels from the shell; the running task stops.</summary>
        event System.EventHandler CancelRequested;

        /// <summary>True while one-click care owns the progress bar.</summary>
        bool InOCC { get; set; }
    }

    /// <summary>Called by the shell when the user presses the progress bar's cancel button.</summary>
    public interface IProgressDataCallback
    {
        void OnCancel();
    }

    /// <summary>The progress bar as another process of the suite sets it.</summary>
    [ServiceContract]
    public interface IProgressDataContract
    {
        [OperationContract]
        void SetProgress(string title, string description, int progress, bool isIndeterminateProgress, bool isVisible, bool enableCancelButton);

        [OperationContract]
        bool IsCancelRequested();
    }

    /// <summary>
    /// The one progress bar of the shell: a shared export, and the instance its WCF host serves.
    /// </summary>
    [Export(typeof(IProgressData))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ProgressData : BaseViewModel, IProgressData, IProgressDataCallback, IProgressDataContract
    {
        private string _title;
        private string _description;
        private string _toolBranding;
        private int _progress;
        private bool _isIndeterminateProgress;
        private bool _isVisible;
        private bool _enableCancelButton;
        private bool _cancelRequested;
        private bool _inOCC;

        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged("Title"); }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; OnPropertyChanged("Description"); }
        }

        public string ToolBranding
        {
            get { return _toolBranding; }
            set { _toolBranding = value; OnPropertyChanged("ToolBranding"); }
        }

        public int Progress
        {
            get { return _progress; }
            set { _progress = value; OnPropertyChanged("Progress"); }
        }

        public bool IsIndeterminateProgress
        {
            get { return _isIndeterminateProgress; }
            set { _isIndeterminateProgress = value; OnPropertyChanged("IsIndeterminateProgress"); }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; OnPropertyChanged("IsVisible"); }
        }

        public bool EnableCancelButton
        {
            get { return _enableCancelButton; }
            set { _enableCancelButton = value; OnPropertyChanged("EnableCancelButton"); }
        }

        public event System.EventHandler CancelRequested;

        public bool InOCC
        {
            get { return _inOCC; }
            set { _inOCC = value; OnPropertyChanged("InOCC"); }
        }

        public void OnCancel()
        {
            _cancelRequested = true;
            var handler = CancelRequested;
            if (handler != null)
            {
                handler(this, System.EventArgs.Empty);
            }
        }

        public void SetProgress(string title, string description, int progress, bool isIndeterminateProgress, bool isVisible, bool enableCancelButton)
        {
            if (isVisible && !IsVisible)
            {
                _cancelRequested = false;
            }
            Title = title;
            Description = description;
            Progress = progress;
            IsIndeterminateProgress = isIndeterminateProgress;
            EnableCancelButton = enableCancelButton;
            IsVisible = isVisible;
        }

        public bool IsCancelRequested()
        {
            return _cancelRequested;
        }
    }
}
