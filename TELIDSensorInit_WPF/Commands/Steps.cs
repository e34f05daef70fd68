/*
 * String constants for the workflow: StepNames values are the identifiers under which steps are
 * added to the logging form and later marked finished, so a step must be added under the same
 * constant that later calls use, while CommandNames holds readable status texts.
 */
using TELIDProtocol.Communication;

using caltatra.DevTools.Communication.InterfaceControl;


using static EldeNex.WorkFlowControl_WPF.WorkFlowControl;

using TELIDProtocol.TELID.Helpers;
using static TELIDProtocol.SupportedTELIDConstants;

namespace EldeNex.TELIDSensorInit_WPF.Commands
{
    /// <summary>
    /// Internal to the assembly, unlike CommandNames, which is public apart from NOT_SUPPORTED.
    /// </summary>
    internal class StepNames
    {
        public const string OPEN_PORT = "OPEN_PORT";
        public const string READER_CHECK = "READER_CHECK";

        public const string SEARCH = "TELID_SEARCH";

        public const string READ_PRODUCT_INFO = "TELID_PRODUCT_INFO";

        public const string SET_TELID_EEPROM_ADDRESS = "TELID_EEPROM_ADDR_SET";

        public const string READ_SENSOR_PARAMETERS = "TELID_SENSOR";
        public const string READ_STATE = "TELID_STATE";

        public const string WRITE_SENSOR = "TELID_NEW_SENSOR_PARAMETERS";
    }

    /// <summary>
    /// Declared as a struct but holds only constants, so no instance is needed to read them.
    /// </summary>
    public struct CommandNames
    {
        internal const string NOT_SUPPORTED = "NOT SUPPORTED";

        public const string WRONG_SENSOR_SELECTED = "wrong sensor selected";
        public const string MEMORY_READ = "current parameters & status read";
        public const string COMPLETED = "Completed";
    }
}
