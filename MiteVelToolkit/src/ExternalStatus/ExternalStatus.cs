namespace MiteVelToolkit.ExternalStatus
{
    /// <summary>
    /// Whether a part of the shell is waiting for an outside program it started (a recovery
    /// tool, an installer); while it is, the shell refuses to close.
    /// </summary>
    public static class ExternalStatus
    {
        private static volatile bool _externalLaunched;

        public static bool IsExternalEXELaunched()
        {
            return _externalLaunched;
        }

        public static void SetExternalFlag(bool launched)
        {
            _externalLaunched = launched;
        }
    }
}
