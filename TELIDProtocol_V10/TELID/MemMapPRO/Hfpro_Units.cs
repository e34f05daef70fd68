/*
 * Maps the one-byte unit codes used in the sensor block and log data to display strings and to the
 * byte length of one measurement, and maps the application's temperature and pressure settings to
 * codes. Codes are grouped by family in ranges: temperature at 0x01 and 0x02, humidity at 0x0A and
 * 0x0B, pressure from 0x14 to 0x1A, and further families above. Hfpro_Block2Sensor relies on these
 * ranges when it remaps units and picks limit ranges.
 */
using System;
using TELIDProtocol.TELID.Helpers;

namespace TELIDProtocol.TELID.MemMapPRO
{
    internal class Hfpro_Units
    {
        /// <summary>
        /// Values are the wire codes themselves, so a raw byte is cast straight to this enum.
        /// </summary>
        public enum UnitEnum
        {
            //GENERAL TEMPERATURE
            Temp_GradGradCelsius = 0x01,
            Temp_GradFahrenheit = 0x02,
            //HUMIDITY
            Humid_Percentage = 0x0A,
            Humid_VWC = 0x0B,
            //PRESSURE
            Press_bar = 0x14,
            Press_mbar = 0x15,
            Press_psi = 0x16,
            Press_MPa = 0x17,
            Press_kPa = 0x18,
            Press_hPa = 0x19,
            Press_Pa = 0x1A,
            //ELECTRICAL
            Voltage_V = 0x1E,
            Voltage_mV = 0x1F,
            Voltage_uV = 0x20,
            Voltage_nV = 0x21,
            Current_A = 0x28,
            Current_mA = 0x29,
            Current_uA = 0x2A,
            Charge_Q = 0x32,
            Resistance_Ohm = 0x3C,
            Resistance_kOhm = 0x3D,
            Resistance_MOhm = 0x3E,
            //MECHANICAL
            Accel_g = 0x46,
            Accel_mg = 0x47,
            Accel_ug = 0x48,
            Inclination_Grad = 0x50,
            Inclination_Min = 0x51,
            Inclination_Sec = 0x52,
            //LIGHT
            Light_lx = 0x5A,
            Light_klx = 0x5B,
            Light_UVI = 0x64,
            //FORCE
            Force_N = 0x6E,
            Force_kN = 0x6F,
            Torque_Nm = 0x78,
            Torque_kNm = 0x79
        };

        /// <summary>
        /// The byte is cast without a range check, so any code without a case, including 0, reaches
        /// the throw. That exception surfaces in callers such as the limit labels in
        /// Hfpro_Block2Sensor.
        /// </summary>
        internal static string GetUnitString(byte _identifier)
        {
            switch ((UnitEnum)_identifier)
            {             
                case UnitEnum.Temp_GradGradCelsius:
                    return "°C";
                case UnitEnum.Temp_GradFahrenheit:
                    return "°F";
                case UnitEnum.Humid_Percentage:
                    return "%";
                case UnitEnum.Humid_VWC:
                    return "VWC";
                case UnitEnum.Press_bar:
                    return "bar";
                case UnitEnum.Press_mbar:
                    return "mbar";
                case UnitEnum.Press_psi:
                    return "psi";
                case UnitEnum.Press_MPa:
                    return "MPa";
                case UnitEnum.Press_kPa:
                    return "kPa";
                case UnitEnum.Press_hPa:
                    return "hPa";
                case UnitEnum.Press_Pa:
                    return "Pa";
                case UnitEnum.Voltage_V:
                    return "V";
                case UnitEnum.Voltage_mV:
                    return "mV";
                case UnitEnum.Voltage_uV:
                    return "µV";
                case UnitEnum.Voltage_nV:
                    return "nV";
                case UnitEnum.Current_A:
                    return "A";
                case UnitEnum.Current_mA:
                    return "mA";
                case UnitEnum.Current_uA:
                    return "µA";
                case UnitEnum.Charge_Q:
                    return "Q";
                case UnitEnum.Resistance_Ohm:
                    return "Ω";
                case UnitEnum.Resistance_kOhm:
                    return "kΩ";
                case UnitEnum.Resistance_MOhm:
                    return "MΩ";
                case UnitEnum.Accel_g:
                    return "g";
                case UnitEnum.Accel_mg:
                    return "mg";
                case UnitEnum.Accel_ug:
                    return "µg";
                case UnitEnum.Inclination_Grad:
                    return "°";
                case UnitEnum.Inclination_Min:
                    return "'";
                case UnitEnum.Inclination_Sec:
                    return "\"";
                case UnitEnum.Light_lx:
                    return "lx";
                case UnitEnum.Light_klx:
                    return "klx";
                case UnitEnum.Light_UVI:
                    return "UVI";
                case UnitEnum.Force_N:
                    return "N";
                case UnitEnum.Force_kN:
                    return "kN";
                case UnitEnum.Torque_Nm:
                    return "Nm";
                case UnitEnum.Torque_kNm:
                    return "kNm";
            }
            throw new NotImplementedException();
        }

        internal static UnitEnum GetUnitFromTempUnitSettings(TemperatureUnits _unit)
        {
            // The results 0x01 and 0x02 stay within the temperature range that Hfpro_Block2Sensor
            // tests with <= 0x02.
            switch (_unit)
            {
                case TemperatureUnits.GradCelsius:
                    return UnitEnum.Temp_GradGradCelsius;
                case TemperatureUnits.GradFahrenheit:
                    return UnitEnum.Temp_GradFahrenheit;
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// Only three of the seven pressure codes can be chosen; other settings values throw.
        /// </summary>
        internal static UnitEnum GetUnitFromPressUnitSettings(PressureUnits _unit)
        {
            // The returned codes 0x18, 0x15 and 0x16 all fall in the pressure range, so a remapped
            // sensor is still treated as pressure by the limit checks.
            switch (_unit)
            {
                case PressureUnits.kPa:
                    return UnitEnum.Press_kPa;
                case PressureUnits.mbar:
                    return UnitEnum.Press_mbar;
                case PressureUnits.psi:
                    return UnitEnum.Press_psi;
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// Temperature and humidity measurements take 2 bytes and pressure 4, so a dataset with
        /// units 0x01, 0x01, 0x14 occupies 2 + 2 + 4 = 8 bytes. Every other family throws here even
        /// though it has a display string, so log datasets with those units cannot be decoded.
        /// </summary>
        internal static int GetMeasByteLength(byte _identifier)
        {
            switch (_identifier)
            {
                case 0x01:
                case 0x02:
                case 0x0A: //10 %
                case 0x0B: //11 "VWC"
                    return 2;
                case 0x14:
                case 0x15:
                case 0x16:
                case 0x17:
                case 0x18:
                case 0x19:
                case 0x1A:
                    return 4;
            }
            throw new NotImplementedException();
        }
    }
}
