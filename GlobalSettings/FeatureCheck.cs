using caltatra.DevTools;

namespace GlobalSettings
{
    /// <summary>
    /// Different settings that are used when PCs planet is checked to allow specific features
    /// </summary>
    public class FeatureCheck
    {
        #region IsSampleRateLess10secAllowed
        /// <summary>
        /// Feature check if sample Rate between 1s and 10s is allowed when using TELID®5 (e.g Intern PC)
        /// </summary>
        public static bool IsSampleRateLess10secAllowed
        {
            // Allowed only when the marker file exists in the settings folder, and its content is
            // never read. A missing settings folder always means not allowed.
            get
            {
                //global settings folder not found -> return default
                if (!Folder.Exists(Folder.SpecialFolders.CaltatraSettings)) return false;
                // check if feature file is present
                if (File.Exists(Folder.SpecialFolders.CaltatraSettings + "Ts5_SampleRateLess10sec")) return true;
                return false;
            }
        }
        #endregion
    }
}
