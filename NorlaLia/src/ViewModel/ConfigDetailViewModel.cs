/*
 * MEF-exported view model that only stores the configuration navigation manager passed to
 * SetNavigationManager.
 */
using System.ComponentModel.Composition;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Configuration;
namespace NorlaLia.ViewModel
{
	[Export]
	public class ConfigDetailViewModel
	{
		private IConfigNavigationManager _navMgr;
		public ConfigDetailViewModel()
		{
		}
		public void SetNavigationManager(IConfigNavigationManager navManager)
		{
			_navMgr = navManager;
		}
	}
}
