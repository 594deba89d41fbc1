/*
 * Binding converter that splits a width evenly among the entries of the navigation manager's
 * breadcrumb list. When no manager was imported, or it has no list, the width passes through
 * unchanged.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using MiteVelToolkit;
using NorlaLia.Core;
using System.ComponentModel.Composition;

namespace NorlaLia.Converters
{
    public class ActualWidthToFractionalWidthConverter : IValueConverter
    {
        [Import(typeof(INavigationManager))]
        private UINavigationManager _navMgr;

        // from, to, value
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (_navMgr != null && _navMgr.BreadcrumbList != null)
            {
                double actualWidth = (double)value;

                // A width of 600 with three breadcrumbs gives 200; an empty list gives positive
                // infinity for a positive width.
                double fraction = actualWidth / _navMgr.BreadcrumbList.Count;

                return fraction;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
