namespace ManageMySoftwareAPI
{
    /// <summary>
    /// This class is used to pass datas
    /// </summary>
    public class ButtonStatusEventArgs : PropertyChangedArgs
    {
        /// <summary>
        /// Hide or show update button
        /// </summary>
        public bool bShow { get; set; }

        public string SMID { get; set; }
    }
}
