/*
 * Gathers every exported extension tile with its metadata and, when a screen asks, returns the
 * tiles for one host and category, smallest priority first. One shared instance holds the imported
 * list, which composition replaces as parts come and go.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace MiteVelToolkit.Plugins
{
    /// <summary>The tiles other plug-ins add to a screen.</summary>
    public interface IPluginExtensionManager
    {
        /// <summary>The tiles of a screen's group (PluginExtensionExport's host and category), by priority.</summary>
        Lazy<IPluginExtension, IPluginExtensionMetadata>[] GetExtensions(string hostName, string categoryName);
    }

    [Export(typeof(IPluginExtensionManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class PluginExtensionManager : IPluginExtensionManager
    {
        /// <summary>
        /// Composition fills this field and refills it on recomposition; it stays null until then,
        /// so GetExtensions must only run after composition.
        /// </summary>
        [ImportMany(AllowRecomposition = true)]
        private IEnumerable<Lazy<IPluginExtension, IPluginExtensionMetadata>> _extensions = null;

        public Lazy<IPluginExtension, IPluginExtensionMetadata>[] GetExtensions(string hostName, string categoryName)
        {
            // Host and category must match exactly and case-sensitively; only metadata is read, so
            // no tile is created here. OrderBy is stable: priorities 2, 0, 2 give the 0 first,
            // then both 2s in import order. No match gives an empty array.
            return _extensions
                .Where(e => e.Metadata.HostName == hostName && e.Metadata.CategoryName == categoryName)
                .OrderBy(e => e.Metadata.Priority)
                .ToArray();
        }
    }
}
