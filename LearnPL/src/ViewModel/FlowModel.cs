using LearnAPI;

namespace LearnPL.ViewModel
{
    /// <summary>One card of the cover flow: a learn software under one main category.</summary>
    public class FlowModel
    {
        public string LocalizedName { get; set; }
        public string ScreenShot { get; set; }

        /// <summary>The id of the main category.</summary>
        public string Category { get; set; }

        /// <summary>The demo movie.</summary>
        public string Demo { get; set; }
        public string Icon { get; set; }
        public string InstalledSize { get; set; }
        public string LastUsed { get; set; }
        public string Version { get; set; }
        public string LongDescription { get; set; }
        public string OpenAppDescription { get; set; }
        public string HelpFileLocation { get; set; }
        public SoftwareItem SoftwareItem { get; set; }

        /// <summary>A card without a template shows the name.</summary>
        public override string ToString()
        {
            return LocalizedName;
        }
    }
}
