/*
 * Builds live-tile view models from the imported live plugins and places them into a collection
 * the caller supplies. After composition satisfies the imports, the plugins are sorted by
 * UIPriority metadata. Each plugin is then added on the UI dispatcher, at the position it holds in
 * the sorted list. SetLiveTilesMemberCollection has to supply the target collection before imports
 * are satisfied, because AddLiveTile reads and changes that collection. Any exception thrown while
 * generating tiles is logged by its message only.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using MiteVelToolkit;
using MiteVelToolkit.App;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Logger;
using MiteVelToolkit.Plugins;
using NorlaLia.Model;

namespace NorlaLia.Core
{
    /// <summary>
    /// One shared instance per container, so every importer works with the same tile collection.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class UIHierarchyLiveTilesManager: IPartImportsSatisfiedNotification
    {
        /// <summary>
        /// With recomposition allowed, a changed plugin set can satisfy the imports again and rerun
        /// generation. Tiles already present are then skipped by the type check in AddLiveTile.
        /// </summary>
        [ImportMany(AllowRecomposition = true)]
        private IEnumerable<Lazy<ILivePlugin, ILivePluginMetadata>> _plugins;

        [Import]
        private ILogger _logger;

        private ObservableCollection<LiveTilesMember> _liveTilesItems;

        [Import(typeof(INavigationManager))]
        private INavigationManager _nav;

        #region IPartImportsSatisfiedNotification Members

        public void OnImportsSatisfied()
        {
            try
            {
                // The list is materialised because GenerateLiveTilesMembers looks up each plugin's
                // position with IndexOf.
                GenerateLiveTilesMembers(_plugins.OrderBy(m => m.Metadata.UIPriority).ToList());
            }
            catch (Exception e)
            {
                _logger.Log(e.Message, Category.Exception, Priority.High);
            }
        }
        
        #endregion

        /// <summary>
        /// Only the reference is kept, so tiles added later show up directly in the caller's
        /// collection.
        /// </summary>
        public void SetLiveTilesMemberCollection(ref ObservableCollection<LiveTilesMember> liveTilesItems)
        {

            _liveTilesItems = liveTilesItems;
        }

        private void GenerateLiveTilesMembers(List<Lazy<ILivePlugin, ILivePluginMetadata>> plugins)
        {
            // Pairs each plugin with its index in the priority-sorted list. That index becomes its
            // insertion position.
            var updateableMenus = from n in plugins select new{index = plugins.IndexOf(n), value = n};

            foreach(var generate1 in updateableMenus){
                // Captures the per-iteration pair, so each queued action adds its own plugin.
                Action generate = () => AddLiveTile(generate1.index, generate1.value);

               // Invoke runs synchronously on the UI thread, where the bound collection has to be
               // changed.
               AppCore.UIDispatcher.Invoke(generate, DispatcherPriority.DataBind);
            }
        }

        private void AddLiveTile(int index, Lazy<ILivePlugin, ILivePluginMetadata> liveTilesMember)
        {
            //do not allow to add duplicate livetiles
            if(_liveTilesItems.Count(l => l.LiveTileEntity.GetType() == liveTilesMember.Value.GetType()) > 0 ){
                // A tile counts as a duplicate when an existing tile's plugin has the same
                // concrete type. Reading Value here creates the plugin if it has not been created
                // yet.
                return;
            }
           
            // Indexes past the end are appended. For example, with 2 tiles present, index 5
            // appends, while index 1 inserts before the current second tile.
            if (index >= _liveTilesItems.Count)
            {
                _liveTilesItems.Add(CreateLiveTileMember(liveTilesMember));
                return;
            }

            _liveTilesItems.Insert(index, CreateLiveTileMember(liveTilesMember));
        }

        private LiveTilesMember CreateLiveTileMember(Lazy<ILivePlugin, ILivePluginMetadata> livePlugin)
        {
            var liveMember = new LiveTilesMember
            {
                LiveTile = livePlugin.Value.LiveTile,
                LiveTileEntity = livePlugin.Value,
                Plugin = livePlugin.Value.Plugin,
                NavigationManager = _nav
            };

            return liveMember;
        }
    }
}
