/*
 * Exported view model that only stores the configuration navigation manager passed to
 * SetNavigationManager; this class never reads the stored manager again.
 */
using System.Windows.Controls;
using System.ComponentModel.Composition;
using MiteVelToolkit.Configuration;

namespace NorlaLia.ViewModel
{
    [Export]
    public class ConfigDetailViewModel
    {
        #region Fields
        private IConfigNavigationManager _navMgr = null;
        #endregion Fields

        #region Constructor
        public ConfigDetailViewModel()
        {
        }
        #endregion Constructor

        #region Public Methods
        public void SetNavigationManager(IConfigNavigationManager navManager)
        {
            _navMgr = navManager;
        }
        #endregion Public Methods
    }
}
