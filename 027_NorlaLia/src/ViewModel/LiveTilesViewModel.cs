/*
 * Exported view model holding the live tile models shown by the shell; UIHierarchyLiveTilesManager
 * fills the collection at construction, and RefreshLiveTiles asks each tile to update itself.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using MiteVelToolkit.UserAccountCheck;
using MiteVelToolkit.BaseClasses;
using NorlaLia.Core;
using NorlaLia.Model;

namespace NorlaLia.ViewModel
{
    [Export]
    public class LiveTilesViewModel : BaseViewModel
    {
        #region Fields

        private readonly ObservableCollection<LiveTilesMember> _liveTilesItems;

        #endregion Fields

        #region Constructors

        [ImportingConstructor]
        public LiveTilesViewModel(UIHierarchyLiveTilesManager liveTilesManager)
        {
            this._liveTilesItems = new ObservableCollection<LiveTilesMember>();
            // The collection is passed by reference so the manager can populate it; the view then
            // binds to LiveTilesItems.
            liveTilesManager.SetLiveTilesMemberCollection(ref this._liveTilesItems);
        }

        #endregion Constructors

        #region Public Methods

        public ObservableCollection<LiveTilesMember> LiveTilesItems
        {
            get { return this._liveTilesItems; }
        }

        /// <summary>
        /// Refreshes the tiles during a logical navigation
        /// </summary>
        public void RefreshLiveTiles()
        {
            // Refreshes tiles in collection order; an empty collection does nothing.
            foreach (LiveTilesMember currentTilesModel in this.LiveTilesItems)
            {
                currentTilesModel.Refresh();
            }
        }

        #endregion
    }
}
