/*
 * Builds the configuration menu from the imported configuration plugins. SetMenuItems supplies the
 * menu collection and runs OnImportsSatisfied. That method orders the plugins by UIPriority and
 * drops those already present or hidden by their show condition. It then adds each remaining
 * plugin on the UI dispatcher, either as a new top-level entry or as a sub-item under the entry
 * whose title equals its category. ResetSelectionStates makes the changed top-level entry the only
 * selected one.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using MiteVelToolkit.Configuration;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.ReflectionModel;
using System.Collections.ObjectModel;
using NorlaLia.Model;
using System.Collections.Generic;
using MiteVelToolkit.App;
using System.Windows.Threading;
using MiteVelToolkit.Localization;
using System.ComponentModel;
using System.Linq;

namespace NorlaLia.Core
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ConfigurationMenuManager : IPartImportsSatisfiedNotification
    {

        [Import]
        private ConfigNavigationManager _cfgNavMgr;

        [Import]
        private IConfigManager _cfgManager;

        [Import]
        private ILocalizationService _localizationService;

        /// <summary>
        /// Null until SetMenuItems supplies it; nothing is built while it is null.
        /// </summary>
        private ObservableCollection<ConfigMenuMember> _configMenuItems;

        [ImportMany(AllowRecomposition = true)]
        private IEnumerable<Lazy<IConfig, IConfigMetadata>> _configPlugins;

        public void OnImportsSatisfied()
        {
            // When MEF first composes the part, no collection has been supplied yet, so building
            // waits for SetMenuItems.
            if (_configMenuItems == null)
            {
                return;
            }

            //Sort by priority order  
            List<Lazy<IConfig, IConfigMetadata>> sortList = _configPlugins.OrderBy(cp => cp.Metadata.UIPriority).ToList();

            // Skips plugins already in the menu, as top-level or sub items, matched on category,
            // name key, plugin name and priority, so running this again only adds new ones.
            Lazy<IConfig, IConfigMetadata>[] newPlugins = sortList.Where(p => _configMenuItems.Concat(_configMenuItems.SelectMany(m => m.ConfigMenuItems)).Where(i => 
                                                    i.Metadata.Category == p.Metadata.Category 
                                                 && i.Metadata.DisplayNameKey == p.Metadata.DisplayNameKey 
                                                 && i.Metadata.PluginName == p.Metadata.PluginName 
                                                 && i.Metadata.UIPriority == p.Metadata.UIPriority).Count() == 0).ToArray();

            // Pairs each new plugin with its position in the full sorted list. Insert positions
            // therefore count plugins already in the menu; for example, the fourth of five sorted
            // plugins gets index 3.
            List<Tuple<int, Lazy<IConfig, IConfigMetadata>>> configIndexMapping = newPlugins.Select(n => new Tuple<int, Lazy<IConfig, IConfigMetadata>>(sortList.IndexOf(n), n)).ToList();

            foreach (Tuple<int, Lazy<IConfig, IConfigMetadata>> item1 in configIndexMapping)
            {
                //Support Category level "Show" property
                if (!string.IsNullOrEmpty(item1.Item2.Metadata.ValidateShowProperty))
                {
                    IConfigMetadata metaData = item1.Item2.Metadata;
                    
                    // The setting is split into a config name and a key at the dots. A value with
                    // no dot throws here and ends the whole loop; parts after a second dot are
                    // ignored.
                    string cfg = metaData.ValidateShowProperty.Split('.')[0];
                    string validateKey = metaData.ValidateShowProperty.Split('.')[1];

                    // The plugin is skipped only when the stored value exists and differs from
                    // ValidateShowValue, ignoring case. A missing setting leaves the plugin shown.
                    if (_cfgManager.GetConfig(cfg, validateKey) != null)
                    {
                        if (_cfgManager.GetConfig(cfg, validateKey).ToLowerInvariant() != metaData.ValidateShowValue.ToLowerInvariant()) { continue; }
                    }
                }

                ConfigMenuMember menuItem = _configMenuItems.Where(m => m.Title == item1.Item2.Metadata.Category).FirstOrDefault();

                if (menuItem == null)
                {
                    string menuItemTitle = _localizationService.GetLocalizedResource<string>(item1.Item2.Metadata.PluginName, item1.Item2.Metadata.Category);
                    ConfigMenuMember configMember = new ConfigMenuMember
                        {
                            Title = menuItemTitle,
                            Config = item1.Item2,
                            Metadata = item1.Item2.Metadata,
                            ConfigNavigationManager = _cfgNavMgr
                        };

                    // Only top-level entries get the selection handler.
                    configMember.PropertyChanged += new PropertyChangedEventHandler(ResetSelectionStates);

                    System.Action addConfigItemsAction = delegate
                    {
                        AddConfigItems(item1.Item1, configMember);
                    };

                    // Invoke is synchronous, so each entry is already in the collection when the
                    // next plugin is matched. The bound collection is also only changed on the UI
                    // thread.
                    AppCore.UIDispatcher.Invoke(addConfigItemsAction, DispatcherPriority.DataBind);
                }
                else
                {
                    string subMenuItemTitle = _localizationService.GetLocalizedResource<string>(item1.Item2.Metadata.PluginName, item1.Item2.Metadata.DisplayNameKey);
                    ConfigMenuMember subMenuMember = new ConfigMenuMember
                        {
                            Title = subMenuItemTitle,
                            Config = item1.Item2,
                            Metadata = item1.Item2.Metadata,
                            ConfigNavigationManager = _cfgNavMgr
                        };

                    System.Action addConfigItemsAction = delegate
                    {
                        // The index is the plugin's position among all sorted plugins, not among
                        // this entry's sub-items. When it exceeds the sub-item count, AddSubItem
                        // appends.
                        AddSubItem(item1.Item1, menuItem, subMenuMember);
                    };

                    AppCore.UIDispatcher.Invoke(addConfigItemsAction, DispatcherPriority.DataBind);
                }

            }
        }

        private bool _isResetting = false;

        /// <summary>
        /// Explicitly reset selection state
        /// </summary>
        private void ResetSelectionStates(object sender, PropertyChangedEventArgs e)
        {
            // Stops the IsSelected changes made in the loop below from re-entering this handler.
            if (_isResetting)
            {
                return;
            }

            // Any IsSelected change, even the sender being deselected, ends with the sender
            // selected and every other top-level entry deselected.
            if (e.PropertyName == "IsSelected")
            {
                _isResetting = true;

                foreach (ConfigMenuMember mm in _configMenuItems)
                {
                    if (mm == sender)
                    {
                        mm.IsSelected = true;
                    }
                    else
                    {
                        mm.IsSelected = false;
                    }
                }

                _isResetting = false;
            }
        }

        private void AddConfigItems(int index, ConfigMenuMember configMember)
        {
            

            // Not suppose to load the metrics objects here , but has to make this work
            if (configMember.Metadata.Category == Constants.METRICS_CONFIG_CATEGORY_KEY && configMember.Config.Value.GetConfigView() == null)
            {
                return;
            }

            // An index past the end is appended, since Insert throws when the index exceeds Count.
            // With 2 entries, index 5 appends, and index 1 goes between them.
            if (index > _configMenuItems.Count)
            {
                _configMenuItems.Add(configMember);
                return;
            }

            _configMenuItems.Insert(index, configMember);
        }

        private void AddSubItem(int index, ConfigMenuMember menuMember, ConfigMenuMember subMenuMember)
        {
            if (index > menuMember.ConfigMenuItems.Count)
            {
                menuMember.ConfigMenuItems.Add(subMenuMember);
                return;
            }

            menuMember.ConfigMenuItems.Insert(index, subMenuMember);
        }

        /// <summary>
        /// The menu is built directly into the caller's collection. Entries already present are
        /// skipped, and a later call with another collection sends further additions there.
        /// </summary>
        public void SetMenuItems(ref ObservableCollection<ConfigMenuMember> configMenuItems)
        {
            _configMenuItems = configMenuItems;
            OnImportsSatisfied();
        }
    }
}
