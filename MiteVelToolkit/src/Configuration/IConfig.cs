using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;

namespace MiteVelToolkit.Configuration
{
    /// <summary>
    /// A settings page of a plug-in, shown as a tab of the shell's settings dialog.
    /// </summary>
    public interface IConfig
    {
        Window ParentWindow { get; set; }
        bool RequiresAdminPrivileges { get; }
        string HelpFilePath { get; }
        int HelpFileIndex { get; }

        UIElement GetConfigView();
        void SaveConfigView(Window configurationWindow);
        void RestoreConfigView();
        void Cancel();
    }

    /// <summary>
    /// What ConfigExport says of a settings page. With ValidateShowProperty ("section.key") the
    /// page shows only while that setting equals ValidateShowValue.
    /// </summary>
    public interface IConfigMetadata
    {
        string Category { get; }
        string DisplayNameKey { get; }
        string PluginName { get; }
        int UIPriority { get; }

        [DefaultValue(null)]
        string ValidateShowProperty { get; }

        [DefaultValue(null)]
        string ValidateShowValue { get; }
    }

    /// <summary>Exports a settings page as IConfig.</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ConfigExportAttribute : ExportAttribute
    {
        public ConfigExportAttribute(string category, string displayNameKey, string pluginName, int uiPriority,
            string validateShowProperty, string validateShowValue)
            : base(typeof(IConfig))
        {
            Category = category;
            DisplayNameKey = displayNameKey;
            PluginName = pluginName;
            UIPriority = uiPriority;
            ValidateShowProperty = validateShowProperty;
            ValidateShowValue = validateShowValue;
        }

        public string Category { get; private set; }
        public string DisplayNameKey { get; private set; }
        public string PluginName { get; private set; }
        public int UIPriority { get; private set; }
        public string ValidateShowProperty { get; private set; }
        public string ValidateShowValue { get; private set; }
    }

    /// <summary>Shows a settings page in the settings dialog.</summary>
    public interface IConfigNavigationManager
    {
        void NavigateToConfig(string menuTitle, Lazy<IConfig> config);
    }

    /// <summary>The part of the settings dialog that hosts the pages.</summary>
    public interface IConfigNavigationPage
    {
        object GetView();
        void SetConfigNavigationManager(IConfigNavigationManager manager);
    }
}
