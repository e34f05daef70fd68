/*
 * Loads the control's XAML layout and adds no behavior of its own.
 */
using System.CodeDom.Compiler;
using System.Resources;
using System.Windows.Controls;
using GlobalSettings;

namespace EldeNex.SensorParameterControls_WPF
{
    public partial class TELID3xxnfcControl : UserControl
    {
        public TELID3xxnfcControl()
        {
            InitializeComponent();
        }
    }
}
