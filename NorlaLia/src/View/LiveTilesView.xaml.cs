/*
 * Hosts the live-tiles view, bound to a view model that MEF supplies through a setter-only import.
 * RefreshLiveTiles forwards to that view model, so the import must be done before it is called.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using NorlaLia.ViewModel;

namespace NorlaLia.View
{
    /// <summary>
    /// Interaction logic for LiveTilesView.xaml
    /// </summary>
    [Export]
    public partial class LiveTilesView : UserControl
    {
        private LiveTilesViewModel _viewModel;

        public LiveTilesView()
        {
            InitializeComponent();
        }

        [Import]
        LiveTilesViewModel ViewModel
        {
            set
            {
                _viewModel = value;
                this.DataContext = _viewModel;
            }
        }

        public void RefreshLiveTiles()
        {
            _viewModel.RefreshLiveTiles();
        }
    }
}
