namespace NorlaLia.ViewModel
{
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using BaseClasses = MiteVelToolkit.BaseClasses;
    using NorlaLia.Model;
    using NorlaLia.Core;

    /// <summary>
    /// MenuViewModel class that will expose the Menu presentation model
    /// </summary>
    [Export]
    public class MenuViewModel : BaseClasses.BaseViewModel
    {
        /// <summary>
        /// _menuItems variable
        /// </summary>
        private readonly ObservableCollection<MenuMember> _menuItems;

        /// <summary>
        /// MenuViewModel constructor
        /// </summary>
        [ImportingConstructor]
        public MenuViewModel(UIHierarchyMenuManager menuManager)
        {
            this._menuItems = new ObservableCollection<MenuMember>();
            // The manager receives the collection by reference and fills it. The field must be
            // assigned before this call.
            menuManager.SetMenuMemberCollection(ref this._menuItems);
        }

        /// <summary>
        /// This function resets the state on all the menu items
        /// </summary>
        public void Reset()
        {
            // Only clears selection; the items themselves stay in the collection.
            foreach (MenuMember member in this.MenuItems)
            {
                member.IsSelected = false;
            }
        }

        /// <summary>
        /// Export the menu memebers data to menu view class
        /// </summary>
        public ObservableCollection<MenuMember> MenuItems
        {
            get
            {
                return this._menuItems;
            }
        }
    }
}
