/*
 * Shows the problem list and the solution list in a two-column grid. In landscape both columns
 * show; in portrait one page shows at a time, chosen by _secondPage. Selection calls go to the
 * view model, and then the page is worked out again from the selected problem. The view also
 * places the mask window's cut-out over the running solution's list item, and works it out again
 * whenever the view model reports a new maskSolutionItem.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using TerraPL.Controls;
using TerraPL.Model;
using TerraPL.ViewModel;

namespace TerraPL.View
{
    /// <summary>
    /// The problems inferred on this machine beside the solutions of the one selected. Its first
    /// page is the problem list, its second the solutions; the landscape view shows both, the
    /// portrait view one at a time. While a solution runs, the window is masked but for that
    /// solution.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class ProblemAndSolutionView : TerraUIContentControl
    {
        /// <summary>
        /// Set once at construction, and true only for the portrait subclass.
        /// </summary>
        private readonly bool _portrait;
        /// <summary>
        /// Read only in portrait, because ShowPages shows both pages in landscape whatever this
        /// holds.
        /// </summary>
        private bool _secondPage;

        [ImportingConstructor]
        public ProblemAndSolutionView(ProblemAndSolutionViewModel viewModel)
            : this(viewModel, false)
        {
        }

        protected ProblemAndSolutionView(ProblemAndSolutionViewModel viewModel, bool portrait)
        {
            InitializeComponent();
            _portrait = portrait;
            ViewModel = viewModel;
            DataContext = viewModel;
            viewModel.PropertyChanged += ViewModelPropertyChanged;
            // Runs last because it reads ViewModel, so a problem that is already selected opens on
            // the solutions page.
            SetPage();
        }

        public ProblemAndSolutionViewModel ViewModel { get; private set; }

        public void SetHightLightIssue(string issueId)
        {
            ViewModel.SetHightLightIssue(issueId);
        }

        public void SetFirstPage()
        {
            _secondPage = false;
            // Going back to the problem list also clears the solution selection.
            ViewModel.DeselectSolutions();
            ShowPages();
        }

        public void SetSecondPage()
        {
            _secondPage = true;
            ShowPages();
        }

        /// <summary>The page that fits the selection: the solutions once a problem is selected.</summary>
        public void SetPage()
        {
            _secondPage = ViewModel.SelectedProblem != null && ViewModel.SelectedProblem.Selected;
            ShowPages();
        }

        public void SelectProblem(ProblemKnowledge problem, bool isSelected)
        {
            // Matches by knowledge Id rather than by reference. With no problem list or no match,
            // nothing changes.
            var decorator = ViewModel.Problems == null ? null : ViewModel.Problems.FirstOrDefault(p => p.Knowledge.Id == problem.Id);
            if (decorator != null)
            {
                ViewModel.SelectProblem(decorator, isSelected);
                SetPage();
            }
        }

        /// <summary>Selects a solution; clicked marks it as the one run, execute runs it.</summary>
        public void SelectSolution(SolutionKnowledge solution, bool clicked, bool execute)
        {
            ViewModel.SelectSolution(solution);
            if (clicked)
            {
                ViewModel.ClickSolution(solution);
            }
            // The command runs the view model's selected solution, and only when CanExecute allows
            // it.
            if (execute && ViewModel.SelectedSolution != null && ViewModel.ExecuteFixActionCommand.CanExecute(ViewModel.SelectedSolution))
            {
                ViewModel.ExecuteFixActionCommand.Execute(ViewModel.SelectedSolution);
            }
        }

        public void PageSizeChanged(double width)
        {
            // Each page gets half the width in landscape, so 1000 gives 500-wide images. In
            // portrait the page gets the full width.
            ViewModel.ImageWidth = _portrait ? width : width / 2;
        }

        /// <summary>Cuts the mask again around the running solution, where the page has moved it.</summary>
        public void SetMaskForPageChange()
        {
            var mask = _portrait ? ViewModel.maskPortrait : ViewModel.mask;
            // ContainerFromItem gives null when the list has no generated container for the item,
            // and the mask is then left as it is.
            var item = ViewModel.maskSolutionItem == null ? null : SolutionList.ItemContainerGenerator.ContainerFromItem(ViewModel.maskSolutionItem) as FrameworkElement;
            var main = Application.Current.MainWindow;
            if (mask == null || !mask.IsVisible || item == null || main == null)
            {
                return;
            }
            // The item's corner within the window, plus the window's screen position, gives screen
            // coordinates: a window at (100,50) and an item at (20,300) give (120,350).
            var corner = item.TranslatePoint(new Point(), main);
            mask.SetMaskWindow(new Rect(main.Left + corner.X, main.Top + corner.Y, item.ActualWidth, item.ActualHeight));
        }

        /// <summary>After a rotation, the mask of the other orientation gives way to this view's.</summary>
        public void SetMaskForScreenChange()
        {
            var other = _portrait ? ViewModel.mask : ViewModel.maskPortrait;
            // Only a visible mask is replaced. The new one goes into this orientation's slot and
            // is then cut around the item.
            if (other != null && other.IsVisible)
            {
                other.Close();
                var mask = new MaskWindow();
                if (_portrait)
                {
                    ViewModel.maskPortrait = mask;
                }
                else
                {
                    ViewModel.mask = mask;
                }
                mask.Show();
            }
            SetMaskForPageChange();
        }

        private void ShowPages()
        {
            var both = !_portrait;
            // Portrait gives column 1 zero width and moves the solutions page into column 0, so
            // visibility picks which page shows.
            Pages.ColumnDefinitions[1].Width = both ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
            ProblemsPage.Visibility = both || !_secondPage ? Visibility.Visible : Visibility.Collapsed;
            SolutionsPage.Visibility = both || _secondPage ? Visibility.Visible : Visibility.Collapsed;
            Grid.SetColumn(SolutionsPage, both ? 1 : 0);
            BackToProblems.Visibility = both ? Visibility.Collapsed : Visibility.Visible;
        }

        private void ProblemList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes that leave no decorator selected are ignored.
            var problem = ProblemList.SelectedItem as ProblemKnowledgeDecorator;
            if (problem != null)
            {
                ViewModel.SelectProblem(problem);
                SetSecondPage();
            }
        }

        private void BackToProblems_Click(object sender, RoutedEventArgs e)
        {
            SetFirstPage();
        }

        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "maskSolutionItem")
            {
                // Queued on the dispatcher instead of being called inside the property-change
                // handler.
                Dispatcher.BeginInvoke(new System.Action(SetMaskForPageChange));
            }
        }
    }
}
