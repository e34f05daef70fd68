/*
 * Holds one logging memory size per TELID type as public int fields. The constructor initialises
 * each field to the matching TELIDProtocol.Log_Sizes value cast to int. ProgSettings keeps an
 * instance in LoggingMemSizes, so these values are saved and loaded with it.
 * ProgSettings.CheckSizes lowers each field it checks back to its Log_Sizes entry when the stored
 * value is larger.
 */
namespace GlobalSettings
{
    /// <summary>
    /// Different settings that are used when TELID®soft is started
    /// </summary>
    public class TELIDTypeSizes
    {
        /// <summary>
        /// Basic class constructor
        /// </summary>
        public TELIDTypeSizes()
        {
            // setup default values
            T311 = (int) TELIDProtocol.Log_Sizes.T311;
            // Each default equals its Log_Sizes entry, which is the same value
            // ProgSettings.CheckSizes uses as its cap. A freshly built object therefore passes
            // that check unchanged.
            T341_256 = (int) TELIDProtocol.Log_Sizes.T341_256;
            T343 = (int) TELIDProtocol.Log_Sizes.T343;
            T341_512 = (int) TELIDProtocol.Log_Sizes.T341_512;
            T341_1024 = (int) TELIDProtocol.Log_Sizes.T341_1024;
            T343_1024 = (int) TELIDProtocol.Log_Sizes.T343_1024;
            T312 = (int) TELIDProtocol.Log_Sizes.T312;
            T322 = (int) TELIDProtocol.Log_Sizes.T322;
            T332 = (int) TELIDProtocol.Log_Sizes.T332;
            T342 = (int) TELIDProtocol.Log_Sizes.T342;
            T343_02 = (int) TELIDProtocol.Log_Sizes.T343_02;
            T352 = (int) TELIDProtocol.Log_Sizes.T352;
            T354 = (int) TELIDProtocol.Log_Sizes.T354;
            T371 = (int) TELIDProtocol.Log_Sizes.T371;
            T382 = (int)TELIDProtocol.Log_Sizes.T382;
            T382i = (int)TELIDProtocol.Log_Sizes.T382i;
            T521 = (int) TELIDProtocol.Log_Sizes.T521;
            T511 = (int) TELIDProtocol.Log_Sizes.T511;
            TBast = (int) TELIDProtocol.Log_Sizes.TBast;
        } // public TELIDTypeSizes()

        /// <summary>
        /// Global variables to save ProgRun Settings
        /// </summary>
        public int T311;
        /// <summary>
        /// These are plain ints rather than the enum, so a value read back from a file can hold any
        /// number. Only ProgSettings.CheckSizes bounds it from above.
        /// </summary>
        public int T312;
        public int T322;
        public int T332;
        public int T341_256;
        public int T341_512;
        public int T341_1024;
        public int T342;
        public int T343;
        public int T343_1024;
        public int T343_02;
        public int T352;
        public int T354;
        public int T371;
        public int T382;
        public int T382i;
        public int T511;
        public int T521;
        public int TBast;
    }
}
