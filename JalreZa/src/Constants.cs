namespace JalreZa
{
    internal class Constants
    {
        public const string PLUGIN_NAME = "Iolo";

        /// <summary>The largest message, array or string the program optimizer's channel carries (its drive pictures).</summary>
        public const int MAX_WCF_DATA_SIZE = int.MaxValue;
    }
}
