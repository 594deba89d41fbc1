/*
 * MEF-exported menu control; the imported MenuViewModel becomes its DataContext and is also
 * exposed through the public property.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using MiteVelToolkit.Interfaces.Models;
using NorlaLia.Models;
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
        /// <summary>
        /// Each assignment replaces the DataContext, so setting the property again rebinds the
        /// whole view.
        /// </summary>
        [Import]
        public MenuViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
            set
            {
                _viewModel = value;
                DataContext = _viewModel;
            }
        }


    }

}
