using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Threading;
using MiteVelToolkit.Plugins;

namespace MiteVelToolkit.BaseClasses
{
    /// <summary>
    /// The view model of a hub page: once MEF has filled the tiles, those of this hub are put in
    /// HubItems in their UIPriority order, on the UI thread. A tile whose visual is null is left out.
    /// </summary>
    public class BaseHubViewModel : BaseViewModel, IPartImportsSatisfiedNotification
    {
        [ImportMany(typeof(IHubItem), AllowRecomposition = true)]
        protected IEnumerable<Lazy<IHubItem, IHubItemMetadata>> _hubItems;

        protected readonly string _hubId;

        public BaseHubViewModel(string hubId)
        {
            _hubId = hubId;
            HubItems = new ObservableCollection<object>();
        }

        /// <summary>The tiles' visuals. Kept as objects, so that the framework stays readable where WPF is missing.</summary>
        public ObservableCollection<object> HubItems { get; private set; }

        public virtual void OnImportsSatisfied()
        {
            var sortedItems = _hubItems.Where(h => h.Metadata.HubId == _hubId).OrderBy(h => h.Metadata.UIPriority).ToList();
            for (int index = 0; index < sortedItems.Count; index++)
            {
                int position = index;
                Action action = () => AddHubItem(position, sortedItems[position]);
                if (App.AppCore.AppCore.UIDispatcher != null)
                {
                    App.AppCore.AppCore.UIDispatcher.Invoke(action, DispatcherPriority.DataBind);
                }
                else
                {
                    action();
                }
            }
        }

        /// <summary>Puts the tile at index, or last when fewer tiles stand before it.</summary>
        protected void AddHubItem(int index, Lazy<IHubItem, IHubItemMetadata> item)
        {
            item.Value.Initialize();
            object visual = item.Value.GetHubItemVisual();
            if (visual != null && !HubItems.Contains(visual))
            {
                HubItems.Insert(Math.Min(index, HubItems.Count), visual);
            }
        }
    }
}
