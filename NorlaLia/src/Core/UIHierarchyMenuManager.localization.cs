/*
 * Builds the main menu from the plugins that MEF finds, with one MenuMember for each plugin not
 * already shown. Once imports are satisfied, plugins are sorted by UIPriority and checked against
 * the collection passed to SetMenuMemberCollection. Each new entry is then inserted at its sorted
 * position on the UI dispatcher. Plugins with no display-name key are also registered with the
 * navigation manager as hub plugins.
 */
using MiteVelToolkit;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Plugins;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using NorlaLia.Model;
using System.Linq;
using System;
using System.Windows;
using System.Windows.Threading;
using System.ComponentModel.Composition;
using MiteVelToolkit.Logger;

namespace NorlaLia.Core
{
    /// <summary>
    /// Shared creation gives every importer the same instance, and so the same target collection.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class UIHierarchyMenuManager : IPartImportsSatisfiedNotification
    {
        [ImportingConstructor]
        public UIHierarchyMenuManager(ILocalizationService localizationService)
        {
            _localizationService = localizationService;
        }

        /// <summary>
        /// If the menu is built again after recomposition, the duplicate filter in
        /// GenerateMenuMembers skips entries already present.
        /// </summary>
        [ImportMany(AllowRecomposition = true)]
        public IEnumerable<Lazy<IPlugin, IPluginMetadata>> Plugins;
        [Import]
        private ILogger _logger;

        private ObservableCollection<MenuMember> _menuItems;

        [Import(typeof(INavigationManager))]
        private INavigationManager _nav;

        private ILocalizationService _localizationService;

        /// <summary>
        /// Gets called when all imports for this object have been satisfied
        /// Is when the Plugins is not null so we can author our menus
        /// </summary>
        public void OnImportsSatisfied()
        {
            // The empty-string event only satisfies the handler signature; AddLocalizedMenuItems
            // never reads it.
            AddLocalizedMenuItems(this, new LocalizationCompositionEvent(""));
        }


        /// <summary>
        /// Adds the localized menu items.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void AddLocalizedMenuItems(object sender, LocalizationCompositionEvent e)
        {
            // Without a UI dispatcher the entries could not be marshalled onto the UI thread, so
            // nothing is built.
            if (MiteVelToolkit.App.AppCore.AppCore.UIDispatcher == null)
                return;

            // Arrange the menu entries in the normal way by Plugin.Metadata.UIPriority
            try
            {
                GenerateMenuMembers(Plugins.OrderBy(p => p.Metadata.UIPriority).ToList());
            }
            catch (Exception ex)
            {
                // Any failure stops the build and is logged; entries already added stay in the
                // collection.
                _logger.Log(ex.Message, Category.Exception, Priority.High);
            }
        }

        /// <summary>
        /// Sets the menu member collection reference that will house our menus.
        /// </summary>
        /// <param name="menuItems">The menu items.</param>
        public void SetMenuMemberCollection(ref ObservableCollection<MenuMember> menuItems)
        {
            // Only the reference is stored, and items go straight into the caller's collection, so
            // this must be called before the menu is built.
            this._menuItems = menuItems;
        }

        /// <summary>
        /// Generates the menu members.
        /// </summary>
        /// <param name="sortedPlugins">The sorted plugins.</param>
        private void GenerateMenuMembers(List<Lazy<IPlugin, IPluginMetadata>> sortedPlugins)
        {
            // A plugin counts as new when no existing item matches it on all three of category
            // key, display-name key and plugin name.
            Lazy<IPlugin, IPluginMetadata>[] newMenuItems =
                sortedPlugins.Where(p => _menuItems.Count(
                        m => m.MenuEntry.DisplayKey == p.Metadata.CategoryKey && 
                        m.DescriptionEntry.DisplayKey == p.Metadata.DisplayNameKey &&
                        m.MenuEntry.PluginName == p.Metadata.PluginName
                    ) == 0).ToArray();


            // The query is lazy, so CreateMenuMember runs on this thread inside the loop below.
            // The index is the plugin's place in the full sorted list, not among the new plugins.
            var menuItems = from m in newMenuItems
                            select new { menuItem = CreateMenuMember(m), index = sortedPlugins.IndexOf(m) };

            foreach (var menuItem1 in menuItems)
            {
                Action act = () =>
                {
                    AddMenuItem(menuItem1.index, menuItem1.menuItem);
                };

                // Invoke is synchronous, so each item is added before the next one is created.
                MiteVelToolkit.App.AppCore.AppCore.UIDispatcher.Invoke(act, DispatcherPriority.DataBind, new object[0]);
            }
        }

        private void AddMenuItem(int index, MenuMember menuMember)
        {
            // An index past the end appends: with 2 items shown, the plugin at sorted index 3 goes
            // last.
            if (index >= _menuItems.Count)
                _menuItems.Add(menuMember);
            else
                _menuItems.Insert(index, menuMember);
        }

        private MenuMember CreateMenuMember(Lazy<IPlugin, IPluginMetadata> plugin)
        {
            MenuMember menuMember = new MenuMember {
                MenuEntry = new MenuLocalizationEntity { DisplayKey = plugin.Metadata.CategoryKey, PluginName=plugin.Metadata.PluginName},
                DescriptionEntry = new MenuLocalizationEntity {
                    DisplayKey = plugin.Metadata.DisplayNameKey,
                    PluginName = plugin.Metadata.PluginName,
                    CountryFilter = plugin.Metadata.CountryFilter,
                    AppendStringKey = plugin.Metadata.AppendString
                },
                Plugin = plugin,
                NavigationManager = _nav
            };
            
            // Do not create submenu for plugins belonging to a hub
            if (plugin.Metadata.DisplayNameKey == null)
            {
                // A hub plugin is still returned as a menu entry, and is also registered under its
                // category key.
                _nav.AddHubPlugin(plugin.Metadata.CategoryKey, plugin);
            }

            return menuMember;
        }
    }
}
