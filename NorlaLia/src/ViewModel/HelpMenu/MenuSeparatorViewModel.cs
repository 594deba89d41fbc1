/*
 * Shared MEF help-menu item exported with the text "-"; its command is null, so it has nothing to
 * run. Initialize only sets IsInitialized, and IsEnabled is always true.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Input;
using MiteVelToolkit.HelpMenu;
namespace NorlaLia.ViewModel.HelpMenu
{
	[HelpMenuExport("", "-", 70, false), PartCreationPolicy(CreationPolicy.Shared)]
	public class MenuSeparatorViewModel : IHelpMenuItem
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
		public MenuSeparatorViewModel()
		{
			HelpItemCommand = null;
		}
		public void Initialize()
		{
			IsInitialized = true;
		}
	}
}
