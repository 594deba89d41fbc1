using System;
using Microsoft.Win32;

namespace MiteVelToolkit.VGNotification
{
    /// <summary>
    /// The notifications the suite leaves on the PELVOVAN Gate (the launcher bar), one per category
    /// ("CreateDisc", "AtoNose"). The Gate shows the values of the user's key
    /// Software\Sony Corporation\PELVOVAN Gate\Notifications, a value per category.
    /// </summary>
    public class VGNotification
    {
        private const string NOTIFICATIONS_KEY = @"Software\Sony Corporation\PELVOVAN Gate\Notifications";

        /// <summary>Removes the category's notification; false when there was none.</summary>
        public bool RemoveNotification(string category)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(NOTIFICATIONS_KEY, true))
                {
                    if (key == null || key.GetValue(category) == null)
                    {
                        return false;
                    }
                    key.DeleteValue(category);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
