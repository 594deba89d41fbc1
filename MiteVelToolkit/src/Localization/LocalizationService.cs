/*
 * Keeps one ResourceManager per plug-in name and answers each lookup from the asking plug-in's
 * resources, then the host's (stored under ""), in the culture last given to SetUICulture. Both
 * GetLocalizedResource forms go through Find and Lookup, so they search the same way.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Resources;
using System.Threading;

namespace MiteVelToolkit.Localization
{
    /// <summary>
    /// Looks texts up in the resources of the plug-in that asks, then in the host's, in the UI
    /// culture the host has set.
    /// </summary>
    [Export(typeof(ILocalizationService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LocalizationService : ILocalizationService
    {
        /// <summary>
        /// Names match ignoring case; null can't be a key, so the host's resources go under "".
        /// </summary>
        private readonly Dictionary<string, ResourceManager> _resources = new Dictionary<string, ResourceManager>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds the creating thread's UI culture until SetUICulture replaces it.
        /// </summary>
        private CultureInfo _culture = CultureInfo.CurrentUICulture;

        public LocalizationScope LocalizationScope { get; set; }

        public void SetUICulture(CultureInfo culture)
        {
            _culture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }

        public string UICulture
        {
            get { return _culture.Name; }
        }

        public void AssignResourcesForPlugin(string pluginName, ResourceManager resourceManager)
        {
            lock (_resources)
            {
                // Registering a name again replaces its earlier resources.
                _resources[pluginName ?? string.Empty] = resourceManager;
            }
        }

        public string GetLocalizedResource(string pluginName, string key)
        {
            object value = Find(pluginName, key);
            return value != null ? value.ToString() : key;
        }

        public T GetLocalizedResource<T>(string pluginName, string key)
        {
            object value = Find(pluginName, key);
            if (value is T)
            {
                return (T)value;
            }
            if (typeof(T) == typeof(string))
            {
                // With T string, a missing key gives the key back, as the string form does; any
                // other unmatched T gives default(T).
                return (T)(object)(value != null ? value.ToString() : key);
            }
            return default(T);
        }

        private object Find(string pluginName, string key)
        {
            if (key == null)
            {
                return null;
            }
            ResourceManager plugin, host;
            // Only the dictionary reads are locked; GetObject runs outside the lock.
            lock (_resources)
            {
                _resources.TryGetValue(pluginName ?? string.Empty, out plugin);
                _resources.TryGetValue(string.Empty, out host);
            }
            // The plug-in's resource wins; with a null or unregistered name, only the host's can
            // answer.
            return Lookup(plugin, key) ?? Lookup(host, key);
        }

        private object Lookup(ResourceManager resources, string key)
        {
            if (resources == null)
            {
                return null;
            }
            try
            {
                return resources.GetObject(key, _culture);
            }
            catch (MissingManifestResourceException)
            {
                // A manager with no resource set for the culture or its fallbacks counts as not
                // found.
                return null;
            }
        }
    }
}
