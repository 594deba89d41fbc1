using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Linq;

namespace MiteVelToolkit.Plugins
{
    /// <summary>
    /// Screens are exported as IPlugin and named by PluginExport's ViewName. This answers an import
    /// of a screen by that name ([Import("ContactSonyView")] Lazy&lt;IPlugin, IPluginMetadata&gt;,
    /// GetInstanceOf&lt;IPlugin, IPluginMetadata&gt;("ContactSonyView")) with the screen of that name.
    /// </summary>
    public class PluginViewExportProvider : ExportProvider
    {
        private static readonly string PluginContract = AttributedModelServices.GetContractName(typeof(IPlugin));

        /// <summary>Where the screens are found: the container this provider serves.</summary>
        public ExportProvider SourceProvider { get; set; }

        protected override IEnumerable<Export> GetExportsCore(ImportDefinition definition, AtomicComposition atomicComposition)
        {
            var import = definition as ContractBasedImportDefinition;
            if (SourceProvider == null || import == null || import.ContractName == PluginContract ||
                import.RequiredTypeIdentity != AttributedModelServices.GetTypeIdentity(typeof(IPlugin)))
            {
                return Enumerable.Empty<Export>();
            }

            var allScreens = new ContractBasedImportDefinition(PluginContract, import.RequiredTypeIdentity, null,
                ImportCardinality.ZeroOrMore, false, false, CreationPolicy.Any);
            return SourceProvider.GetExports(allScreens)
                .Where(e => e.Metadata.ContainsKey("ViewName") && (e.Metadata["ViewName"] as string) == import.ContractName)
                .Select(e => new Export(new ExportDefinition(import.ContractName, e.Metadata), () => e.Value))
                .ToList();
        }
    }
}
