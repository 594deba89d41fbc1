/*
 * Maps a bound problem object to its display title for one-way bindings. Null yields an empty
 * string, the unknown-problem Id swaps in a localized resource string, and any other problem shows
 * its Title unchanged.
 */
using System;
using System.Windows.Data;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using MiteVelToolkit.Localization;
using MiteVelToolkit.App.AppCore;

namespace TerraPL.Converters
{
    public class ProblemTitleConverter : IValueConverter
    {
        /// <summary>
        /// Holds the same literal as the description converter, so a problem's title and
        /// description switch to localized text together.
        /// </summary>
        private const string UNKNOWN_PROBLEM_ID = "sc:UnknowProblem";

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            ProblemKnowledge problem = (ProblemKnowledge)value;
            string title = problem.Title;
            if(problem.Id == UNKNOWN_PROBLEM_ID)
            {
                // The localization service is resolved from the application service container on
                // each such conversion, not kept in a field.
                ILocalizationService localizationServices = ApplicationService.GetInstanceOf<ILocalizationService>();
                // The resource is cast to string, so a resource of any other type throws here.
                title = (string)localizationServices.GetLocalizedResource("Terra", "17.00_SubTitle_4");
            }

            return title;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
