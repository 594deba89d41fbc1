/*
 * Sorts SoftwareData items by Category, always ascending, and breaks ties on Installed date. Dates
 * run oldest first only for Ascending; Descending or a null direction puts the newest first.
 */
using System;
using System.Collections;
using System.ComponentModel;
using MiteVelToolkit.APIs;

namespace HistoryPL.Comparer
{
    public class CompareSoftwareInstalled : IComparer
    {
	    private readonly ListSortDirection? _direction;

	    public CompareSoftwareInstalled(ListSortDirection? direction)
	    {
		    _direction = direction;
	    }

        public int Compare(object x, object y)
        {
            var sortableX = x as SoftwareData;
            var sortableY = y as SoftwareData;

	        if (sortableX.Category < sortableY.Category)
	            return -1;

            if (sortableX.Category > sortableY.Category)
                return 1;

            // A null direction is not equal to Ascending, so it falls through to the newest-first
            // comparison below.
            if (_direction == ListSortDirection.Ascending)
                return DateTime.Compare(sortableX.Installed, sortableY.Installed);
            
            return DateTime.Compare(sortableY.Installed, sortableX.Installed);
        }
    }
}
