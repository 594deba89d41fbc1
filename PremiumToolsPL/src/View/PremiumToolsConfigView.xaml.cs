/*
 * Gives the premium tools' licence settings page to the configuration window through IConfig. The
 * window gets the control itself from GetConfigView, and restore and cancel do nothing here.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using MiteVelToolkit.Configuration;
using PremiumToolsPL.ViewModel;

namespace PremiumToolsPL.View
{
    /// <summary>The settings page of the premium tools' licence: PremiumToolsConfigViewModel activates it.</summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ConfigExport("01.5.10_SubMenuOption_1", "01.5.10_SubMenuOption_1", "PremiumTools", 90, "", "")]
    public partial class PremiumToolsConfigView : UserControl, IConfig
    {
        public PremiumToolsConfigView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This import has a setter only: MEF hands in the view model, and it becomes the
        /// DataContext, with nothing reading it back.
        /// </summary>
        [Import]
        private PremiumToolsConfigViewModel ViewModel
        {
            set { DataContext = value; }
        }

        public Window ParentWindow { get; set; }

        public bool RequiresAdminPrivileges
        {
            get { return false; }
        }

        public string HelpFilePath
        {
            get { return null; }
        }

        /// <summary>
        /// 60403 is the same index that the premium tools page and the program optimizer page give.
        /// </summary>
        public int HelpFileIndex
        {
            get { return 60403; }
        }

        public UIElement GetConfigView()
        {
            return this;
        }

        /// <summary>Activation happens at once on its button; there is nothing to save.</summary>
        public void SaveConfigView(Window configurationWindow)
        {
        }

        public void RestoreConfigView()
        {
        }

        public void Cancel()
        {
        }
    }
}
