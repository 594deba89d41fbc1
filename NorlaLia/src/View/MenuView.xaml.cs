/*
 * Menu view whose DataContext is the MenuViewModel that MEF injects. The setter stores the model
 * and binds it in one step, and the getter returns that same instance.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using NorlaLia.ViewModel;

namespace NorlaLia.View
{
    /// <summary>
    /// Interaction logic for MenuView.xaml
    /// </summary>
    [Export]
    public partial class MenuView : UserControl
    {
        private MenuViewModel _viewModel;

        public MenuView()
        {
            InitializeComponent();
        }

        [Import]
        public MenuViewModel ViewModel
        {
            get
            {
                return this._viewModel;
            }
            set
            {
                this._viewModel = value;
                this.DataContext = this._viewModel;
            }
        }
    }
}
