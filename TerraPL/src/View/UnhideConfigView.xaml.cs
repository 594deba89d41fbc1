/*
 * A configuration page that MEF shares as a single instance. The container fills the imported
 * ViewModel property, whose setter links the view model back to this view and makes it the data
 * context. Through IConfig the control hands out itself as the view. Save, restore and cancel do
 * nothing, there is no help file path, and no admin rights are required.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using MiteVelToolkit.Configuration;
using TerraPL.ViewModel;

namespace TerraPL.View
{
    [ConfigExport("17.00_Title_1", "17.00_Title_1", "Terra", 9, "", "")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class UnhideConfigView : UserControl, IConfig
    {
        private UnhideConfigViewModel _viewModel;
        /// <summary>
        /// MEF sets this after construction; a null value would throw when ConfigView is assigned.
        /// </summary>
        [Import()]
        public UnhideConfigViewModel ViewModel
        {
            set
            {
                _viewModel = value;
                _viewModel.ConfigView = this;
                DataContext = value;
            }
            get
            {
                return _viewModel;
            }
        }

        public UnhideConfigView()
        {
            InitializeComponent();
        }
        #region IConfig Members

        public UIElement GetConfigView()
        {
            // The page shown is this control itself.
            return (UIElement)this;
        }

        public void SaveConfigView(Window configurationWindow)
        {
        }

        public void RestoreConfigView()
        {
        }


        public void Cancel()
        {
        }

        public string HelpFilePath
        {
            get { return null; }
        }

        public int HelpFileIndex
        {
            get { return 10212; }
        }

        public bool RequiresAdminPrivileges
        {
            get { return false; }
        }

        #endregion

        /// <summary>
        /// The parent window
        /// </summary>
        public Window ParentWindow { get; set; }
    }
}
