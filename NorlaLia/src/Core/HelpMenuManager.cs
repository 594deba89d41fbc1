/*
 * Builds the entries of a help menu from help items discovered through MEF, ordered by their
 * UIPriority metadata. Imports are gathered at composition, but entries appear only once
 * Initialize hands over the header menu item. Each pass takes the items not yet initialized,
 * creates their WPF elements on the UI dispatcher, then calls Initialize on them, so later passes
 * pick up only newly composed items. Items flagged MustValidate are left out when they expose no
 * command, and a DisplayNameKey of "-" yields a separator instead of a menu item.
 */
namespace NorlaLia.Core
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using MiteVelToolkit.App;
    using MiteVelToolkit.HelpMenu;
    using MiteVelToolkit.Localization;
    using MiteVelToolkit.Logger;
    using MiteVelToolkit.Logger.Constants;
    using MiteVelToolkit.StateManager;

    [Export(typeof(HelpMenuManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class HelpMenuManager : IPartImportsSatisfiedNotification
    {
        #region Private Members
        [ImportMany(AllowRecomposition = true)]
        private IEnumerable<Lazy<IHelpMenuItem, IHelpMenuItemMetadata>> _helpItems;
        private readonly ILocalizationService _locSvc = null;
        private MenuItem _header = null;
        #endregion

        public void OnImportsSatisfied()
        {
            // At composition time the header is normally still null, so this pass returns at once
            // unless Initialize has already run.
            AddLocalizedHelpMenuItems(this, new LocalizationCompositionEvent(""));
        }

        [ImportingConstructor]
        public HelpMenuManager(ILocalizationService localizationService)
        {
            _locSvc = localizationService;

        }

        private void AddLocalizedHelpMenuItems(object sender, LocalizationCompositionEvent e)
        {
            // Without a UI dispatcher or the menu header no menu item can be created, so the call
            // is a no-op and the items stay uninitialized for a later pass (Initialize runs one).
            if (AppCore.UIDispatcher == null || _header == null)
            {
                return;
            }

          bool isRemoved = false;

            var loadedHelpItems = (_helpItems.Where(h => !h.Value.IsInitialized).
             OrderBy(h => h.Metadata.UIPriority)).ToArray();

            // Each pending item keeps its position in the full priority order, so an item composed
            // later is inserted among the existing entries rather than appended. For example, with
            // priorities 1, 5 and 9 where 5 is new, it is inserted at index 1.
            var sortedItems = _helpItems.OrderBy(h => h.Metadata.UIPriority).ToList();
            var _items = loadedHelpItems.Select(n => new { index = sortedItems.IndexOf(n), value = n }).ToList();

          if ((_items.Count == 1) && (!_items[0].value.Metadata.MustValidate))
          {
            return;
          }

          foreach (var item in _items)
          {
            Action _callback = () =>
            {
              if ((item.value.Metadata.MustValidate) && (item.value.Value.HelpItemCommand == null))
              {
                isRemoved = true;
                return;
              }

              var _mItem = CreateMenuItem(item.value);

              if (item.index >= _header.Items.Count)
              {
                _header.Items.Add(_mItem);
              }
              else
              {
                // The flag is shared by all callbacks of this pass. Once one item has been
                // skipped, each later insert moves one slot up, so an item sorted at index 3 goes
                // to index 2.
                if (isRemoved == true)
                {
                  //We removed some items. The value of index is not consistent now.
                  int _index = item.index;
                  _index--;
                  _header.Items.Insert(_index, _mItem);
                }
                else
                {
                  _header.Items.Insert(item.index, _mItem);
                }
              }
            };

            // Invoke waits for the callback, so entries are added one at a time in priority order
            // and isRemoved is already updated when the next item is handled.
            AppCore.UIDispatcher.Invoke(_callback, DispatcherPriority.DataBind);
          }

            foreach (var item in loadedHelpItems)
            {
                item.Value.Initialize();
            }
        }

        public void Initialize(MenuItem header)
        {
            _header = header;
            AddLocalizedHelpMenuItems(this, new LocalizationCompositionEvent(""));
        }

        private object CreateMenuItem(Lazy<IHelpMenuItem, IHelpMenuItemMetadata> lazyItem)
        {
            if (lazyItem.Metadata.DisplayNameKey == "-")
            {
                lazyItem.Value.Separator = new Separator();
                return lazyItem.Value.Separator;
            }
            lazyItem.Value.MenuItem = new MenuItem()
            {
                Command = lazyItem.Value.HelpItemCommand,              
                Header = _locSvc.GetLocalizedResource<string>(lazyItem.Metadata.PluginName,lazyItem.Metadata.DisplayNameKey)
            };

            return lazyItem.Value.MenuItem;
        }
    }
}
