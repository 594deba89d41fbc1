using System.Collections.Generic;
using MiteVel.Utilities.VCUtilities;

namespace LearnAPI
{
    /// <summary>
    /// A software of the learn catalog under one of its categories, with its program, help, movie
    /// and pictures.
    /// </summary>
    public class SoftwareItem
    {
        public string Id { get; set; }
        public string ReleaseId { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
        public string CompanyName { get; set; }
        public string InstalledOn { get; set; }
        public string ShortDescription { get; set; }
        public double InstalledSize { get; set; }
        public string Version { get; set; }
        public bool HasLearn { get; set; }

        public string PathLongDecription { get; set; }
        public string PathBackgroundImage { get; set; }
        public string PathMovie { get; set; }
        public string PathApplication { get; set; }
        public string PathHelpFile { get; set; }
        public string LaunchParameter { get; set; }

        public IEnumerable<SoftwareCategory> SoftwareCategory { get; set; }
        public LearnCategory MainCategory { get; set; }
        public LearnCategory[] SubCategoryArray { get; set; }

        /// <summary>The name of the sub category the item is listed under.</summary>
        public string SubCategory { get; set; }
    }

    /// <summary>A group of software, as the software lists hold them.</summary>
    public class SoftwareContainer
    {
    }

    /// <summary>The software chosen on a Learn page.</summary>
    public class InstallSoftwareItem
    {
    }
}
