using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Plugins;

namespace MiteVelToolkit.BaseClasses
{
    /// <summary>
    /// The view model of a hub page: once MEF has filled the tiles, those of this hub are put in
    /// HubItems in their UIPriority order, on the UI thread. A tile whose visual is null is left out.
    /// Each tile stands in HubItems as a HubTile, whose command is what a click on the tile runs.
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

        /// <summary>The tiles (HubTile). Kept as objects, so that the framework stays readable where WPF is missing.</summary>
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
            var tile = new HubTile(item);
            item.Value.Initialize();
            tile.Visual = item.Value.GetHubItemVisual();
            if (tile.Visual != null && !HubItems.OfType<HubTile>().Any(t => t.Visual == tile.Visual))
            {
                HubItems.Insert(Math.Min(index, HubItems.Count), tile);
            }
        }
    }

    /// <summary>
    /// A tile as its hub shows it: the tile's visual, its title and text (the export's resource keys,
    /// or those the tile asks for with TextChange), and NavigateCommand, which a click on the tile runs.
    /// </summary>
    public class HubTile : BaseViewModel
    {
        private readonly Lazy<IHubItem, IHubItemMetadata> _item;
        private string _title;
        private string _text;

        public HubTile(Lazy<IHubItem, IHubItemMetadata> item)
        {
            _item = item;
            NavigateCommand = new DelegateCommand(() => _item.Value.NavigateToContent());
            SetTexts(item.Metadata.TitleKey, item.Metadata.TextKey);
            item.Value.TextChange += (sender, e) => SetTexts(e.TitleKey, e.TextKey);
        }

        public object Visual { get; set; }

        public ICommand NavigateCommand { get; private set; }

        public string Title
        {
            get { return _title; }
            set { Set("Title", ref _title, value); }
        }

        public string Text
        {
            get { return _text; }
            set { Set("Text", ref _text, value); }
        }

        private void SetTexts(string titleKey, string textKey)
        {
            var localization = App.AppCore.AppCore.ApplicationService == null ? null
                : App.AppCore.AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
            Title = localization == null ? titleKey : localization.GetLocalizedResource(_item.Metadata.PluginName, titleKey);
            Text = localization == null ? textKey : localization.GetLocalizedResource(_item.Metadata.PluginName, textKey);
        }
    }
}
