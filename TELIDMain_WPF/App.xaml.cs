using System.Windows;

namespace TELIDMain_WPF
{
    /// <summary>
    /// TELIDMain: the TELID®soft 6 launcher.
    /// </summary>
    public partial class App : Application
    {
    }
}
