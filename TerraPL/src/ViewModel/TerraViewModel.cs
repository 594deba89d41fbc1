/*
 * Chooses whether the landscape or the portrait problem-and-solution view is active, based on the
 * primary screen's shape. MEF injects both views through the constructor. The constructor
 * subscribes to rotation messages and sets the initial layout, and each later rotation repeats the
 * check on the UI dispatcher. Setting TerraActiveWindow raises change notification for binding.
 * The public methods pass navigation, selection and page-size calls on to the views.
 */
using System.ComponentModel.Composition;
using System.Windows;
using TerraPL.Controls;
using TerraPL.View;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using MiteVelToolkit.App;
using MiteVelToolkit.App.AppCore;
using MiteVelToolkit.Logger;
using MiteVelToolkit.Localization;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.PubSub;
using MiteVelToolkit.UserAccessControl;
using Solution.ServiceCore.Synchronization;


namespace TerraPL.ViewModel
{
    [Export]
    public class TerraViewModel : BaseHubViewModel
    {
        #region [Private Members]

        IQuickLinkControl _quickLinkControl;
        readonly ProblemAndSolutionView _problemAndSolution;
        readonly ProblemAndSolutionPortraitView _problemAndSolutionPortrait;
        private bool _executingFixAction;
        private ActionSynchronizationObject<FixActionKnowledge> _synchronizationObject;
        TerraUIContentControl _terraControl;
        /// <summary>
        /// MEF fills field imports after the importing constructor returns, so the constructor's
        /// service-locator lookup sets it first, and recomposition may replace it later.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private ILocalizationService _localizationService;
        #endregion

        #region [Public Properties]
        public IQuickLinkControl ActiveWindow
        {
            get { return _quickLinkControl; }
            set
            {
                _quickLinkControl = value;
                OnPropertyChanged("ActiveWindow");
            }
        }

        public TerraUIContentControl TerraActiveWindow
        {
            get { return _terraControl; }
            set
            {
                _terraControl = value;
                OnPropertyChanged("TerraActiveWindow");
            }
        }
        #endregion

        [ImportingConstructor]
        public TerraViewModel(ProblemAndSolutionView problemComponent,ProblemAndSolutionPortraitView problemComponentPortrait)
            : base("SOLUTION_CENTER_HUB")
        {
            ActiveWindow = ApplicationService.GetInstanceOf<IQuickLinkControl>();
            _problemAndSolution = problemComponent;
            _problemAndSolutionPortrait = problemComponentPortrait;
            // The subscription stays active for the object's lifetime, so every later rotation
            // message runs the same orientation check on the application main thread.
            CrossModuleCommunication<RotateScreenXME>.Subscribe(RotateScreenEvent, DispatchThread.ApplicationMain);
            SetTerraLayout();
            if (_localizationService == null)
            {
                _localizationService = ApplicationService.GetInstanceOf<ILocalizationService>();
            }
        }

        public void SetHightLightIssue(string issueId)
        {
            if (_problemAndSolution != null)
            {
                _problemAndSolution.SetHightLightIssue(issueId);
            }    
        }

        public void SetTroubleShooterLink()
        {
            // The control is fetched again through the setter, which raises ActiveWindow change
            // notification, so the binding and this call use the same instance.
            ActiveWindow = ApplicationService.GetInstanceOf<IQuickLinkControl>();
            _quickLinkControl.SetTroubleShooterLink();
        }

        public void SetSolutionCenterPage()
        {
            if (_problemAndSolution != null)
            {
                _problemAndSolution.SetFirstPage();
                // Going back to the first page also repeats the orientation check, so the view
                // that matches the current screen becomes active.
                SetTerraLayout();
            }
        }

        public void SelectProblem(ProblemKnowledge problem)
        {
            _problemAndSolution.SelectProblem(problem,false);
        }
        public void SelectSolution(SolutionKnowledge solution)
        {
            _problemAndSolutionPortrait.SelectSolution(solution,false,false);
        }

        public void PageSizeChanged(double width)
        {
            // Only the landscape view receives the new width, while both views refresh their
            // masks.
            _problemAndSolution.PageSizeChanged(width);
            _problemAndSolution.SetMaskForPageChange();
            _problemAndSolutionPortrait.SetMaskForPageChange();
        }
        
        private void RotateScreenEvent(RotateScreenXME xme)
        {
            try
            {
                UIDispatcher.Invoke(new System.Action(() =>
                {
                    // The screen counts as portrait only when it is taller than it is wide. For
                    // example, 1080x1920 bounds select portrait, and a square screen stays
                    // landscape.
                    if (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height > System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width)
                    {
                        _problemAndSolutionPortrait.SetPage();
                        _problemAndSolutionPortrait.SetMaskForScreenChange();
                        TerraActiveWindow = _problemAndSolutionPortrait;
                    }
                    else
                    {
                        // When returning to landscape while the portrait mask is visible, the
                        // landscape view moves to its second page first. The null checks cover a
                        // view model or mask that does not exist yet.
                        if (_problemAndSolution.ViewModel != null && _problemAndSolution.ViewModel.maskPortrait != null && _problemAndSolution.ViewModel.maskPortrait.IsVisible)
                        {
                            _problemAndSolution.SetSecondPage();
                        }
                        _problemAndSolution.SetMaskForScreenChange();
                        TerraActiveWindow = _problemAndSolution;
                    }
                }), null);
            }
            catch(System.Exception ex)
            {
                // Exceptions from the dispatched work are logged here instead of passing back to
                // the message publisher.
                var logger = ApplicationService.GetInstanceOf<ILogger>();
                logger.Log("TerraPL TerraViewModel RotateScreenEvent has exception: " + ex.Message, Category.Exception,Priority.Medium);       
            }
        }

        private void SetTerraLayout()
        {
            // Uses the same test as RotateScreenEvent but leaves the masks alone, because it runs
            // at construction and when returning to the first page.
            if (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height > System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width)
            {
                _problemAndSolutionPortrait.SetPage();
                TerraActiveWindow = _problemAndSolutionPortrait;
            }
            else
            {
                TerraActiveWindow = _problemAndSolution;
            }
        }
    }
}
