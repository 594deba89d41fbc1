/*
 * Holds one software category record as four string values and renders it as text, calling it a
 * main or a sub category depending on whether a parent category ID is set.
 */
using MiteVel.Utilities.VCUtilities;

namespace MiteVel.Utilities.VCUtilities
{
    public class SoftwareCategory
    {
        #region Attributes region
        /// <summary>
        /// Each field starts as an empty string, but the setters store whatever they are given,
        /// null included.
        /// </summary>
        private string _smid = string.Empty;
        private string _categoryName = string.Empty;
        private string _categoryID = string.Empty;
        private string _mainCategoryID = string.Empty;
        #endregion

        #region Properties region
        public string SMID
        {
            get { return _smid; }
            set { _smid = value; }
        }

        public string CategoryName
        {
            get { return _categoryName; }
            set { _categoryName = value; }
        }

        public string CategoryID
        {
            get { return _categoryID; }
            set { _categoryID = value; }
        }

        /// <summary>
        /// A null or empty value here makes ToString describe the category as a main category.
        /// </summary>
        public string MainCategoryID
        {
            get { return _mainCategoryID; }
            set { _mainCategoryID = value; }
        }
        #endregion

        #region Constructor region
        /// <summary>
        /// Assigns the same empty strings the field initializers already set.
        /// </summary>
        public SoftwareCategory()
        {
            _smid = string.Empty;
            _categoryName = string.Empty;
            _categoryID = string.Empty;
            _mainCategoryID = string.Empty;
        }
        #endregion
        #region Public methods region
        public override string ToString()
        {
            // For example, CategoryID "7", name "Tools" and MainCategoryID "2" give "[7] Sub
            // Category: Tools - MainID: 2"; with MainCategoryID empty, the result is "[7] Main
            // Category: Tools".
            if (string.IsNullOrEmpty(_mainCategoryID))
                return "[" + CategoryID + "] Main Category: " + _categoryName;
            else
                return "[" + CategoryID + "] Sub Category: " + _categoryName + " - MainID: " + _mainCategoryID;
        }
        #endregion
    }
}
