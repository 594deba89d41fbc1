/*
 * Shows a modal yes/no prompt whose buttons report true or false through DialogResult; on OS
 * version 6.2 or later it swaps the prompt text for a localized message.
 */
using System;
using System.Windows;
using MiteVelToolkit.App.AppCore;
using MiteVelToolkit.Localization;
using System.ComponentModel.Composition;

namespace AdvancedToolsPL.View
{
    /// <summary>
    /// Interaction logic for YesNoDialog.xaml
    /// </summary>
    public partial class YesNoDialog : Window
    {
        [Import]
        private ILocalizationService _localizationService;

        public YesNoDialog()
        {
            InitializeComponent();
            Version os = System.Environment.OSVersion.Version;
            Version win8 = new Version("6.2");
            // Versions compare component by component, so 10.0 passes while 6.1 keeps the prompt
            // text set in XAML.
            if (os >= win8)
            {
                // MEF fills imports only after construction, so the service is fetched from the
                // application locator here.
                if(null == _localizationService)
                {
                    _localizationService = ApplicationService.GetInstanceOf<ILocalizationService>();
                }
                RestartPrompt.Text =_localizationService.GetLocalizedResource("", "08.30_Message_1_win8");
            }
        }
        void YesClick(object sender, RoutedEventArgs e)
        {
            // ShowDialog returns this value to the caller.
            this.DialogResult = true;
            this.Close();
        }

        void NoClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
