using TELIDProtocol.TELIDSensor;

namespace EldeNex.SensorParameterControls_WPF
{
    /// <summary>
    /// TELID311 sensor parameters: sample time and temperature limits, as the TELID314 control shows them,
    /// with the limits TELID311_Parameters allows.
    /// </summary>
    public class TELID311Control : TELID314Control
    {
        public TELID311Control()
        {
            try
            {
                // Runs after the TELID314Control constructor, so these limits replace its
                // TELID310ac ones. On an exception, limits already set stay as they are.
                integerUpDown_Max.Minimum = (int)TELID311_Parameters.GetMinimumAllowedTemperature();
                integerUpDown_Max.Maximum = (int)TELID311_Parameters.GetMaximumAllowedTemperature();
                integerUpDown_Min.Minimum = (int)TELID311_Parameters.GetMinimumAllowedTemperature();
                integerUpDown_Min.Maximum = (int)TELID311_Parameters.GetMaximumAllowedTemperature();
            }
            catch { }
        }
    }
}
