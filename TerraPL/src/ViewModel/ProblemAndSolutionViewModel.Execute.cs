namespace TerraPL.ViewModel
{
    using System.Windows.Forms;
    using TerraPL.Model;
    using TerraPL.View;

    public partial class ProblemAndSolutionViewModel
    {
        /// <summary>
        /// Runs the solution the user clicked: it becomes the selected, clicked solution, the
        /// window is masked but for it (the mask of the screen's orientation) until the fix
        /// completes, and the fix is handed to ExecuteFix.
        /// </summary>
        private void ExecuteSolution(SolutionKnowledgeDecorator solution)
        {
            if (solution == null)
            {
                return;
            }
            ClickSolution(solution.Knowledge);

            var fullMask = new MaskWindow();
            if (Screen.PrimaryScreen.Bounds.Height > Screen.PrimaryScreen.Bounds.Width)
            {
                maskPortrait = fullMask;
            }
            else
            {
                mask = fullMask;
            }
            fullMask.Show();
            maskSolutionItem = solution;
            OnPropertyChanged("maskSolutionItem");

            ExecuteFix(solution, solution.Knowledge);
        }
    }
}
