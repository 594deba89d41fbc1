/*
 * Creating the shell window starts the HTTP listeners through its view model; closing it stops
 * them and ends the process.
 */
namespace VCWebServer.View
{
    using System;
    using System.ComponentModel.Composition;
    using VCWebServer.ViewModel;
    using MiteVelToolkit.App;
	
	[Export]
    public partial class MainWindow
    {
        private MainWindowViewModel _viewModel;

        public MainWindow()
        {
            this.InitializeComponent();
            // Stored before the listeners start, so shared code has the UI thread's dispatcher
            // from the beginning.
            AppCore.UIDispatcher = this.Dispatcher;

            _viewModel = new MainWindowViewModel();
            _viewModel.StartWebServer();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _viewModel.StopWebServer();

            // Ends the process outright, including the background halt-watcher thread.
            Environment.Exit(0);
        }
    }
}
