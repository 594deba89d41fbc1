namespace NorlaLia.Core {
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Windows;
    using MiteVelToolkit.Logger;
    using NorlaLia.Model;
    using MiteVelToolkit;
    using MiteVelToolkit.BaseClasses;
    using MiteVelToolkit.Configuration;
    using MiteVelToolkit.Plugins;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using MiteVelToolkit.Logger.Constants;

  [Export(typeof(IMenuMemberManager))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  public sealed class MenuMemberManager : BaseViewModel, IPartImportsSatisfiedNotification {

    #region Private Data
    private IConfigNavigationManager _cfgNav;
    private ObservableCollection<MenuMember> _menuItems;
    private ConfigMenuMember[] _configItems;
    private bool _isMenuBreadcrumbVisible;

    [Import(typeof(INavigationManager))]
    private INavigationManager _nav;

    [Import(typeof(ILogger))]
    private ILogger _logger;

    [ImportMany(AllowRecomposition = true)]
    private IEnumerable<Lazy<ILivePlugin, ILivePluginMetadata>> _livePlugins;

    #endregion

    public bool IsMenuBreadcrumbVisible {
      get {
        return _isMenuBreadcrumbVisible;
      }
      set {
        _isMenuBreadcrumbVisible = value;
        OnPropertyChanged("IsMenuBreadcrumbVisible");
      }
    }

    #region General Utility Methods

    #region Local Utility Methods

    
    /// <summary>
    /// Clears is active flag for all the menu members in the hierarchy
    /// </summary>
    /// <param name="member">Starting point for the is active clean 
    /// up. Example a "Hub" level member</param>
    private void ClearIsActiveFlag(MenuMember member) {
      // Recursion reaches nested hubs only. Non-hub children keep their IsSelected value.
      if (member == null) {
        return;
      }

      member.IsSelected = false;
      foreach (MenuMember menuMember in member.MenuItems) {
        //Determine if the current menu item is a hub level 
        //item has sub items.

        if (menuMember.MenuMemberType == MenuMemberType.Hub) {
          ClearIsActiveFlag(menuMember);
        }
      }
    }

    #endregion

    /// <summary>
    /// Returns a hub matching the desired name within the menu hierarchy. 
    /// In the current implementation of SearchMenuItem we dont expect 
    /// this operation to be carried out frequently. If we see a performance 
    /// hit because of frequent use of this method, we can construct a 
    /// cache to store the hubs in a dictionary.
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public MenuMember SearchMenuItem(string name) {
      MenuMember menuMember = null;
      foreach (MenuMember member in _menuItems) {
        menuMember = MatchingMenuMemberName(member, name);

        if (menuMember != null) {
          break;
        }
      }
      return menuMember;
    }

    /// <summary>
    /// Search the whole menu hierarchy for the menu member matching the provided string
    /// </summary>
    /// <param name="member"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    private MenuMember MatchingMenuMemberName(MenuMember member, string name) {
      // A child matches when its plugin's full type name equals the name. Children without a
      // plugin are skipped here.
      if ((member.MenuItems.Count > 0) &&
        (member.MenuItems.Any(m => m.Plugin != null && m.Plugin.Value.GetType().FullName == name))) {
        return member.MenuItems.First(m => m.Plugin != null && m.Plugin.Value.GetType().FullName == name);
      }

      foreach (MenuMember item in member.MenuItems) {
        if ((item.MenuItems.Count > 0) &&
          (item.MenuItems.Any(m => m.Plugin != null && m.Plugin.Value.GetType().FullName == name))) {
          return item.MenuItems.First(m => m.Plugin != null && m.Plugin.Value.GetType().FullName == name);
        }
        else {
          // This falls back to matching view model names, for children that have no plugin.
          if ((member.MenuItems.Count > 0) &&
            (item.MenuItems.Any(m => matchViewModelType(m, name)))) {
            return item.MenuItems.First(m => matchViewModelType(m, name));
          }
          else {
            if (item.MenuItems.Count > 0) {
              MenuMember found = MatchingMenuMemberName(item, name);
              if (found != null)
                return found;
            }
          }
        }
      }
      return null;
    }
    #endregion

    #region Search And Destroy Operations

    /// <summary>
    /// The return value is true when the member was removed, either directly from a top-level hub
    /// or from a nested hub.
    /// </summary>
    public bool SearchAndDestroyMenuItem(MenuMember menuMemberToBeRemoved) {
      MenuMember hub = null;
      bool isRemoved = false;

      foreach (MenuMember menuMember in _menuItems) {
        if (menuMember.MenuItems.Count == 0) {
          continue;
        }
        isRemoved = false;
        if (menuMember.MenuItems.Contains(menuMemberToBeRemoved)) //hub menu member
        {
          hub = menuMember;
          menuMember.MenuItems.Remove(menuMemberToBeRemoved);
          isRemoved = true;
          break;
        }

        hub = FindHubMenuMemberWithin(menuMember, menuMemberToBeRemoved);

        if (hub != null) {
          isRemoved = true;
          break;
        }
      }

      return isRemoved;
    }

    /// <summary>
    /// Find the parent hub of the specified menu member within the hierarchy
    /// </summary>
    /// <param name="memberToBeSearched"></param>
    /// <param name="memberToBeRemoved"></param>
    /// <returns></returns>
    private MenuMember FindHubMenuMemberWithin(MenuMember memberToBeSearched, MenuMember memberToBeRemoved) {
      foreach (MenuMember menuMember in memberToBeSearched.MenuItems) {
        if (menuMember.MenuItems.Count == 0) {
          continue;
        }

        if (menuMember.MenuItems.Contains(memberToBeRemoved)) {
          menuMember.MenuItems.Remove(memberToBeRemoved);
          return menuMember;
        }
        else {
          // Each child that has its own items is searched until one branch yields the hub.
          MenuMember found = FindHubMenuMemberWithin(menuMember, memberToBeRemoved);
          if (found != null)
            return found;
        }
      }
      return null;
    }

    #endregion

    #region Helper methods

    public void SetMenuMemberCollection(ref ObservableCollection<MenuMember> menuItems) {

      _menuItems = menuItems;
    }

    /// <summary>
    /// Match if the supplied name matches the hub names within the menu.
    /// </summary>
    /// <param name="menuMember"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    private bool matchViewModelType(MenuMember menuMember, string name) {
      // Only plugin-less members match. Besides an exact match, the key may be prefixed with "G_"
      // or simply contain the name.
      return (menuMember.Plugin == null) && (
        (menuMember.DisplayNameKey == name) ||
        (("G_" + menuMember.DisplayNameKey) == name) ||
        (menuMember.DisplayNameKey.Contains(name))
        );
    }
    #endregion

    #region Command links handler methods

    /// <summary>
    /// Checks to see if the type of MenuMember is either of type 
    /// SingleCommandLink or a Dependent command link
    /// </summary>
    /// <param name="menuMember">CommandLink Member being checked</param>
    private void LogMenuMemberValidType(MenuMember menuMember) {

      // Members of the wrong type are only logged. They still receive the navigation manager.
      if (!((menuMember.MenuMemberType == MenuMemberType.SingleCommandLink) ||
        (menuMember.MenuMemberType == MenuMemberType.DependentCommandLink))) {

        _logger.Log(menuMember.DisplayNameKey + " doesnt belong " +
          "to the correct command link type.",
          Category.Exception, Priority.Low);
      }

      //Navigate to the plugin directly with the navigation command
      menuMember.NavigationManager = _nav;
    }

    #endregion

    #region MenuMember data methods

    /// <summary>
    /// Removes from the MenuMember collection
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public bool RemoveMenuMember(string name) {
      bool result = false;
      // The loop ends right after the removal, so the enumeration never continues over the changed
      // collection.
      foreach (MenuMember menuMember in _menuItems) {
        if (menuMember.Plugin != null && menuMember.Plugin.Metadata.DisplayNameKey ==
          name) {
          _menuItems.Remove(menuMember);
          result = true;
          break;
        }
      }
      return result;
    }
    #endregion

    public void OnImportsSatisfied() {
      // This hub is built and configured but is local to the method, so nothing outside can reach
      // it.
      MenuMember _hubLinkInCaseOfNullHubKeyFound = new MenuMember();
      _hubLinkInCaseOfNullHubKeyFound.MenuMemberType = MenuMemberType.Hub;
      _hubLinkInCaseOfNullHubKeyFound.IsVisible = false;
      _hubLinkInCaseOfNullHubKeyFound.DisplayNameKey = "";
    }

    public MenuMemberManager() {

    }
  }
}
