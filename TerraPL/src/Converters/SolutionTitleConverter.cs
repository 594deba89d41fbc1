/*
 * Turns a bound SolutionKnowledge into its display title for one-way bindings; a null value yields
 * an empty string, and ConvertBack is unsupported.
 */
using System;
using System.Windows.Data;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using MiteVelToolkit.Localization;
using MiteVelToolkit.App;

namespace TerraPL.Converters
{
    public class SolutionTitleConverter : IValueConverter
    {
        private const string UNKNOWN_SOLUTION_ID = "sc:UnknownSolution";

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // Any non-null value that is not a SolutionKnowledge throws InvalidCastException here.
            SolutionKnowledge solution = (SolutionKnowledge)value;
            string txt = solution.Title;
            // The placeholder id "sc:UnknownSolution" shows a localized subtitle from the "Terra"
            // resources instead of its own Title, and the localization service is resolved on each
            // such conversion.
            if (solution.Id == UNKNOWN_SOLUTION_ID)
            {
                ILocalizationService local = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
                txt = (string)local.GetLocalizedResource("Terra", "17.00_SubTitle_5");
            }

            return txt;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
