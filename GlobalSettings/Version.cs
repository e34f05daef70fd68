namespace GlobalSettings
{
    /// <summary>
    /// Version of TELID®soft that the programs show and log.
    /// </summary>
    public static class Version
    {
        public static string AppVersion
        {
            // Read on each access, so all programs show the same protocol library version string.
            get { return TELIDProtocol.StringConstants.APP_VERSION; }
        }
    }
}
