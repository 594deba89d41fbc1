/*
 * Shared MEF help-menu item whose command resolves ILaunchHelp from AppCore at click time and
 * shows help with index 0. IsEnabled is always true, and Initialize only sets IsInitialized.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Input;
using MiteVelToolkit.App;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.HelpMenu;
using MiteVelToolkit.ShowHelp;
namespace NorlaLia.ViewModel.HelpMenu
{
	[HelpMenuExport("", "01.3.1_MenuOption_2", 10, false), PartCreationPolicy(CreationPolicy.Shared)]
	public class HelpDisplayViewModel : IHelpMenuItem
	{
		public ICommand HelpItemCommand
		{
			get;
			set;
		}
		public bool IsInitialized
		{
			get;
			private set;
		}
		public bool IsEnabled
		{
			get
			{
				return true;
			}
		}
		public MenuItem MenuItem
		{
			get;
			set;
		}
		public Separator Separator
		{
			get;
			set;
		}
		public HelpDisplayViewModel()
		{
			HelpItemCommand = new DelegateCommand(DisplayHelp, MiteVelToolkit.StateManager.LockType.Background);
		}
		public void Initialize()
		{
			IsInitialized = true;
		}
		private void DisplayHelp()
		{
			// The service is resolved on each click, not when the item is constructed.
			ILaunchHelp launchHelp = AppCore.ApplicationService.GetInstanceOf<ILaunchHelp>();
			launchHelp.ShowHelp(0);
		}
	}
}
