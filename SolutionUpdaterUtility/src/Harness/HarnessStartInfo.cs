/*
 * Describes one harness run: the plugins to load, the folder tree they are searched under, the log
 * name, and whether loaded modules are initialized.
 */
using System.Collections.Generic;

namespace Solution.Updater.Utility.Harness
{
    public class HarnessStartInfo
    {
        public HarnessStartInfo()
        {
            Plugins = new List<SimplePluginDefinition>();
        }
        public List<SimplePluginDefinition> Plugins { get; private set; }
        public string LogName { get; set; }
        public string RootPluginFolder { get; set; }
        public bool InitializePlugins { get; set; }
    }

    public class SimplePluginDefinition
    {
        public SimplePluginDefinition(string pluginName, Aspect pluginAspect)
        {
            PluginName = pluginName;
            PluginAspect = pluginAspect;
        }
        public string PluginName { get; private set; }
        public Aspect PluginAspect { get; private set; }
    }
    /// <summary>
    /// The member name is appended to the plugin name to form the assembly file name, so Foo with
    /// BL gives FooBL.dll.
    /// </summary>
    public enum Aspect
    {
        BL,
        PL
    }
}
