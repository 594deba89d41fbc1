/*
 * Breadcrumb node that links a hub key and title to its parent crumb and plugin.
 */
using System;
using MiteVelToolkit.Plugins;

namespace NorlaLia.Model
{
    public class BreadcrumbsEntity
    {

        public string HubKey { get; set; }


        public string Title { get; set; }

        public BreadcrumbsEntity Parent { get; set; }

        public Lazy<IPlugin> ParentPlugin { get; set; }
    }
}
