/*
 * MEF-exported control: composition injects the view model through a private setter, which also
 * binds it as DataContext, and RefreshLiveTiles forwards to that view model.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace NorlaLia.View
{
    /// <summary>
    /// Interaction logic for LiveTilesView.xaml
    /// </summary>
    [Export]
    public partial class LiveTilesView : UserControl
    {
        NorlaLia.ViewModel.LiveTilesViewModel _viewModel;
        public LiveTilesView()
        {
            InitializeComponent();
        }

        [Import]
        private ViewModel.LiveTilesViewModel ViewModel
        {
            set
            {
                _viewModel = value;
                this.DataContext = _viewModel;
            }
        }

        /// <summary>
        /// Needs composition to have run first, because _viewModel stays null until the import
        /// setter is called.
        /// </summary>
        public void RefreshLiveTiles()
        {
            _viewModel.RefreshLiveTiles();
        }
    }
}
