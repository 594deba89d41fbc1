using System.Windows;
using System.Windows.Input;

namespace AdvancedToolsPL.Model
{
    /// <summary>
    /// A test another plug-in adds to the diagnostics page, as the page lists it.
    /// </summary>
    public class DiagnosticsExtensionItem
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public UIElement Visual { get; set; }
        public ICommand ExecuteDiagnosticCommand { get; set; }
    }
}
