namespace EldeNex.SensorParameterControls_WPF
{
    /// <summary>
    /// TELID382i sensor parameters: the sample time, as the TELID341 control shows it.
    /// </summary>
    public class TELID382iControl : TELID341Control
    {
    }
}
