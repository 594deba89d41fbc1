/*
 * Describes one fixed drive for the program optimizer's pages: its letter and total size, its
 * selection, progress and cancel state, the figures of its analysis, the counts of its
 * optimization, the files found fragmented and an image. Drive and TotalSize are plain properties,
 * while every other property of ProgramOptimationInfo stores its value through BaseViewModel's
 * Set, passing its own name. FragmentedFileInfo is a plain row of ready-made text and counts that
 * the drive's list holds.
 */
using System.Collections.Generic;
using System.Windows.Media;
using MiteVelToolkit.BaseClasses;

namespace PremiumToolsPL.Model
{
    /// <summary>
    /// A fixed drive in the program optimizer: its space (in GB), whether it is chosen and being
    /// worked on, and what the analysis and the optimization reported (percentages as fractions).
    /// </summary>
    public class ProgramOptimationInfo : BaseViewModel
    {
        private bool _beingActedOn;
        private bool _isSelected;
        private bool _isCancelled;
        private float _percentComplete;
        private float _freeSpace;
        private float _percentFree;
        private int _misalignedFiles;
        private float _misalignedFilesSize;
        private float _entropy;
        private float _fragmentation;
        private int _fragmentedFileCount;
        private double _fragmentedFileSize;
        private int _filesDefragmented;
        private int _filesMoved;
        private int _fileFragmentsEliminated;
        private List<FragmentedFileInfo> _fragmentedFilesInfo;
        private ImageSource _entropyImage;

        /// <summary>
        /// Unlike the properties below, Drive and TotalSize skip Set and store their value
        /// directly.
        /// </summary>
        public char Drive { get; set; }
        public float TotalSize { get; set; }

        /// <summary>
        /// Each property below hands its own name as a string to Set, so renaming a property means
        /// renaming that string too, or the name handed to Set no longer matches the property.
        /// </summary>
        public float FreeSpace { get { return _freeSpace; } set { Set("FreeSpace", ref _freeSpace, value); } }
        public float PercentFree { get { return _percentFree; } set { Set("PercentFree", ref _percentFree, value); } }
        public bool BeingActedOn { get { return _beingActedOn; } set { Set("BeingActedOn", ref _beingActedOn, value); } }
        public bool IsSelected { get { return _isSelected; } set { Set("IsSelected", ref _isSelected, value); } }
        public bool IsCancelled { get { return _isCancelled; } set { Set("IsCancelled", ref _isCancelled, value); } }
        public float PercentComplete { get { return _percentComplete; } set { Set("PercentComplete", ref _percentComplete, value); } }
        public int MisalignedFiles { get { return _misalignedFiles; } set { Set("MisalignedFiles", ref _misalignedFiles, value); } }
        public float MisalignedFilesSize { get { return _misalignedFilesSize; } set { Set("MisalignedFilesSize", ref _misalignedFilesSize, value); } }
        public float Entropy { get { return _entropy; } set { Set("Entropy", ref _entropy, value); } }
        public float Fragmentation { get { return _fragmentation; } set { Set("Fragmentation", ref _fragmentation, value); } }
        public int FragmentedFileCount { get { return _fragmentedFileCount; } set { Set("FragmentedFileCount", ref _fragmentedFileCount, value); } }
        /// <summary>
        /// FragmentedFileSize is the only double among the size figures; FreeSpace, TotalSize and
        /// MisalignedFilesSize are floats.
        /// </summary>
        public double FragmentedFileSize { get { return _fragmentedFileSize; } set { Set("FragmentedFileSize", ref _fragmentedFileSize, value); } }
        public int FilesDefragmented { get { return _filesDefragmented; } set { Set("FilesDefragmented", ref _filesDefragmented, value); } }
        public int FilesMoved { get { return _filesMoved; } set { Set("FilesMoved", ref _filesMoved, value); } }
        public int FileFragmentsEliminated { get { return _fileFragmentsEliminated; } set { Set("FileFragmentsEliminated", ref _fileFragmentsEliminated, value); } }
        /// <summary>
        /// Only replacing the whole list passes through Set; adding to or removing from the list it
        /// holds never reaches this setter. The field is null until a list is first assigned.
        /// </summary>
        public List<FragmentedFileInfo> FragmentedFilesInfo { get { return _fragmentedFilesInfo; } set { Set("FragmentedFilesInfo", ref _fragmentedFilesInfo, value); } }
        /// <summary>
        /// Starts null, like the list, until an image is assigned.
        /// </summary>
        public ImageSource EntropyImage { get { return _entropyImage; } set { Set("EntropyImage", ref _entropyImage, value); } }
    }

    /// <summary>A file the optimization found fragmented: its size as text ("1.50 MB"), fragments and place.</summary>
    public class FragmentedFileInfo
    {
        /// <summary>
        /// Size and FragmentPercentage are held as already formatted text, so FragmentedFileInfo
        /// does no conversion; Fragments is its one numeric field.
        /// </summary>
        public string Size { get; set; }
        public int Fragments { get; set; }
        public string FragmentPercentage { get; set; }
        public string Folder { get; set; }
        public string Filename { get; set; }
        public string Type { get; set; }
    }
}
