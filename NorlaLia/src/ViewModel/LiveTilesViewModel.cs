/*
 * MEF-exported view model holding the live tiles. UIHierarchyLiveTilesManager fills the collection
 * by reference in the constructor, and RefreshLiveTiles asks each tile to refresh itself.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using MiteVelToolkit.BaseClasses;
using NorlaLia.Core;
using NorlaLia.Model;
namespace NorlaLia.ViewModel
{
	[Export]
	public class LiveTilesViewModel : BaseViewModel
	{
		private readonly ObservableCollection<LiveTilesMember> _liveTilesItems;
		public ObservableCollection<LiveTilesMember> LiveTilesItems
		{
			get
			{
				return _liveTilesItems;
			}
		}
		[ImportingConstructor]
		public LiveTilesViewModel(UIHierarchyLiveTilesManager liveTilesManager)
		{
			_liveTilesItems = new ObservableCollection<LiveTilesMember>();
			// The manager receives the field by reference and may fill it or replace it.
			liveTilesManager.SetLiveTilesMemberCollection(ref _liveTilesItems);
		}
		public void RefreshLiveTiles()
		{
			// Enumerating an ObservableCollection throws InvalidOperationException if the
			// collection changes during the loop.
			foreach (LiveTilesMember liveTile in LiveTilesItems)
			{
				liveTile.Refresh();
			}
		}
	}
}
