using System.Windows;
using LearnAPI;
using MiteVelToolkit.BaseClasses;

namespace LearnPL.ViewModel
{
    /// <summary>
    /// An entry of the Learn pages' filter: "all", a main or a sub category (ids -1 for "all"),
    /// or one software.
    /// </summary>
    public class SearchItemModel : BaseViewModel
    {
        private Visibility _itemVisibility;

        public string DisplayString { get; set; }

        /// <summary>What the entry filters by: "all", a category's name or a software's name.</summary>
        public string CategoryFilterValue { get; set; }

        public SoftwareItem SoftwareItem { get; set; }

        public int MainCategoryID { get; set; }

        public int SubCategoryID { get; set; }

        public Visibility ItemVisibility
        {
            get { return _itemVisibility; }
            set { Set("ItemVisibility", ref _itemVisibility, value); }
        }
    }
}
