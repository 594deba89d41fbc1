using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Input;

namespace MiteVelToolkit.HelpMenu
{
    /// <summary>
    /// An entry of the shell's help menu. The shell creates its MenuItem (or Separator) and
    /// calls Initialize once it is in the menu.
    /// </summary>
    public interface IHelpMenuItem
    {
        ICommand HelpItemCommand { get; set; }
        bool IsInitialized { get; }
        bool IsEnabled { get; }
        MenuItem MenuItem { get; set; }
        Separator Separator { get; set; }
        void Initialize();
    }

    /// <summary>
    /// What HelpMenuExport says of an entry. DisplayNameKey "-" is a separator; an entry that
    /// MustValidate shows only once it has a command.
    /// </summary>
    public interface IHelpMenuItemMetadata
    {
        string PluginName { get; }
        string DisplayNameKey { get; }
        int UIPriority { get; }

        [DefaultValue(false)]
        bool MustValidate { get; }
    }

    /// <summary>Exports an entry of the help menu.</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class HelpMenuExportAttribute : ExportAttribute
    {
        public HelpMenuExportAttribute(string pluginName, string displayNameKey, int uiPriority, bool mustValidate)
            : base(typeof(IHelpMenuItem))
        {
            PluginName = pluginName;
            DisplayNameKey = displayNameKey;
            UIPriority = uiPriority;
            MustValidate = mustValidate;
        }

        public string PluginName { get; private set; }
        public string DisplayNameKey { get; private set; }
        public int UIPriority { get; private set; }
        public bool MustValidate { get; private set; }
    }
}
