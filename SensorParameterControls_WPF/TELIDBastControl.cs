namespace EldeNex.SensorParameterControls_WPF
{
    /// <summary>
    /// TELID Bast sensor parameters: the acceleration parameters of the TELID521 (both are TELID322_Parameters).
    /// </summary>
    public class TELIDBastControl : TELID521Control
    {
    }
}
