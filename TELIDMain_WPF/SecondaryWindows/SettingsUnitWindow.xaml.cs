/*
 * Edits the UnitSettings object handed in by the caller. Temperature items carry the enum value in
 * Tag and show its unit string. The pressure combo lists the enum values directly. OK writes both
 * choices into that object, and saving is left to the caller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GlobalSettings;
using TELIDProtocol;
using TELIDProtocol.TELID.Helpers;

namespace TELIDMain_WPF.SecondaryWindows
{
    /// <summary>
    /// Choice of the temperature and pressure units
    /// </summary>
    public partial class SettingsUnitWindow : Window
    {
        /// <summary>
        /// The same instance the caller passed, so the caller reads the choices here after
        /// DialogResult is true.
        /// </summary>
        public UnitSettings UnitSettings { get; }

        public SettingsUnitWindow(UnitSettings _settings)
        {
            InitializeComponent();

            UnitSettings = _settings;
            foreach (TemperatureUnits unit in Enum.GetValues(typeof(TemperatureUnits)))
            {
                // The displayed text is the unit string and the Tag keeps the enum value, which OK
                // casts back.
                ComboBoxItem item = new ComboBoxItem() { Content = Calculations.GetTempUnitString(unit), Tag = unit };
                comboBox_Temperature.Items.Add(item);
                if (unit == _settings.TemperatureUnit) { comboBox_Temperature.SelectedItem = item; }
            }
            comboBox_Pressure.ItemsSource = Enum.GetValues(typeof(PressureUnits));
            // ItemsSource holds boxed enum values, and the selector matches the saved unit by
            // Equals.
            comboBox_Pressure.SelectedItem = _settings.PressureUnit;
        }

        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            // The selected item is a ComboBoxItem, so the enum is taken from its Tag.
            UnitSettings.TemperatureUnit = (TemperatureUnits)((ComboBoxItem)comboBox_Temperature.SelectedItem).Tag;
            UnitSettings.PressureUnit = (PressureUnits)comboBox_Pressure.SelectedItem;
            this.DialogResult = true;
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Key for close window = ESC (on key up, so that the settings window does not get it)
        /// </summary>
        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) { e.Handled = true; this.DialogResult = false; }
        }
    }
}
