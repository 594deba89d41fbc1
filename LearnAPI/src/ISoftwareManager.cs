using System.Collections.ObjectModel;

namespace LearnAPI
{
    /// <summary>Raised when a program started from Learn has exited.</summary>
    public delegate void ExternalProgramFinishEventHandler();

    /// <summary>
    /// The learn catalog: the software of the catalog that has learn files, and what the Learn
    /// pages do with an item (start it, open its help, its movie and pictures).
    /// </summary>
    public interface ISoftwareManager
    {
        event ExternalProgramFinishEventHandler ProgramFinishEvent;

        ObservableCollection<SoftwareContainer> Software { get; }

        ObservableCollection<SoftwareContainer> UpdateSoftware { get; }

        ObservableCollection<SoftwareContainer> SoftwareOriginal { get; }

        InstallSoftwareItem SelectedSoftware { get; set; }

        bool ValidDatabase();

        /// <summary>Adds one item per main category of each learn software to observerCol.</summary>
        void GetLearnSoftwareList(ref ObservableCollection<SoftwareItem> observerCol);

        /// <summary>Adds one item per sub category of each learn software to observerCol.</summary>
        void GetLearnSoftwareListForListView(ref ObservableCollection<SoftwareItem> observerCol);

        bool HasRequiredLearnFiles(SoftwareItem softItem);

        string GetBackgroungImage(SoftwareItem softItem);

        string GetLongDescription(SoftwareItem softItem);

        bool HasHelpFile(SoftwareItem softItem);

        /// <summary>Starts the item's program; ProgramFinishEvent follows when it exits.</summary>
        void LaunchApp(SoftwareItem softwareItem);

        bool LaunchHelpFile(SoftwareItem softItem);

        bool HasMovieFile(SoftwareItem softItem);

        string GetMovieFilePath(SoftwareItem softItem);
    }
}
