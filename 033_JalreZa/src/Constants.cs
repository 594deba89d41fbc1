namespace JalreZa
{
    internal class Constants
    {
        public const string PLUGIN_NAME = "Iolo";
    }
}
