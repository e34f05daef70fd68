namespace caltatra.DevTools
{
    /// <summary>
    /// Gates of the maker's internal (LORREVEX) machines. No machine of a customer is one, and nothing turns them on.
    /// </summary>
    public static class Platform
    {
        public static bool IsLORREVEXComputer
        {
            get { return false; }
        }

        public static bool IsLORREVEXAdvanced
        {
            get { return false; }
        }
    }

    public static class Version
    {
        /// <summary>
        /// Version of this library (caltatraDevTools.dll).
        /// </summary>
        public static string GetDevToolsVersion
        {
            get { return typeof(Version).Assembly.GetName().Version.ToString(); }
        }
    }
}
