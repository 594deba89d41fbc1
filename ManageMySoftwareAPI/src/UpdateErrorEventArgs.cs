namespace ManageMySoftwareAPI
{
    /// <summary>
    /// This class is used to pass datas
    /// </summary>
    public class UpdateErrorEventArgs : PropertyChangedArgs
    {
        /// <summary>
        /// hexa Error ID 
        /// </summary>
        public uint Error { get; set; }
    }
}
