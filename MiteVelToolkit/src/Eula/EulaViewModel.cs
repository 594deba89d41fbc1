using System.IO;
using System.Windows;
using Microsoft.Win32;
using MiteVelToolkit.Localization;

namespace MiteVelToolkit.Eula
{
    /// <summary>The licence agreements the suite shows.</summary>
    public enum EulaType
    {
        /// <summary>The suite's own agreement, shown from the help menu.</summary>
        AboutEula,

        /// <summary>The agreement of the hard-disk test tool, accepted before its first test.</summary>
        HDD
    }

    /// <summary>
    /// Shows a licence agreement and keeps whether the user accepted it. The text is
    /// EULA_&lt;type&gt;.txt in the language folder; the answer is kept per user under
    /// HKCU\Software\PELVOVAN Care\Eula.
    /// </summary>
    public class EulaViewModel
    {
        public const string REGISTRY_KEY = @"Software\PELVOVAN Care\Eula";

        private readonly EulaType _type;

        /// <summary>From the help menu the agreement is shown the same way.</summary>
        public EulaViewModel(EulaType type, bool fromHelpMenu = false)
        {
            _type = type;
        }

        /// <summary>
        /// With mustAccept, true once the user has accepted the agreement, now or before; the user
        /// is asked when not yet. Without, the agreement is only shown, and the answer kept stays.
        /// </summary>
        public bool VerifyEula(bool mustAccept)
        {
            bool accepted = IsAccepted();
            if (mustAccept && accepted)
            {
                return true;
            }

            var localization = new LocalizationSupport();
            string file = Path.Combine(localization.GetLangPath(), "EULA_" + _type + ".txt");
            string text = File.Exists(file) ? File.ReadAllText(file) : string.Empty;

            if (!mustAccept)
            {
                MessageBox.Show(text, _type.ToString(), MessageBoxButton.OK);
                return accepted;
            }

            if (MessageBox.Show(text, _type.ToString(), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
            {
                return false;
            }
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(REGISTRY_KEY))
            {
                key.SetValue(_type.ToString(), 1, RegistryValueKind.DWord);
            }
            return true;
        }

        private bool IsAccepted()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(REGISTRY_KEY))
            {
                return key != null && (key.GetValue(_type.ToString()) as int?) == 1;
            }
        }
    }
}
