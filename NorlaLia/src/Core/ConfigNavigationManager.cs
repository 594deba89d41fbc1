/*
 * Shared MEF part that shows configuration views inside a navigation host control and drives the
 * imported configuration plugins. The importing constructor takes the host page's view and
 * registers itself with that page. NavigateToConfig asks a plugin for its view. NavigateToView
 * appends the view to a static list, makes it the host's content and raises
 * ConfigMenuItemSwapEvent. SaveConfig, RestoreConfig and Cancel forward to every imported plugin
 * in turn.
 */
using System;
using System.Windows.Controls;
using MiteVelToolkit.Configuration;
using NorlaLia.Core;
using System.Windows;
using MiteVelToolkit.App;
using MiteVelToolkit.Logger;
using System.ComponentModel.Composition;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.ReflectionModel;
using System.Collections.Generic;

namespace NorlaLia.Core
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ConfigNavigationManager : IConfigNavigationManager
    {

        #region Constants

        public class ConfigChangeEventArgs
        {
            public string MenuTitle
            {
                get; set;
            }

            public UIElement View
            {
                get; set;
            }
        }

        public delegate void ConfigChangeDelegate(ConfigChangeEventArgs changeEventArgs);

        #endregion

        #region Private Member

        private readonly UserControl _navigationWindow;
        /// <summary>
        /// Static, so all instances share one list, and SetConfigViewList replaces it for all of
        /// them. Each navigation appends, so a view shown twice is listed twice.
        /// </summary>
        private static ObservableCollection<UIElement> _configViewList = new ObservableCollection<UIElement>();

        #endregion

        #region Composition

        [ImportMany(AllowRecomposition = true)]
        public IEnumerable<Lazy<IConfig, IConfigMetadata>> ConfigPlugins;
        private IConfig _currentPluginConfig;

        [Import]
        private ILogger _logger;

        [ImportingConstructor]
        public ConfigNavigationManager(IConfigNavigationPage navigationPage)
        {
            // The page's view must be a UserControl, or this cast throws inside the importing
            // constructor.
            _navigationWindow = (UserControl)navigationPage.GetView();
            navigationPage.SetConfigNavigationManager(this);
        }

        #endregion

        #region Methods

        public Window ConfigurationWindow { get; set; }

        public void SetConfigViewList(ObservableCollection<UIElement> list)
        {
            _configViewList = list;
        }

        public ObservableCollection<UIElement> GetConfigViewList()
        {
            return _configViewList;
        }

        public  UIElement GetView()
        {
            return _navigationWindow;
        }

        public IConfig GetCurrentPluginConfig()
        {
            return _currentPluginConfig;
        }

        public void NavigateToConfig(string menuTitle, Lazy<IConfig> config)
        {
            try
            {
                // GetConfigView runs before the plugin becomes current. If creating the plugin or
                // its view throws, the error is logged and the previous plugin stays current.
                NavigateToView(menuTitle, config.Value.GetConfigView());
                _currentPluginConfig = config.Value;
                // Receives whatever ConfigurationWindow holds at this moment, which is null if it
                // has not been set yet.
                _currentPluginConfig.ParentWindow = ConfigurationWindow;
            }
            catch (Exception e)
            {
                _logger.Log("Failed to get config instance", Category.Debug, Priority.High);
                _logger.Log(e.Message, Category.Debug, Priority.High);
            }
        }

        public void NavigateToView(string menuTitle, UIElement view)
        {
            _configViewList.Add(view);

            _navigationWindow.Content = view;

            if (ConfigMenuItemSwapEvent != null)
            {
                ConfigChangeEventArgs changeEventArgs = new ConfigChangeEventArgs()
                {
                    MenuTitle = menuTitle,
                    View = view
                };
                ConfigMenuItemSwapEvent(changeEventArgs);
            }
        }

        public event ConfigChangeDelegate ConfigMenuItemSwapEvent;

        public void SaveConfig()
        {
            foreach (var item in ConfigPlugins)
            {
                // Reading Value creates each lazy plugin on first access, so saving instantiates
                // every imported plugin, not only those navigated to.
                item.Value.SaveConfigView(ConfigurationWindow);
            }
        }

        public void RestoreConfig()
        {
            foreach (var item in ConfigPlugins)
            {
                item.Value.RestoreConfigView();
            }
        }

        public void Cancel()
        {
            foreach (var item in ConfigPlugins)
            {
                item.Value.Cancel();
            }
        }
        #endregion

    }
}
