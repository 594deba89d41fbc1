/*
 * Shows one link to a hub plug-in found by key among the navigation manager's hub plug-ins.
 * SetTroubleShooterLink must run before a click: it resolves the plug-in into _troubleshooter,
 * sets the link's localized text and hides the link when no such hub exists.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using MiteVelToolkit;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Plugins;

namespace TerraPL.Controls
{
    /// <summary>
    /// The quick links: a link to the troubleshooter hub (the Solve plug-in's page), shown when
    /// that hub is loaded.
    /// </summary>
    [Export(typeof(IQuickLinkControl))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class QuickLinkControl : UserControl, IQuickLinkControl
    {
        private const string TroubleshooterHubKey = "02.00_MenuItem_7";
        private Lazy<IPlugin, IPluginMetadata> _troubleshooter;

        public QuickLinkControl()
        {
            InitializeComponent();
        }

        public void SetTroubleShooterLink()
        {
            var navigation = ApplicationService.GetInstanceOf<INavigationManager>();
            var hubs = navigation != null ? navigation.GetHubPlugins() : null;
            // If there is no navigation manager, no hub dictionary or no entry for the key, the
            // field stays null and the link is collapsed below.
            _troubleshooter = hubs != null && hubs.ContainsKey(TroubleshooterHubKey) ? hubs[TroubleshooterHubKey] : null;
            var localization = ApplicationService.GetInstanceOf<ILocalizationService>();
            // Without a localization service, the raw key is shown as the link's text.
            TroubleshooterLink.Content = localization != null ? localization.GetLocalizedResource<string>(null, TroubleshooterHubKey) : TroubleshooterHubKey;
            TroubleshooterLink.Visibility = _troubleshooter != null ? Visibility.Visible : Visibility.Collapsed;
        }

        private void TroubleshooterLink_Click(object sender, RoutedEventArgs e)
        {
            ApplicationService.GetInstanceOf<INavigationManager>().NavigateTo(_troubleshooter, null);
        }
    }
}
