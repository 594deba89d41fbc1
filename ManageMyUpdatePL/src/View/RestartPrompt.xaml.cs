using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.Localization;
using MiteVelToolkit.PubSub;
using MiteVelToolkit.App;
using ManageMyUpdateAPI;

namespace ManageMyUpdatePL.View
{
    /// <summary>
    /// Interaction logic for RestartPrompt.xaml
    /// </summary>
    public partial class RestartPrompt : Window
    {

        #region public properties

        /// <summary>
        /// To pass RebootSystem or ShutdownSystem as Parameter
        /// </summary>
        public RestartShutDown Args { get; set; }

        #endregion

        #region private fields
        /// <summary>
        /// Backing value for the UI text, set only from the constructor argument; the public Args
        /// property is separate and not read here.
        /// </summary>
        private RestartShutDown _args;
        /// <summary>
        /// Must be non-null: GetL10nResource calls it without a check.
        /// </summary>
        private ILocalizationService _localizationService;
        #endregion

        #region constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public RestartPrompt(RestartShutDown args, ILocalizationService localizationService)
        {
            InitializeComponent();
            _args = args;
            _localizationService = localizationService;
            // Runs after InitializeComponent so the named text blocks exist.
            SetUIBasedOnRestartOrShutDown();

        }

        /// <summary>
        /// Method to set text based on whether AutoUpdate prompt it Restart or ShutDown
        /// </summary>
        void SetUIBasedOnRestartOrShutDown()
        {
           
            // Only the shutdown case overrides text; for a restart the XAML defaults stay in
            // place.
            if (_args == RestartShutDown.ShutdownSystem)
            {
                txtHeader.Text = GetL10nResource("10.11a_Heading_1");
                txtDescription.Text = GetL10nResource("10.11a_Message_2");
                BtnTextRestartNow.Text = GetL10nResource("10.11a_Button_3");
                BtnTextRestartLater.Text = GetL10nResource("10.11a_Button_4");
            }
          
        }
        #endregion

        #region private methods

        /// <summary>
        /// event handler for Restart Now button click
        /// </summary>
        private void BtnRestartNow_Click(object sender, RoutedEventArgs e)
        {

            // Setting DialogResult closes a modal window and returns true from ShowDialog; the
            // later button has no handler here.
            this.DialogResult = true;
        }
        /// <summary>
        /// function to get L10n text
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private string GetL10nResource(string key)
        {   
            // Unlike the hub tile, this uses the literal resource file name "ManageMyUpdate"
            // rather than the shared constant.
            object ret = _localizationService.GetLocalizedResource("ManageMyUpdate", key) ?? String.Format("[{0}]", key);
              return ret.ToString();   
        }
        #endregion

    }
}
