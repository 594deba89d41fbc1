/*
 * Drives a view of detected problems and their candidate solutions, built from an inference
 * provider's results. When the inference changes, it rebuilds a problem list sorted by severity,
 * keeps the previous selection or highlight where it can, and feeds the items into the bound
 * Problems collection from a background task, one item about every half second, through the UI
 * dispatcher. Selecting a problem maps its solution ids to decorators, sorts them by fix
 * probability and streams them into SelectedProblemSolutions in the same way. Running a fix either
 * opens a URL and publishes an execute command five seconds later, or publishes the command at
 * once to the main process as a binary-serialized payload. A completion message coming back leads
 * to a feedback prompt or to closing the mask windows, and a per-solution dictionary decides
 * whether each solution still shows its feedback prompt.
 */
namespace TerraPL.ViewModel {
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel.Composition;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Runtime.Serialization.Formatters.Binary;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Windows.Threading;
	
	using Solution.ServiceCore.Helpers;
	using Solution.Types.CommandXME;
	using Solution.Types.InferenceEngine;
	using Solution.Types.InferenceEngine.KnowledgeClasses;
	
	using TerraAPI.Factory;
	using TerraAPI.Providers;

	using TerraPL.Model;
	using TerraPL.View;
	
	using MiteVelToolkit.APIs;
	using MiteVelToolkit.App;
	using MiteVelToolkit.App.AppCore;
	using MiteVelToolkit.BaseClasses;
	using MiteVelToolkit.Localization;
	using MiteVelToolkit.Logger;
	using MiteVelToolkit.PubSub;
	using MiteVelToolkit.PubSub.ProcessBridge;

	using MiteVelToolkit.StateManager;

	[Export(typeof(ProblemAndSolutionViewModel))]
	public partial class ProblemAndSolutionViewModel : BaseViewModel
	{
		#region 宣告
		private const string UNKNOWN_PROBLEM_ID = "sc:UnknowProblem";
		private const string UNKNOWN_SOLUTION_ID = "sc:UnknownSolution";

		/// <summary>
		/// Backing delegate for OnSolutionsAddCompleted; the custom accessors swap it atomically,
		/// and TransferTmpSolutionList invokes it after the last solution is added.
		/// </summary>
		private SolutionsAddCompletedHandler SolutionsAddCompleted;
		/// <summary>
		/// Backing delegate for OnProblemsAddCompleted, invoked by TransferTmpProblemList once
		/// every problem has been added.
		/// </summary>
		private ProblemsAddCompletedHandler ProblemsAddCompleted;
		private string _problemsHeaderText = string.Empty;

		/// <summary>
		/// Static, so all instances share one provider; the constructor resolves it through
		/// ApplicationService when it is still null.
		/// </summary>
		[Import(typeof(IInferenceProvider))]
		private static IInferenceProvider _inferenceProvider;
		[Import]
		private IFixFactory _fixFactory;
		[Import]
		private ILocalizationService _localizationService;
		[Import]
		private ILocalizationSupport _localizationSupport;

		private ObservableCollection<ProblemKnowledgeDecorator> _problems;
		private int _problemNum = 0;
		private double _imageWidth;
		private string _issuesTitle;

		private ObservableCollection<SolutionKnowledgeDecorator> _selectedProblemSolutions;

		/// <summary>
		/// Each token source pairs with the task below it; a running task is cancelled through its
		/// source, and the source is then replaced so the next task starts with an uncancelled
		/// token.
		/// </summary>
		private CancellationTokenSource _cts = new CancellationTokenSource();
		private CancellationTokenSource _ctsSolution = new CancellationTokenSource();
		private Task task;
		private Task taskSolution;
		private object _objectLock =new object();
		/// <summary>
		/// Shared cursor for TransitionProblem: it advances on the UI thread with each added item
		/// and returns to 0 when the source list is used up.
		/// </summary>
		private int _transformIndex = 0;

		/// <summary>
		/// Set together with feedbackproblem in feedbackProvider_GetUserFeedbackEvent, and read by
		/// SaveUserFeedback when the user answers the prompt.
		/// </summary>
		private FixActionKnowledge feedbackknowledge = null;
		private ProblemKnowledge feedbackproblem = null;

		[Import]
		private IFeedbackProvider _feedbackProvider = null;

		private Dictionary<string, bool> solutionsExecuteState = new Dictionary<string, bool>(); // 紀錄某個solution是否已被執行過, 是 無須顯示回饋提示，   否 則需顯示回饋提示, true 顯示, false 不顯示

		/// <summary>
		/// Created anew for each URL launch in ExecuteFix; its tick handler stops it first, so it
		/// fires only once.
		/// </summary>
		private DispatcherTimer _transportTimer;
		[Import]
		private MiteVelToolkit.Logger.ILogger _logger = null;
		/// <summary>
		/// Holds the fix action between the URL launch and the delayed publish in
		/// PublishCommandTimer_Tick, which clears it afterwards.
		/// </summary>
		private FixActionKnowledge _solutionKnowledge = null;
		/// <summary>
		/// Problem id waiting to be highlighted; SetHightLightIssue uses it only when the old list
		/// had nothing selected or highlighted, and clears it once it matches.
		/// </summary>
		private string _highLightId = string.Empty;
		/// <summary>
		/// Returned by CanExecuteFixActions for every argument that is not refused first; it starts
		/// as true.
		/// </summary>
		private bool _executingFixAction = true;
        #endregion

        #region 屬性
        /// <summary>
        /// Commnd for click Solution
        /// </summary>
		public DelegateCommand<SolutionKnowledgeDecorator> ExecuteFixActionCommand { get; private set; }

        /// <summary>
        /// Select Problem
        /// </summary>
		public ProblemKnowledgeDecorator SelectedProblem { get; private set;}

        /// <summary>
        /// Select Solution
        /// </summary>
		public SolutionKnowledgeDecorator SelectedSolution { get; private set; }

		public SolutionKnowledgeDecorator maskSolutionItem;

        /// <summary>
        /// Inferences in TerraAPI
        /// </summary>
		public InferenceGram Inference { get; private set; }

        /// <summary>
        /// List of Problems for TerraPL
        /// </summary>
        public List<ProblemKnowledgeDecorator> TmpProblems { get; set; }

        /// <summary>
        /// List of Solutions for TerraPL
        /// </summary>
        public List<SolutionKnowledgeDecorator> TmpSolutions { get; set; }

        /// <summary>
        /// Title for Issues
        /// </summary>
		public string ProblemsHeaderText {
			get {
				return _problemsHeaderText;
			}
			set {
				_problemsHeaderText = value;
				OnPropertyChanged("ProblemsHeaderText");
			}
		}

        /// <summary>
        /// List of Problem object
        /// </summary>
		public ObservableCollection<ProblemKnowledgeDecorator> Problems {
			get { return _problems; }
            // Null assignments are ignored, so once a list has been set the property keeps
            // returning a list.
            set
            {
                if (value != null)
                {
                    _problems = value;
                    OnPropertyChanged("Problems");
                }
            }
		}

        /// <summary>
        /// Title for Issues
        /// </summary>
		public string IssuesTitle {
			get { return _issuesTitle; }
			set {
				_issuesTitle = value;
				OnPropertyChanged("IssuesTitle");
			}
		}

        /// <summary>
        /// Image width
        /// </summary>
		public double ImageWidth {
			get { return _imageWidth; }
			set {
				_imageWidth = value;
				OnPropertyChanged("ImageWidth");
			}
		}

        /// <summary>
        /// Issues count
        /// </summary>
		public int ProblemNum {
			get { return _problemNum; }
			set {
				_problemNum = value;
				OnPropertyChanged("ProblemNum");
			}
		}

        /// <summary>
        /// List of Solutions for current Problem
        /// </summary>
		public ObservableCollection<SolutionKnowledgeDecorator> SelectedProblemSolutions {
			get { return _selectedProblemSolutions; }
			set {	
					_selectedProblemSolutions = value;
					OnPropertyChanged("SelectedProblemSolutions");
			}
		}

        /// <summary>
        /// FilterPlugin Description
        /// </summary>
		public string FilterPluginDescription {
			get {
				// Unlike the other lookups in this class, this one passes null rather than "Terra"
				// as the first argument.
				return (string)_localizationService.GetLocalizedResource(null, "17.00_Title_1");
			}
		}

		/// <summary>
		/// Both mask windows are created with the view model; CloseMaskWindow closes whichever of
		/// them is visible.
		/// </summary>
		public MaskWindow mask = new TerraPL.View.MaskWindow();
		public MaskWindow maskPortrait = new TerraPL.View.MaskWindow();

        #endregion

		#region 事件

		/// <summary>
		/// Fired when Solutions related to a particular problem has completed
		/// </summary>
		public event SolutionsAddCompletedHandler OnSolutionsAddCompleted
		{
			// Lock-free add: it reads the current delegate, combines it with value, and
			// CompareExchange stores the result only if the field still holds what was read; if
			// another thread changed it first, the loop retries with the newer delegate.
			add
			{
				SolutionsAddCompletedHandler handler = SolutionsAddCompleted;
				SolutionsAddCompletedHandler assumed;
				do
				{
					assumed = handler;
					SolutionsAddCompletedHandler newHandler = (SolutionsAddCompletedHandler)System.Delegate.Combine(assumed, value);
					handler = System.Threading.Interlocked.CompareExchange(ref SolutionsAddCompleted, newHandler, assumed);
				} while (handler != assumed);
			}
			// Same compare-and-swap loop as add, using Delegate.Remove; removing a handler that is
			// not present leaves the list as it was.
			remove
			{
				SolutionsAddCompletedHandler handler = SolutionsAddCompleted;
				SolutionsAddCompletedHandler assumed;
				do
				{
					assumed = handler;
					SolutionsAddCompletedHandler newHandler = (SolutionsAddCompletedHandler)System.Delegate.Remove(assumed, value);
					handler = System.Threading.Interlocked.CompareExchange(ref SolutionsAddCompleted, newHandler, assumed);
				} while (handler != assumed);
			}
		}

		/// <summary>
		/// Fired when Problems has completed
		/// </summary>
		public event ProblemsAddCompletedHandler OnProblemsAddCompleted
		{
			// Same lock-free combine-and-retry pattern as OnSolutionsAddCompleted, applied to the
			// problems event.
			add
			{
				ProblemsAddCompletedHandler handler = ProblemsAddCompleted;
				ProblemsAddCompletedHandler assumed;
				
				do
				{
					assumed = handler;
					ProblemsAddCompletedHandler newHandler = (ProblemsAddCompletedHandler)System.Delegate.Combine(assumed, value);
					handler = System.Threading.Interlocked.CompareExchange(ref ProblemsAddCompleted, newHandler, assumed);
				} while (handler != assumed);
			}
			remove
			{
				ProblemsAddCompletedHandler handler = ProblemsAddCompleted;
				ProblemsAddCompletedHandler assumed;
				
				do
				{
					assumed = handler;
					ProblemsAddCompletedHandler newHandler = (ProblemsAddCompletedHandler)System.Delegate.Remove(assumed, value);
					handler = System.Threading.Interlocked.CompareExchange(ref ProblemsAddCompleted, newHandler, assumed);
				} while (handler != assumed);
			}
		}

		#endregion

		/// <summary>
		/// MEF assigns imported fields only after the constructor has returned, so each import used
		/// here is resolved through ApplicationService while it is still null.
		/// </summary>
		[ImportingConstructor]
		public ProblemAndSolutionViewModel()
		{
            if (_inferenceProvider == null)
            {
                _inferenceProvider = ApplicationService.GetInstanceOf<IInferenceProvider>();
            }

			if (_localizationService == null)
			{
				_localizationService = ApplicationService.GetInstanceOf<ILocalizationService>();
			}

			if (_localizationSupport == null)
			{
				_localizationSupport = ApplicationService.GetInstanceOf<ILocalizationSupport>();
			}

			if (string.IsNullOrEmpty(_problemsHeaderText))
			{
				var tmpLocalizationString = (string)_localizationService.GetLocalizedResource("Terra", "17.00_SubTitle_1a");
				// The header starts out formatted with a count of "0" until GetIssueTitle sets it
				// from real data.
				_problemsHeaderText = string.Format( tmpLocalizationString, "0");
			}

			if (_feedbackProvider == null)
			{
				_feedbackProvider = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<IFeedbackProvider>();
			}

			// The feedback event records which fix and problem a later Yes, No or Close answer
			// refers to.
			_feedbackProvider.GetUserFeedbackEvent += feedbackProvider_GetUserFeedbackEvent;

			MiteVelToolkit.App.CrossModuleCommunication<CommandLineParametersXME>.Subscribe(SaveUserFeedback);

			ExecuteFixActionCommand = new DelegateCommand<SolutionKnowledgeDecorator>(ExecuteSolution, CanExecuteFixActions);

            // Cross-plugin commands are delivered on the plugin thread, so their handlers marshal
            // UI work through UIDispatcher.
            CrossModuleCommunication<CrossPluginCommandXME>.Subscribe(OnCrossPluginCommand, DispatchThread.PluginThread);

			if (_logger == null)
			{
				_logger = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<ILogger>();
			}

            // Subscribes first and then replays the current inference, so an instance created
            // after an inference already exists still fills its lists.
            _inferenceProvider.InferenceChanged += OnInferenceChanged;
            if (_inferenceProvider.Inferences != null)
                OnInferenceChanged(_inferenceProvider.Inferences);
		}

        /// <summary>
        /// Run Task to procedure AddIssuesItemTask
        /// </summary>
		public void StartAddIssuesItemTask()
		{
			try
			{
				// A task counts as running unless it is Canceled, RanToCompletion or Faulted; such
				// a task is cancelled and given up to 50 ms to stop before a new one starts.
				if (task != null && task.Status != TaskStatus.Canceled && task.Status != TaskStatus.RanToCompletion && task.Status != TaskStatus.Faulted)
				{
					_cts.Cancel();
					if (task.Status != TaskStatus.Canceled)
					{
						task.Wait(50);
					}

					_cts = new CancellationTokenSource();
				}

				// The list is replaced before the task starts, so the task appends to an empty
				// collection.
				Problems = new ObservableCollection<ProblemKnowledgeDecorator>();
				task = new Task(() => {
				                	TransferTmpProblemList(_cts.Token);
				                }, _cts.Token);
				task.Start();
			}
			catch
			{
				_cts = new CancellationTokenSource();
			}
		}

		/// <summary>
		/// Select Problem from list
		/// </summary>
		/// <param name="problem">select problem</param>
		public void SelectProblem(ProblemKnowledge problem)
		{
			// Matches by Id against the displayed list, which may still be filling; if no item
			// matches, nothing changes.
			foreach (ProblemKnowledgeDecorator tmpProblem in this._problems) {
				if (tmpProblem.Knowledge.Id == problem.Id) {
					SelectProblem(tmpProblem);
					break;
				}
			}
		}

		/// <summary>
		/// Select Solution from list
		/// </summary>
		/// <param name="solution">select solution</param>
		public void SelectSolution(SolutionKnowledge solution)
		{
			foreach (SolutionKnowledgeDecorator tmpSolution in this._selectedProblemSolutions) {
				if (tmpSolution.Knowledge.Id == solution.Id) {
					SelectSolution(tmpSolution);
					break;
				}
			}
		}

		/// <summary>
		/// Click Solution in list
		/// </summary>
		/// <param name="solution">select solution</param>
		public void ClickSolution(SolutionKnowledge solution)
		{
			// SelectedSolution is assigned before DeselectClickSolutions clears every flag, so
			// that afterwards only this item carries ClickedSolution.
			foreach (SolutionKnowledgeDecorator tmpSolution in this._selectedProblemSolutions) {
				if (tmpSolution.Knowledge.Id == solution.Id) {
					SelectedSolution = tmpSolution;
					DeselectClickSolutions();
					SelectedSolution.ClickedSolution = true;
					break;
				}
			}
		}

		/// <summary>
		/// single Select Problem
		/// </summary>
		/// <param name="problem">select problem</param>
		/// <param name="isSelected"></param>
		public void SelectProblem(ProblemKnowledgeDecorator problem, bool isSelected = true)
		{
            // Choosing the problem that is already current only switches it between the Selected
            // state (isSelected true) and the IsHightLight state (false); its solution list is not
            // rebuilt.
            if (SelectedProblem != null && problem != null && SelectedProblem.Knowledge.Id != null && problem.Knowledge.Id != null && SelectedProblem.Knowledge.Id.Equals(problem.Knowledge.Id))
            {
                if(!isSelected)
                {
                    if(SelectedProblem.Selected)
                        SelectedProblem.Selected = false;
                    if(!SelectedProblem.IsHightLight)
                        SelectedProblem.IsHightLight = true;
                }else
                {
                    if(!SelectedProblem.Selected)
                        SelectedProblem.Selected = true;
                    if (SelectedProblem.IsHightLight)
                        SelectedProblem.IsHightLight = false;
                }
                return;
            }

            // DeselectProblems clears flags on TmpProblems; Problems holds the same decorator
            // instances, so the displayed items update as well.
            DeselectProblems();
            SelectedProblem = problem;

			if (isSelected)
				SelectedProblem.Selected = true;
			else
				SelectedProblem.IsHightLight = true;

			TmpSolutions = new List<SolutionKnowledgeDecorator>();
			// Ids that do not resolve give decorators with null Knowledge, and the check below
			// drops them.
			List<SolutionKnowledgeDecorator> solutions = problem.Knowledge.SolutionIds.ConvertAll(FixActionConverter);
            foreach (SolutionKnowledgeDecorator solution in solutions)
			{
                if (solution.Knowledge != null)
                {
                    // A known id keeps its stored flag when feedback is disabled or delayed, but
                    // always shows feedback when feedback is enabled with zero delay. A new id is
                    // stored as true, and an empty id leaves DisplayFeedback as it is. For
                    // example, id A stored as false with feedback disabled gives DisplayFeedback
                    // false, and CanExecuteFixActions then refuses A.
                    if (!string.IsNullOrEmpty(solution.Knowledge.Id) && solutionsExecuteState.ContainsKey(solution.Knowledge.Id))
                    {
                        if (!solution.Knowledge.UserFeedbackEnabled)
                        {
                            solution.DisplayFeedback = solutionsExecuteState[solution.Knowledge.Id];
                        }
                        else if (solution.Knowledge.UserFeedbackEnabled && solution.Knowledge.UserFeedbackDelay != 0)
                        {
                            solution.DisplayFeedback = solutionsExecuteState[solution.Knowledge.Id];
                        }
                        else
                        {
                            solution.DisplayFeedback = true;
                        }
                    }
                    else if (!string.IsNullOrEmpty(solution.Knowledge.Id))
                    {
                        solutionsExecuteState.Add(solution.Knowledge.Id, true);
                        solution.DisplayFeedback = true;
                    }

                    TmpSolutions.Add(solution);
                }
			}

			// The placeholder is added only when the problem lists no solution ids; if ids are
			// listed but none resolve, the list stays empty.
			if (problem.Knowledge.SolutionIds.Count == 0)
			{
				SolutionKnowledgeDecorator tmpSolution = new SolutionKnowledgeDecorator();
				tmpSolution.Knowledge = new UnknownSolutionKnowledge();
				tmpSolution.Knowledge.Title = (string)_localizationService.GetLocalizedResource("Terra", "17.00_SubTitle_5");
				tmpSolution.Knowledge.Description = (string)_localizationService.GetLocalizedResource("Terra", "17.00_SubDesc_5");
				TmpSolutions.Add(tmpSolution);
			}
			
			// OrderByDescending is stable, so solutions with equal FixProbability keep the order
			// of the problem's SolutionIds.
			TmpSolutions = TmpSolutions.OrderByDescending(s => s.Knowledge.FixProbability).ToList();

			SelectedProblemSolutions = new ObservableCollection<SolutionKnowledgeDecorator>();
			StartAddSolutionsItemTask();
		}

		/// <summary>
		/// single Select Solutions
		/// </summary>
		/// <param name="solution">solution</param>
		public void SelectSolution(SolutionKnowledgeDecorator solution)
		{
			DeselectSolutions();
			SelectedSolution = solution;

			// A null or whitespace-only prompt on the knowledge falls back to the localized
			// default text.
			SelectedSolution.FeedbackText = string.IsNullOrWhiteSpace(solution.Knowledge.FeedbackPromptText) ? (string)_localizationService.GetLocalizedResource("", "17.00_Text_1") : solution.Knowledge.FeedbackPromptText;
			SelectedSolution.SelectedSolution = true;
		}

		/// <summary>
		/// Deselect Problem List
		/// </summary>
		public void DeselectProblems()
		{
			foreach (ProblemKnowledgeDecorator problem in this.TmpProblems) {
				problem.Selected = false;
				problem.IsHightLight = false;
			}
		}
		
		/// <summary>
		/// Deselect Solution List
		/// </summary>
		public void DeselectSolutions()
		{
			// Returns early when no solution list has been created yet.
			if (SelectedProblemSolutions == null) {
				return;
			}
			
			foreach (SolutionKnowledgeDecorator solution in this.SelectedProblemSolutions) {
				solution.SelectedSolution = false;
				solution.ClickedSolution = false;
			}
		}

        /// <summary>
        /// Erase Problem and Solutions lists for reset the interface
        /// </summary>
		public void ClearAll()
		{
			Problems = new ObservableCollection<ProblemKnowledgeDecorator>();
			SelectedProblemSolutions = new ObservableCollection<SolutionKnowledgeDecorator>();
		}

		/// <summary>
		/// Set Solution Display Feedback use knowledge Id
		/// </summary>
		/// <param name="knowledge"> solution knowledge</param>	
		public void SetSolutionDisplayFeedbackValue(FixActionKnowledge knowledge)
		{
			// Marks the first solution in TmpSolutions whose Id matches as no longer showing
			// feedback, both on the decorator and in the stored state, and CanExecuteFixActions
			// then refuses it. A null knowledge or a missing list does nothing.
			if (knowledge != null && TmpSolutions != null)
			{
				foreach(SolutionKnowledgeDecorator sd in TmpSolutions)
				{
					if (sd.Knowledge.Id.Equals(knowledge.Id))
					{
						if (!string.IsNullOrEmpty(sd.Knowledge.Id) && solutionsExecuteState.ContainsKey(sd.Knowledge.Id))
						{
							solutionsExecuteState[sd.Knowledge.Id] = false;
						}

						sd.DisplayFeedback = false;
						break;
					}
				}
			}
		}

		/// <summary>
		/// The id is only stored here; it is applied on the next inference change, and only if
		/// nothing was selected or highlighted then.
		/// </summary>
		public void SetHightLightIssue(string issueId)
		{
			_highLightId = issueId;
		}
		#region Private Methods
		/// <summary>
		/// 顯示問題是否幫忙解決, 按下"This fixed my issue"或"This did not fix my issue"這兩個按鍵的觸發事件
		/// </summary>
		/// <param name="xme">feedback xme: 1 -> Success = true (This fixed my issue), 2 -> Success = false (This did not fix my issue), 3 -> close</param>
		private void SaveUserFeedback(CommandLineParametersXME xme)
		{
            try
            {
                Feedback success;
                // The first parameter is compared with the Feedback enum names; any other text
                // becomes UnKnow. Only Yes marks the solution as done, which hides its feedback
                // prompt.
                if (xme.CommandLineParameters[0] == Feedback.Yes.ToString())
                {
                    success = Feedback.Yes;
                    SetSolutionDisplayFeedbackValue(feedbackknowledge);
                }
                else if (xme.CommandLineParameters[0] == Feedback.No.ToString())
                {
                    success = Feedback.No;
                }
                else if (xme.CommandLineParameters[0] == Feedback.Close.ToString())
                {
                    success = Feedback.Close;
                }
                else
                {
                    success = Feedback.UnKnow;
                }
                
                FeedbackHelper helper = new FeedbackHelper();
                helper.SaveFeedback(feedbackproblem, feedbackknowledge, success);
                // The mask stays open while a zero-delay feedback prompt is shown, and this answer
                // is what closes it.
                CloseMaskWindow();
            }
            catch(Exception ex)
            {
                if(_logger != null)
                    _logger.Log("TerraPL ProblemAndSolutionViewModel SaveUserFeedback has exception: " + ex.Message, Category.Exception, Priority.High);
            }
		}

		private void feedbackProvider_GetUserFeedbackEvent(FixActionKnowledge knowledge, ProblemKnowledge problem)
		{
			// Selects the matching entry in the displayed solutions, then keeps the pair for
			// SaveUserFeedback.
			SelectSolution(knowledge as SolutionKnowledge);

			feedbackknowledge = knowledge;
			feedbackproblem = problem;
		}

		private void TransportTimer_Tick(object sender, EventArgs e)
		{
			// Stopping first makes the timer fire only once.
			_transportTimer.Stop();

			//模擬TerraIHV正在執行, 直到step3完成, 再關閉這個視窗
			string[] param = { "-troubleshooter" };
			CommandLineParametersXME xme = new CommandLineParametersXME { CommandLineParameters = param };
			// SaveUserFeedback subscribes to this same message type in the constructor.
			CrossModuleCommunication<CommandLineParametersXME>.Publish(xme);

			Action action = () => { CloseMaskWindow(); };
			UIDispatcher.Invoke(action, DispatcherPriority.Normal, new object[0]);

		}

		private void ExecuteFix(SolutionKnowledgeDecorator solution, FixActionKnowledge solutionKnowledge)
		{
			// Progress text is shown on the decorator while the fix runs, and is cleared again on
			// every failure path below.
			if (solutionKnowledge != null && !string.IsNullOrEmpty(solutionKnowledge.ProgressText))
			{
				solution.ProcessText = solutionKnowledge.ProgressText;
			}

			if (solutionKnowledge == null)
			{
				//如果是Help Documnents bubble與transport to TerraIHV時, knowledge會是null
				CloseMaskWindow();
				return;
			}

			// A fix with a URL is opened in the browser, and its execute command is published
			// after a delay; a fix without a URL is sent to the main process at once.
			if (!string.IsNullOrEmpty(solutionKnowledge.Url))
			{
				ILaunchBrowser browser = ApplicationService.GetInstanceOf<ILaunchBrowser>();
				// If the connection is not allowed, the mask is closed and the progress text
				// cleared, and nothing is launched.
				if (!browser.IsConnectionAllowed(true, true))
				{
					CloseMaskWindow();
					if (solution != null && !string.IsNullOrEmpty(solution.ProcessText))
					{
						solution.ProcessText = string.Empty;
					}
					return;
				}

				try
				{
					// ProcessStartInfo with only a URL relies on shell execution, which opens the
					// URL with its default handler.
					Process.Start(new ProcessStartInfo(solutionKnowledge.Url));
					
					_solutionKnowledge = solutionKnowledge;
					
					_transportTimer = new DispatcherTimer();
					// Five seconds pass before PublishCommandTimer_Tick sends the execute command.
					_transportTimer.Interval = new TimeSpan(0, 0, 0, 5, 0);
					_transportTimer.Tick += PublishCommandTimer_Tick;
					_transportTimer.Start();
									
				}
				catch(Exception ex)
				{
					if (_logger != null)
						_logger.Log("TerraPL ProblemAndSolutionViewModel ExecuteFix has exception: " + ex.Message, Category.Exception, Priority.High);
					
					CloseMaskWindow();
					if (solution != null && !string.IsNullOrEmpty(solution.ProcessText))
					{
						solution.ProcessText = string.Empty;
					}
				}
			}
			else
			{
				// The payload pairs the fix with SelectedProblem, which must be set at this point.
				// The command name and target process must match what the main process listens
				// for.
				ScriptExecutionPayload sep = new ScriptExecutionPayload {FixAction = solutionKnowledge, Problem = SelectedProblem.Knowledge};
                MemoryStream ms = new MemoryStream();
				new BinaryFormatter().Serialize(ms, sep);

                CrossProcessCommandXME xme = new CrossProcessCommandXME();
                xme.Command = "ExecuteFixActionCommand";
                xme.TargetProcess = VCHostProcess.TerraMain;
                xme.Data = ms.ToArray();

                CrossModuleCommunication<CrossProcessCommandXME>.Publish(xme);
			}
		}

		private void PublishCommandTimer_Tick(object sender, EventArgs e) {
			_transportTimer.Stop();
			
			// Reads SelectedProblem when the timer ticks, so a selection change made within the
			// five seconds changes which problem is sent.
			ScriptExecutionPayload sep = new ScriptExecutionPayload {FixAction = _solutionKnowledge, Problem = SelectedProblem.Knowledge};
			MemoryStream ms = new MemoryStream();
			new BinaryFormatter().Serialize(ms, sep);
			
			CrossProcessCommandXME xme = new CrossProcessCommandXME();
			xme.Command = "ExecuteFixActionCommand";
			xme.TargetProcess = VCHostProcess.TerraMain;
			xme.Data = ms.ToArray();

			CrossModuleCommunication<CrossProcessCommandXME>.Publish(xme);
			_solutionKnowledge = null;
		}

		private void OnCrossPluginCommand(CrossPluginCommandXME cmd) {
			// Progress text on the selected solution is cleared for every incoming command, not
			// only for completion messages.
			if (SelectedSolution != null && !string.IsNullOrEmpty(SelectedSolution.ProcessText)) {
				SelectedSolution.ProcessText = string.Empty;
			}

			if (cmd.Command == "FixActionScriptExecutionCompleted") {
				byte[] data = cmd.Data as byte[];
				if (data == null) {
					if (_logger != null)
						_logger.Log("Data packet for command was empty!", Category.Debug, Priority.High);

					return;
				}

				MemoryStream serializedData = new MemoryStream(data);
				// The formatter's Binder decides which types the type names in the stream resolve
				// to during deserialization.
				object obj = new BinaryFormatter { Binder = new ScriptExecutionPayloadBinder() }.Deserialize(serializedData);
				ScriptExecutionPayload sep = obj as ScriptExecutionPayload;

				if (sep != null)
				{
					OnFixActionCompleted(sep.FixAction, sep.Problem);
				}
                else
                {
                    if (_logger != null)
                        _logger.Log("Return object from ProcessBridge was not the expected ActionSynchronizationObject type", Category.Debug, Priority.High);
                }
			}
		}

		/// <summary>
		/// Three outcomes: with feedback enabled and zero delay, the prompt is shown and the mask
		/// stays open until SaveUserFeedback; with a delay, the provider runs, the solution is
		/// marked and the mask is closed; with feedback disabled, the solution is marked and the
		/// mask is closed.
		/// </summary>
		private void OnFixActionCompleted(FixActionKnowledge fixAction, ProblemKnowledge problem) {
			if (fixAction.UserFeedbackEnabled)
			{
                if (fixAction.UserFeedbackDelay == 0)
				{
					PresentFeedback(fixAction, problem);
					return;
				}
				else
				{
					_feedbackProvider.Execute(fixAction, problem);
					
					SetSolutionDisplayFeedbackValue(fixAction);
					Action action = () => { CloseMaskWindow(); };
					UIDispatcher.Invoke(action, DispatcherPriority.Normal, new object[0]);
                }

			}
            else
			{
				SetSolutionDisplayFeedbackValue(fixAction);
				Action a = () => { CloseMaskWindow(); };
				UIDispatcher.Invoke(a, DispatcherPriority.Normal, new object[0]);
			}
		}

		private void PresentFeedback(FixActionKnowledge fixActionKnowledge, ProblemKnowledge problemKnowledge) {
			_feedbackProvider.Execute(fixActionKnowledge, problemKnowledge);
		}
		
		/// <summary>
		/// WPF windows must be closed on the thread that owns them, which is why
		/// OnFixActionCompleted and OnInferenceChanged call this through UIDispatcher.
		/// </summary>
		private void CloseMaskWindow() {
			if (SelectedSolution != null) {
				SelectedSolution.ClickedSolution = false;
			}
			
			if (mask != null && mask.IsVisible) {
				mask.Close();
			}
			

			if (maskPortrait != null && maskPortrait.IsVisible) {
				maskPortrait.Close();
			}
		}

		/// <summary>
		/// A null argument falls through to _executingFixAction; a solution whose DisplayFeedback
		/// is false is always refused.
		/// </summary>
		private bool CanExecuteFixActions(SolutionKnowledgeDecorator arg)
		{
			if (arg != null) {
				if (!arg.DisplayFeedback) {
					return false;
				}
			}
			return _executingFixAction;
		}

		/// <summary>
		/// Adds one item per call at the shared _transformIndex through the UI dispatcher and
		/// returns true; when the index reaches the end, it resets the index and returns false.
		/// </summary>
		private bool TransitionProblem<T>(ObservableCollection<T> destList, List<T> srcList) {
			if (destList == null) {
				destList = new ObservableCollection<T>();
			}

			if (_transformIndex < srcList.Count) {
				Action action = () => { destList.Add(srcList[_transformIndex]); _transformIndex++; };
				UIDispatcher.Invoke(action, DispatcherPriority.Normal, new object[0]);
				return true;
			}
			
			srcList = null;
			_transformIndex = 0;
			return false;
		}

		private void OnInferenceChanged(InferenceGram newInference)
		{
			if (newInference == null) return;

			// A CompareList result of 0 for both problems and solutions means the inference is
			// unchanged, and the rebuild is skipped.
			if (Inference != null && InferenceGram.CompareList(Inference.Problems, newInference.Problems) == 0 && InferenceGram.CompareList(Inference.Solutions, newInference.Solutions) == 0)
			{
				return;
			}

			Action a = () => { CloseMaskWindow(); };
			UIDispatcher.Invoke(a, DispatcherPriority.Normal, new object[0]);

			DeselectSolutions();
			Inference = newInference;

			// Must run before ProblemNum and GetIssueTitle, because both read the TmpProblems list
			// it rebuilds.
			SetHightLightIssue();
			
			// The count minus one: the placeholder alone gives 0, and three problems give 2.
			ProblemNum = TmpProblems.Count() - 1;
			GetIssueTitle();
				
			Problems = new ObservableCollection<ProblemKnowledgeDecorator>();
			StartAddIssuesItemTask();
			
		}
		
		
		/// <summary>
		/// TerraAPI 執行設定要放回來的問題是哪一個
		/// *TerraAPI 在重新執行探勘只會要求被高亮度的問題, 而不綁定哪一個問題被選取, 或被空白焦點選取
		/// *bug#3894
		/// </summary>
		private void SetHightLightIssue()
		{
			bool selectedProblem = false;
			bool isHightLight = false;
			string selectedProblemKnowledgeID = string.Empty;
			string previousProblemKnowledgeID = string.Empty;

			if (TmpProblems != null)
			{
				// A highlighted problem takes precedence over a selected one. The previous item's
				// id is recorded so that a neighbour can take over if this problem disappears.
				// isHightLight set to true here means the state to restore is Selected.
				if (TmpProblems.Where(p => p.IsHightLight).Any())
				{
					selectedProblem = true;
					isHightLight = false;
					
					selectedProblemKnowledgeID = TmpProblems.Where(p => p.IsHightLight).First().Knowledge.Id;
					if (TmpProblems.FindIndex(p => p.IsHightLight) > 0)
					{
						previousProblemKnowledgeID = TmpProblems[TmpProblems.FindIndex(p => p.IsHightLight) - 1].Knowledge.Id;
					}
				}
				else if (TmpProblems.Where(p => p.Selected).Any())
				{
					selectedProblem = true;
					isHightLight = true;
					
					selectedProblemKnowledgeID = TmpProblems.Where(p => p.Selected).First().Knowledge.Id;
					if (TmpProblems.FindIndex(p => p.Selected) > 0)
					{
						previousProblemKnowledgeID = TmpProblems[TmpProblems.FindIndex(p => p.Selected) - 1].Knowledge.Id;
					}
				}
				else
				{
					selectedProblem = false;
				}
			}

			TmpProblems = new List<ProblemKnowledgeDecorator>();
			// With fewer than two problems (zero or one), the list holds only the placeholder,
			// which takes over the previous selection or highlight; a single real problem is not
			// listed.
			if (Inference.Problems.ConvertAll(ProblemConverter).Count < 2) {
				ProblemKnowledgeDecorator tempProblem = new ProblemKnowledgeDecorator();
				tempProblem.Knowledge = new UnknownProblemKnowledge();
				tempProblem.Knowledge.Title = (string)_localizationService.GetLocalizedResource("Terra", "17.00_SubTitle_3");
				tempProblem.Knowledge.Description = (string)_localizationService.GetLocalizedResource("Terra", "17.00_SubDesc_3");
				if (selectedProblem)
				{
					if (isHightLight)
					{
						tempProblem.Selected = true;
					}
					else
					{
						tempProblem.IsHightLight = true;
					}
				}
				TmpProblems.Add(tempProblem);
			}
			else
			{
				if (selectedProblem)
				{
					// hasSelected stays true when the old id is missing from the new inference.
					bool hasSelected = true;
					selectedProblem = false;
					
					foreach (ProblemKnowledgeDecorator problemkdc in Inference.Problems.ConvertAll(ProblemConverter))
					{
						if (problemkdc.Knowledge.Id == selectedProblemKnowledgeID)
						{
							if (isHightLight)
							{
								problemkdc.Selected = true;
							}
							else
							{
								problemkdc.IsHightLight = true;
							}
							
							hasSelected = false;
						}
						TmpProblems.Add(problemkdc);
					}

					// Sorting happens before the fallback, so "first" means the highest Severity.
					// For example, with old order A, B, C and B selected, a new inference without
					// B selects A; if A is gone too, the top item is selected.
					TmpProblems = TmpProblems.OrderByDescending(s => s.Knowledge.Severity).ToList();
					if (hasSelected)
					{
						if (TmpProblems.Where(p => p.Knowledge.Id == previousProblemKnowledgeID).Any())
						{
							if (isHightLight)
							{
								TmpProblems.Where(p => p.Knowledge.Id == previousProblemKnowledgeID).First().Selected = true;
							}
							else
							{
								TmpProblems.Where(p => p.Knowledge.Id == previousProblemKnowledgeID).First().IsHightLight = true;
							}
						}
						else
						{
							if (isHightLight)
							{
								TmpProblems[0].Selected = true;
							}
							else
							{
								TmpProblems[0].IsHightLight = true;
							}
						}
					}
				}
				else
				{
					foreach (ProblemKnowledgeDecorator problemkdc in Inference.Problems.ConvertAll(ProblemConverter))
					{
						// The pending id is used at most once: it is cleared on a match and stays
						// pending if nothing matches.
						if (!string.IsNullOrEmpty(_highLightId) && problemkdc.Knowledge != null && problemkdc.Knowledge.Id == _highLightId)
						{
							problemkdc.IsHightLight = true;
							_highLightId = string.Empty;
						}

						TmpProblems.Add(problemkdc);
					}

					TmpProblems = TmpProblems.OrderByDescending(s => s.Knowledge.Severity).ToList();
				}
			}
		}

		/// <summary>
		/// 取得 Issues 的標題
		/// *bug#3902
		/// </summary>
		private void GetIssueTitle()
		{
			string langPath = _localizationSupport.GetLangPath();
			string localizationString = string.Empty;

			// For a cs-CZ language path, the title and format pair depends on the count: up to 1,
			// 2 to 4, and 5 or more.
			if (!string.IsNullOrEmpty(langPath) && langPath.Contains("cs-CZ"))
			{
                if (ProblemNum <= 1)
                {
					IssuesTitle = (string)_localizationService.GetLocalizedResource("Terra", "17.00_SubTitle_1");
					localizationString = (string)_localizationService.GetLocalizedResource("Terra", "17.00_SubTitle_1a");
				}
				else if (ProblemNum <= 4)
				{
					IssuesTitle = (string)_localizationService.GetLocalizedResource("Terra", "17.00_SubTitle_1b");
					localizationString = (string)_localizationService.GetLocalizedResource("Terra", "17.00_SubTitle_1a1");
				}
				else
				{
					IssuesTitle = (string)_localizationService.GetLocalizedResource("Terra", "17.00_SubTitle_1c");
					localizationString = (string)_localizationService.GetLocalizedResource("Terra", "17.00_SubTitle_1a2");
				}
			}
			else
			{
				IssuesTitle = (string)_localizationService.GetLocalizedResource("Terra", "17.00_SubTitle_1");
				localizationString = (string)_localizationService.GetLocalizedResource("Terra", "17.00_SubTitle_1a");
			}
			
			// Uses the same count minus one as ProblemNum.
			ProblemsHeaderText = string.Format(localizationString, TmpProblems.Count() - 1);
		}
		
		/// <summary>
		/// Runs on the task thread. Each item waits about 500 ms in ten 50 ms sleeps, checking the
		/// token between them, so a cancel is noticed within about 50 ms; four problems take about
		/// two seconds.
		/// </summary>
		private void TransferTmpProblemList (object tk) {
			CancellationToken token = default(CancellationToken);
			if(tk != null)
				token = (CancellationToken)tk;

			foreach (ProblemKnowledgeDecorator item in TmpProblems)
			{
				if (token.IsCancellationRequested)
				{
					return;
				}

				for (int i = 10; i > 0 && !token.IsCancellationRequested; i--)
				{
					System.Threading.Thread.Sleep(50);
				}

				if (token.IsCancellationRequested)
				{
					return;
				}

				Action action = () => { Problems.Add(item); };

				// Invoke is synchronous and runs the add on the UI thread, which the bound
				// collection needs.
				UIDispatcher.Invoke(action, DispatcherPriority.Normal, new object[0]);
				
				if (token.IsCancellationRequested)
				{
					return;
				}

				OnPropertyChanged("Problems");
			}

			// After a full pass, the state kept by SetHightLightIssue is re-applied: the first
			// Selected problem, otherwise the first highlighted one with isSelected false, and
			// either call starts filling the solutions. A cancelled pass returns before this point
			// and before the event.
			if (Problems.Any())
			{
				if (TmpProblems.Where(p => p.Selected).Any())
				{
					SelectProblem(TmpProblems.Where(p => p.Selected).First());
				}
				else if (TmpProblems.Where(p => p.IsHightLight).Any())
				{
					SelectProblem(TmpProblems.Where(p => p.IsHightLight).First(), false);
				}
			}

			if (ProblemsAddCompleted != null) {
				// Raised on the task thread with null event arguments.
				ProblemsAddCompleted(this, null);
			}
		}

        private void StartAddSolutionsItemTask()
		{
			try
			{
				// Same cancel-wait-replace sequence as StartAddIssuesItemTask, but with its own
				// token source, so problem and solution fills are cancelled independently.
				if (taskSolution != null && taskSolution.Status != TaskStatus.Canceled && taskSolution.Status != TaskStatus.RanToCompletion && taskSolution.Status != TaskStatus.Faulted)
				{
					_ctsSolution.Cancel();
					if (taskSolution.Status != TaskStatus.Canceled)
					{
						taskSolution.Wait(50);
					}

					_ctsSolution = new CancellationTokenSource();
				}

				SelectedProblemSolutions = new ObservableCollection<SolutionKnowledgeDecorator>();
				taskSolution = new Task(() => {
				                	TransferTmpSolutionList(_ctsSolution.Token);
				                }, _ctsSolution.Token);
				taskSolution.Start();
			}
			catch
			{
				_ctsSolution = new CancellationTokenSource();
			}

		}

        private void TransferTmpSolutionList(object tk)
		{
            CancellationToken token = default(CancellationToken);
            if (tk != null)
                token = (CancellationToken)tk;

			// Same roughly 500 ms pacing per item as the problem fill; the token is checked again
			// just before the UI-thread add.
			foreach (SolutionKnowledgeDecorator item in TmpSolutions)
			{
				if (token.IsCancellationRequested)
				{
					return;
				}

				for (int i = 10; i > 0 && !token.IsCancellationRequested; i--)
				{
					System.Threading.Thread.Sleep(50);
				}

				if (token.IsCancellationRequested)
				{
					return;
				}
				
				Action action = () => { SelectedProblemSolutions.Add(item); };

				if (token.IsCancellationRequested)
				{
					return;
				}

				UIDispatcher.Invoke(action, DispatcherPriority.Normal, new object[0]);
				OnPropertyChanged("SelectedProblemSolutions");
			}

            // Only a pass that is not cancelled reaches this point and raises the event, on the
            // task thread with null arguments.
            if (SolutionsAddCompleted != null)
            {
				SolutionsAddCompleted(this, null);
            }
		}

        /// <summary>
        /// Each call wraps the knowledge in a new decorator with cleared flags, so
        /// SetHightLightIssue sets its flags on new objects.
        /// </summary>
        private ProblemKnowledgeDecorator ProblemConverter(ProblemKnowledge input)
		{
			return new ProblemKnowledgeDecorator
			{
				Knowledge = input
			};
		}

        private SolutionKnowledgeDecorator FixActionConverter(string fixActionId)
		{
			SolutionKnowledgeDecorator sd;
			try
			{
				// Looks up the provider's current Inferences rather than this.Inference. No match
				// gives null Knowledge; duplicate ids or missing inferences throw and are caught,
				// which also leaves Knowledge null.
				SolutionKnowledge sk = _inferenceProvider.Inferences.Solutions.SingleOrDefault(f => f.Id == fixActionId);
				sd = new SolutionKnowledgeDecorator { Knowledge = sk };
			}
			catch
			{
				sd = new SolutionKnowledgeDecorator();
			}
			
			return sd;
		}

		/// <summary>
		/// Clears both the click and the selection flags on every displayed solution.
		/// </summary>
		private void DeselectClickSolutions() {
			foreach (SolutionKnowledgeDecorator solution in this.SelectedProblemSolutions) {
				solution.ClickedSolution = false;
				solution.SelectedSolution = false;
			}
		}
		#endregion
	}
}
