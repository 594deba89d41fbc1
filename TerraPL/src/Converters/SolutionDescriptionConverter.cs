/*
 * Maps a bound solution object to its description for one-way bindings. Null yields an empty
 * string. A solution carrying the unknown-solution Id gets a localized resource string, and any
 * other solution shows its own Description.
 */
using System;
using System.Windows.Data;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using MiteVelToolkit.Localization;
using MiteVelToolkit.App.AppCore;

namespace TerraPL.Converters
{
    public class SolutionDescriptionConverter : IValueConverter
    {
        /// <summary>
        /// Matched exactly against SolutionKnowledge.Id. It is spelled differently from the problem
        /// converters' Id literal, so the two cannot share one constant.
        /// </summary>
        private const string UNKNOWN_SOLUTION_ID = "sc:UnknownSolution";

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // This is a direct cast, so any non-null value that is not a SolutionKnowledge throws
            // InvalidCastException.
            SolutionKnowledge solution = (SolutionKnowledge)value;
            string description = solution.Description;
            if (solution.Id == UNKNOWN_SOLUTION_ID)
            {
                ILocalizationService localizationServices = ApplicationService.GetInstanceOf<ILocalizationService>();
                // Uses a resource key from the Terra set that differs from the keys the problem
                // converters use.
                description = (string)localizationServices.GetLocalizedResource("Terra", "17.00_SubDesc_5");
            }
            return description;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
