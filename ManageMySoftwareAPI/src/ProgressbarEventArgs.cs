namespace ManageMySoftwareAPI
{
    /// <summary>
    /// This class is used to pass datas
    /// </summary>
    public class ProgressbarEventArgs : PropertyChangedArgs
    {
        /// <summary>
        /// Percent value of the Progressbar
        /// </summary>
        public int Percent { get; set; }
        /// <summary>
        /// The description which maybe displays along with the Percent
        /// </summary>
        public string Description { get; set; }
    }
}
