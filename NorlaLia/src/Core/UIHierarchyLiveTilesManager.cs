namespace NorlaLia.Core
{
    using System;
    using System.Linq;
    using NorlaLia.Model;
    using System.Collections.ObjectModel;
    using MiteVelToolkit.Plugins;
    using System.Collections.Generic;
  using System.ComponentModel.Composition;
  using System.Windows.Threading;
  using MiteVelToolkit.Logger;
    using MiteVelToolkit;
    using MiteVelToolkit.App;
    using NorlaLia.Properties;
    using MiteVelToolkit.Logger.Constants;
    using MiteVelToolkit.StateManager;

    /// <summary>
    /// Manages the display of the Plugins UI and it's related modules in the main window
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class UIHierarchyLiveTilesManager : IPartImportsSatisfiedNotification
    {
        #region Private Data

        [ImportMany(AllowRecomposition = true)]
        private IEnumerable<Lazy<ILivePlugin, ILivePluginMetadata>> _plugins;

        [Import]
        private ILogger _logger;

        /// <summary>
        /// Collection bound to Live Tiles display
        /// </summary>
        private ObservableCollection<LiveTilesMember> _liveTilesItems;

        [Import(typeof(INavigationManager))]
        private INavigationManager _nav;

        #endregion

        #region IPartImportsSatisfiedNotification Implementation

        /// <summary>
        /// Called when imports are satisfied. At this point, we do additional 
        /// initialization before making the interface visible.
        /// </summary>
        public void OnImportsSatisfied()
        {

            // Any failure is logged and swallowed, so composition still succeeds and some tiles
            // may be missing.
            try
            {
                // Live Tiles
                var sortedliveTilesPlugins = _plugins.OrderBy(m => m.Metadata.UIPriority).ToList();
                GenerateLiveTilesMembers(sortedliveTilesPlugins);
            }
            catch (Exception e)
            {
                _logger.Log(e.Message, Category.Exception, Priority.High);
              
            }
        }

        /// <summary>
        /// Sets the collection bound to Live Tiles display
        /// </summary>
        /// <param name="liveTilesItems"></param>
        public void SetLiveTilesMemberCollection(ref ObservableCollection<LiveTilesMember> liveTilesItems)
        {
            // The collection is held by reference. It must be set before imports are satisfied, or
            // AddLiveTile fails on a null collection.
            _liveTilesItems = liveTilesItems;
        }

        /// <summary>
        /// Generate the Live Tile Members
        /// </summary>
        /// <param name="plugins"></param>
        private void GenerateLiveTilesMembers(List<Lazy<ILivePlugin, ILivePluginMetadata>> plugins)
        {
            // The index is the plugin's position in priority order. It is used as the preferred
            // insert position.
            var generate = (from n in plugins
                            select new { index = plugins.IndexOf(n), value = n });
            foreach (var generate1 in generate)
            {
                Action _callback = () =>
                {
                    AddLiveTile(generate1.index, generate1.value);
                };

                // Each tile is added on the UI thread synchronously, because the bound collection
                // raises change notifications.
                AppCore.UIDispatcher.Invoke(_callback, DispatcherPriority.DataBind);
            }
        }

        /// <summary>
        /// Adds plugin to the LiveTile list
        /// </summary>
        /// <param name="index"></param>
        /// <param name="liveTilesMember"></param>
        private void AddLiveTile(int index, Lazy<ILivePlugin, ILivePluginMetadata> liveTilesMember)
        {
            // Discard if an instance of this LiveTile is already present
            if (_liveTilesItems.Count(l => l.LiveTileEntity.GetType() == liveTilesMember.Value.GetType()) != 0)
            {
                return;
            }

            if (index >= _liveTilesItems.Count)
            {
                _liveTilesItems.Add(CreateLiveTileMember(liveTilesMember));
            }
            else
            {
                _liveTilesItems.Insert(index, CreateLiveTileMember(liveTilesMember));
            }
        }

        /// <summary>
        /// Creates the live tile member.
        /// </summary>
        /// <param name="livePlugin"></param>
        /// <returns></returns>
        private LiveTilesMember CreateLiveTileMember(Lazy<ILivePlugin, ILivePluginMetadata> livePlugin)
        {
            var liveTilesMember = new LiveTilesMember()
            {
                LiveTile = livePlugin.Value.LiveTile,
                LiveTileEntity = livePlugin.Value,
                Plugin = livePlugin.Value.Plugin,
                NavigationManager = _nav
            };

            return liveTilesMember;
        }
        #endregion
    }
}
