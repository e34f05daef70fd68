/*
 * Turns raw TELID sensor bytes into physical readings and matching unit labels, using static
 * helpers that share two static fields holding the configured temperature and pressure units.
 * GetUnit maps a numeric format code and channel index to a label, while GetValueHfv2 decodes the
 * same format and index from a byte array; for the compressed formats both switches give each
 * index the same role. Most decoded temperatures and pressures are first computed in °C and mbar,
 * then passed to GetTemperatureNewUnit or GetPressureNewUnit, which convert them to the configured
 * unit and round them. The T311, T341 and T343 helpers decode byte pairs or groups, apply an
 * optional calibration dataset, and then convert the same way. Labels and values both read the
 * shared fields at call time, so set the units before decoding and labelling.
 */
using System;
using caltatra.DevTools;
using TELIDProtocol.TELIDSensor;

namespace TELIDProtocol.TELID.Helpers
{
    public class Calculations
    {
        //Values for TELID.NFC units (TELID_Settings, GetTelidNfcUnit)
        public static TemperatureUnits ConfiguredUnit_Temperature;
        /// <summary>
        /// Pressure unit shared by every pressure label and conversion in the class, next to
        /// ConfiguredUnit_Temperature just above. Both fields are static, so one assignment changes
        /// all later labels and values in the process. Values not listed in the switches of
        /// GetPressureUnitString, GetPressureNewUnit and GetPressure_mbar fall through to mbar with
        /// no scaling. The temperature switches likewise fall back to °C, so a label and a value
        /// produced under the same setting stay in the same unit.
        /// </summary>
        public static PressureUnits ConfiguredUnit_Pressure;
        
        /// <summary>
        /// Returns the unit label for channel _index of a reading in format _format, using the
        /// fixed or configured-unit label helpers further down. Formats 0 to 2 cover several sensor
        /// kinds, so their label comes from the _PC and _VC bytes. When _PC matches neither tested
        /// value, the label comes from the _PgDIN and _PcDIN letters instead. An empty string marks
        /// a channel with no unit, and "-" marks a channel whose value GetValueHfv2 returns as an
        /// unconverted count. Some formats, such as 5, 8 and 11, ignore _index.
        /// </summary>
        internal static string GetUnit(int _index, int _format, byte _PC, byte _VC, char _PgDIN, char _PcDIN, char _VcDIN)
        {
            switch (_format)
            {
                case 0: //T382
                case 1: //T322
                case 2: //T322
                    switch (_PC)
                    {
                        case 0x42: //B

                            // _VC 0x02 alone gives the acceleration label; 0x10, 0x21 and every
                            // other _VC value share the degree label.
                            switch (_VC)
                            {
                                case 0x02: //Acceleration sensor

                                    return GetAccelUnitString();

                                case 0x10:
                                case 0x21:
                                default: //Inclination sensor

                                    return GetInclUnitString();
                            }

                        case 0x43: //C

                            //Level Sensor (Inclination)
                            return GetAccelUnitString();

                        // Reached for any _PC other than 0x42 and 0x43. Only the letter pair 'M'
                        // and 'U' yields the acceleration label; every other combination gets an
                        // empty label.
                        default: //Automatically Detect Sensor (HW v2)

                            if (_PgDIN == 'M' && _PcDIN == 'U')
                            {
                                //G Sensor
                                return GetAccelUnitString();
                            }
                            else
                            {
                                //Inclination Sensor //Vibration?
                                return "";
                            }
                    }

                case 5: //T332
                    return GetTempUnitString();

                case 6: //T312, T312.85
                    // Index 0 is humidity. Any other index gets "-", because GetValueHfv2 returns
                    // format 6 index 1 as the raw second 16-bit word without scaling.
                    if (_index == 0)
                    {
                        return GetHumidUnitString();
                    }
                    else
                    {
                        return "-";
                    }

                case 7: //T302
                    switch (_index)
                    {
                        case 0:

                            return GetHumidUnitString();

                        case 1:

                            return GetTempUnitString();

                        default:

                            return "-";
                    }

                case 8: //T311, T311.ace
                    return GetTempUnitString();

                case 9: //T342
                    if (_index == 0)
                    {
                        return GetPressureUnitString();
                    }
                    else
                    {
                        return GetTempUnitString();
                    }

                case 10: //T391
                    return "";

                case 11: //T352
                    return GetTempUnitString();

                case 17: //T354
                    // Format 17 has a single channel and ignores _index. When
                    // Platform.IsLORREVEXAdvanced is set, GetValueHfv2 returns the raw wetness
                    // count for this format, so the label is empty. Otherwise it returns a
                    // percentage clamped to 0..100, labelled with the humidity sign.
                    if (Platform.IsLORREVEXAdvanced)
                    {
                        return "";
                    }
                    else
                    {
                        return GetHumidUnitString();
                    }

                case 19: //T354_t

                    if (_index == 0)
                    {
                        if (Platform.IsLORREVEXAdvanced)
                        {
                            return "";
                        }
                        else
                        {
                            return GetHumidUnitString();
                        }
                    }
                    else
                    {
                        return GetTempUnitString();
                    }

                case 18: //T311_tmp117
                    return GetTempUnitString();

                case 12: //T343.v02
                    if (_index == 0)
                    {
                        return GetPressureUnitString();
                    }
                    else
                    {
                        return GetTempUnitString();
                    }

                case 13: //T322.2g
                case 14: //T322.4g
                case 15: //T322.8g
                    return GetAccelUnitString();

                case 16: //T316.01
                    return "";

                // The compressed formats start here. In each of them the last index names a 24-bit
                // counter that GetValueHfv2 reads from three bytes, and that index gets an empty
                // label through the else or default branch. For format 168, index 0 is temperature
                // and any other index is that counter.
                case 168: //T311 compressed
                    if (_index == 0) //Temp.
                    {
                        return GetTempUnitString();
                    }
                    else //Index
                    {
                        return "";
                    }

                case 166: //T332 compressed
                    // Index 1 of format 166 is labelled "-" because GetValueHfv2 returns that word
                    // as a plain number, without the temperature formula or unit conversion, so no
                    // configured temperature label would fit.
                    switch (_index)
                    {
                        case 0:

                            return GetHumidUnitString();

                        case 1:

                            //Temp.
                            return "-";

                        default:

                            //Index
                            return "";
                    }

                case 167: //T312.85 compressed
                    switch (_index)
                    {
                        case 0:

                            return GetHumidUnitString();

                        case 1:

                            return GetTempUnitString();

                        case 2:

                            return "-";

                        default:

                            //Index
                            return "";
                    }

                case 172: //T343.v02 compressed
                    switch (_index)
                    {
                        case 0:

                            return GetPressureUnitString();

                        case 1:

                            return GetTempUnitString();

                        default:

                            //Index
                            return "";
                    }

                case 174: //T354.compressed
                    if (_index == 0)
                    {
                        if (Platform.IsLORREVEXAdvanced)
                        {
                            return "";
                        }
                        else
                        {
                            return GetHumidUnitString();
                        }
                    }
                    else //Index
                    {
                        return "";
                    }

                case 175: //T311.tmp117 compressed
                    if (_index == 0)
                    {
                        return GetTempUnitString();
                    }
                    else //Index
                    {
                        return "";
                    }

                case 176: //T354.t compressed
                    switch (_index)
                    {
                        case 0:

                            if (Platform.IsLORREVEXAdvanced)
                            {
                                return "";
                            }
                            else
                            {
                                return GetHumidUnitString();
                            }

                        case 1:

                            return GetTempUnitString();

                        default:

                            //Index
                            return "";
                    }

                // Unknown formats are logged through Tracer and labelled with an empty string
                // rather than throwing. GetValueHfv2 handles the same case by logging and
                // returning -1.
                default: //Unknown Format
                    Tracer.WriteLine(string.Format("TELIDLogging: wrong format: {0}", _format));
                    return "";
            }
        }

        /// <summary>
        /// Forwards three empty strings to the string overload. For formats 0 to 2, neither "42"
        /// nor "43" matches and the "M"/"U" test fails, so the result is always an empty label; for
        /// instance GetUnit(0, 0) returns "". Every other format gives the same label as with
        /// sensor texts.
        /// </summary>
        internal static string GetUnit(int _index, int _format)
        {
            return GetUnit(_index, _format, "", "", "");
        }

        /// <summary>
        /// Mirrors the byte-and-char overload but compares two-character texts against _pc and _vc,
        /// using the same literals ("42", "43", "02") that GetValueHfv2 compares against PcText and
        /// PvText. All other formats use the same table as the other overload. A label change in
        /// one switch has to be repeated in the other to keep both overloads returning the same
        /// strings.
        /// </summary>
        internal static string GetUnit(int _index, int _format, string _pg, string _pc, string _vc)
        {
            switch (_format)
            {
                case 0: //T382
                case 1: //T322
                case 2: //T322
                    switch (_pc)
                    {
                        case "43": //C
                                   //Level Sensor (Inclination)
                            return GetAccelUnitString();

                        case "42": //B
                            switch (_vc)
                            {
                                case "02": //Acceleration sensor
                                    return GetAccelUnitString();

                                case "10":
                                case "21":
                                    return GetInclUnitString();
                                default:
                                    //Inclination Sensor
                                    return GetInclUnitString();
                            }

                        // Inside this default branch _pc cannot be "42" or "43". The G-sensor test
                        // asks for _pg "M" and _pc "U", and any other pair returns an empty label.
                        default:
                            //Automatically Detect Sensor (HW v2)

                            if (_pg == "M" && _pc == "U")
                            {
                                //G Sensor
                                return GetAccelUnitString();
                            }
                            else
                            {
                                //Inclination Sensor or //Vibration? 
                                return "";
                            }
                    }

                case 5: //T332
                    return GetTempUnitString();

                case 6: //T312, T312.85
                    if (_index == 0)
                    {
                        return GetHumidUnitString();
                    }
                    else
                    {
                        return "-";
                    }

                case 7: //T302
                    switch (_index)
                    {
                        case 0:

                            return GetHumidUnitString();

                        case 1:

                            return GetTempUnitString();

                        default:

                            return "-";
                    }

                case 8: //T311, T311.ace
                    return GetTempUnitString();

                case 9: //T342
                    if (_index == 0)
                    {
                        return GetPressureUnitString();
                    }
                    else
                    {
                        return GetTempUnitString();
                    }

                case 10: //T391
                    return "";

                case 11: //T352
                    return GetTempUnitString();

                case 17: //T354
                    if (Platform.IsLORREVEXAdvanced)
                    {
                        return "";
                    }
                    else
                    {
                        return GetHumidUnitString();
                    }

                case 19: //T354_t

                    if (_index == 0)
                    {
                        if (Platform.IsLORREVEXAdvanced)
                        {
                            return "";
                        }
                        else
                        {
                            return GetHumidUnitString();
                        }
                    }
                    else
                    {
                        return GetTempUnitString();
                    }

                case 18: //T311_tmp117
                    return GetTempUnitString();

                case 12: //T343.v02
                    if (_index == 0)
                    {
                        return GetPressureUnitString();
                    }
                    else
                    {
                        return GetTempUnitString();
                    }

                case 13: //T322.2g
                case 14: //T322.4g
                case 15: //T322.8g
                    return GetAccelUnitString();

                case 16: //T316.01
                    return "";

                case 168: //T311 compressed
                    if (_index == 0) //Temp.
                    {
                        return GetTempUnitString();
                    }
                    else //Index
                    {
                        return "";
                    }

                case 166: //T332 compressed
                    switch (_index)
                    {
                        case 0:

                            return GetHumidUnitString();

                        case 1:

                            //Temp.
                            return "-";

                        default:

                            //Index
                            return "";
                    }

                case 167: //T312.85 compressed
                    switch (_index)
                    {
                        case 0:

                            return GetHumidUnitString();

                        case 1:

                            return GetTempUnitString();

                        case 2:

                            return "-";

                        default:

                            //Index
                            return "";
                    }

                case 172: //T343.v02 compressed
                    switch (_index)
                    {
                        case 0:

                            return GetPressureUnitString();

                        case 1:

                            return GetTempUnitString();

                        default:

                            //Index
                            return "";
                    }

                case 174: //T354.compressed
                    if (_index == 0)
                    {
                        if (Platform.IsLORREVEXAdvanced)
                        {
                            return "";
                        }
                        else
                        {
                            return GetHumidUnitString();
                        }
                    }
                    else //Index
                    {
                        return "";
                    }

                case 175: //T311.tmp117 compressed
                    if (_index == 0)
                    {
                        return GetTempUnitString();
                    }
                    else //Index
                    {
                        return "";
                    }

                // Format 176 has three channels. Index 0 is wetness, whose label depends on
                // Platform.IsLORREVEXAdvanced as in format 17. Index 1 is temperature in the
                // configured unit. Any other index is the counter, with an empty label.
                case 176: //T354.t compressed
                    switch (_index)
                    {
                        case 0:

                            if (Platform.IsLORREVEXAdvanced)
                            {
                                return "";
                            }
                            else
                            {
                                return GetHumidUnitString();
                            }

                        case 1:

                            return GetTempUnitString();

                        default:

                            //Index
                            return "";
                    }

                default: //Unknown Format
                    Tracer.WriteLine(string.Format("TELIDLogging: wrong format: {0}", _format));
                    return "";
            }
        }

        /// <summary>
        /// Returns a fixed label. The acceleration, humidity, inclination and light labels never
        /// depend on configuration; only the pressure and temperature labels follow the static unit
        /// fields.
        /// </summary>
        internal static string GetAccelUnitString()
        {
            return "g";
        }
        public static string GetHumidUnitString()
        {
            return "%";
        }
        internal static string GetInclUnitString()
        {
            return "°";
        }
        internal static string GetLightIntensityUnitString()
        {
            return "lx";
        }
        /// <summary>
        /// Follows ConfiguredUnit_Pressure. The default branch returns "mbar" for mbar and for any
        /// unlisted value. GetPressureNewUnit leaves the value unscaled in those same cases, so a
        /// label from here agrees with a value converted under the same setting.
        /// </summary>
        public static string GetPressureUnitString()
        {
            switch (ConfiguredUnit_Pressure)
            {
                case PressureUnits.atm:
                    return "atm";

                case PressureUnits.kPa:
                    return "kPa";

                case PressureUnits.psi:
                    return "psi";

                case PressureUnits.mmHg:
                    return "mmHg";

                default:
                    return "mbar";
            }
        }
        /// <summary>
        /// Uses the current ConfiguredUnit_Temperature, so the label matches values produced by
        /// GetTemperatureNewUnit under the same setting.
        /// </summary>
        public static string GetTempUnitString()
        {
            return GetTempUnitString(ConfiguredUnit_Temperature);
        }

        /// <summary>
        /// Maps an explicit unit to its symbol. Anything other than Fahrenheit, Rankine or Kelvin
        /// yields °C, the same fallback GetTemperatureNewUnit uses when it leaves a value
        /// unconverted.
        /// </summary>
        public static string GetTempUnitString(TemperatureUnits _unit)
        {
            switch (_unit)
            {
                case TemperatureUnits.GradFahrenheit:
                    return "°F";

                case TemperatureUnits.GradRankine:
                    return "°R";

                case TemperatureUnits.Kelvin:
                    return "K";

                default:
                    return "°C";
            }
        }



        /// <summary>
        /// Decodes channel _index of a reading in format _format from _data into a number in the
        /// configured unit. _telidInfo supplies sensor texts, calibration datasets and initial
        /// values for the formats that read it, and those formats need it to be non-null. Each
        /// format checks _data.Length first and throws IndexOutOfRangeException when the array is
        /// too short; an unknown format logs and returns -1. Multi-byte values are big-endian,
        /// except the axis words of formats 0 to 2 and 13 to 15, which put the low byte first.
        /// </summary>
        internal static double GetValueHfv2(int _index, int _format, byte[] _data, TelidInfo _telidInfo = null)
        {        
            // Starts at 0 and is returned unchanged when a branch has nothing to compute. Examples
            // are format 9 or 11 without a matching calibration dataset, format 17 without one on
            // a non-Advanced platform, or an index that no inner case handles, such as index 3 of
            // format 5.
            double rtnValue = 0.0F;
            ushort xWerte;
            int Negativ;
            UInt16 temp;
            uint rawValue;
            uint wetness;

            switch (_format)
            {
                // Format 0 holds one 16-bit word per axis in six bytes: x in bytes 0-1, y in bytes
                // 2-3 and z in bytes 4-5; any index above 2 reads the z word. As the checks below
                // decode it, bits 14-15 of a word carry the axis number, bits 12-13 the sign and
                // bits 0-10 the magnitude.
                case 0: //T382/T322

                    if (_data.Length >= 6)
                    {
                        switch (_index)
                        {
                            case 0:
                                // Low byte first: _data[0] = 0xE8 and _data[1] = 0x03 give 0x03E8
                                // = 1000. Format 0 scales that to 1.000, and formats 1 and 2 scale
                                // it to 2.000 and 4.000.
                                xWerte = (ushort)((_data[1] * 256) + _data[0]);
                                break;

                            case 1:
                                xWerte = (ushort)((_data[3] * 256) + _data[2]);
                                break;

                            case 2:
                            default:
                                xWerte = (ushort)((_data[5] * 256) + _data[4]);
                                break;
                        }

                        // The axis tag is only enforced when the sensor texts mark one of these
                        // kinds: PcText "43", PcText "42" with PvText "02", or PgText "M" with
                        // PcText "U". For any other texts the word is decoded whatever its tag
                        // bits say.
                        bool Kalibriert = false;
                        switch (_telidInfo.PcText)
                        {
                            case "43":
                                Kalibriert = true;
                                break;

                            case "42":
                                switch (_telidInfo.PvText)
                                {
                                    case "02":
                                        Kalibriert = true;
                                        break;
                                }
                                break;
                        }
                        if (_telidInfo.PgText == "M" && _telidInfo.PcText == "U") { Kalibriert = true; }
                        // The tag in bits 14-15 must equal the requested index. Index 0 needs both
                        // bits clear, index 1 needs 0x4000 set and 0x8000 clear, and index 2 needs
                        // 0x8000 set and 0x4000 clear. A mismatch is logged and raises a plain
                        // Exception.
                        if ((Kalibriert) && (((xWerte & 0xC000) >> 14) != _index))
                        {
                            Tracer.WriteLine("TELIDLogging: getValue. Wrong axis to convert");
                            Tracer.WriteLine(string.Format("Expected {0}, found: {1}", _index, ((_data[1] & 0xC0) >> 6)));
                            throw new Exception("Wrong Axis");
                        }
                        // Either sign bit set makes the value count up from -2048; masking with
                        // GetMask(11) = 0x7FF also drops bit 11. For the word 0x17FF, bit 12 is
                        // set, so Negativ = -2048; the mask leaves 2047, and 2047 - 2048 = -1
                        // becomes -0.001.
                        if (((xWerte & 0x3000) >> 12) == 0) { Negativ = 0; } else { Negativ = -2048; }
                        xWerte = (ushort)(xWerte & GetMask(11));
                        rtnValue = (((double)(xWerte + Negativ)) * 0.001D);
                        //Filter370 02 - Durch Kallibrierung:
                        if (_telidInfo.CalibrationDecoded != null && _telidInfo.CalibrationDecoded is TELID322CalibrationDataset)
                        {
                            TELID322CalibrationDataset calibrationDataset = (TELID322CalibrationDataset)_telidInfo.CalibrationDecoded;
                            // Calibration is looked up by format first and axis second.
                            // FactorsList must therefore hold an entry at position _format (0
                            // here; 1, 2 and 13 to 15 in the other branches), with factor and
                            // offset arrays covering the axis index. A factor of 1.02 and an
                            // offset of -0.01 turn 1.000 into 1.010.
                            rtnValue = rtnValue * calibrationDataset.FactorsList[_format].factors[_index] + calibrationDataset.FactorsList[_format].offsets[_index];                                
                        }

                        // Rounding to three decimals happens before the degree conversion below,
                        // so inclination angles are computed from the rounded value.
                        rtnValue = Math.Round(rtnValue, 3);

                        //Umrechnung auf Grad bei Inklinationssensoren
                        if (_telidInfo.PcText == "42")
                        {
                            // For PcText "42" with PvText "10" or "21", GetGradFromGValue turns
                            // the value into an angle: 0.5 becomes 60.00 and 1.0 becomes 0.00.
                            // When T382i_Initial is initialized, the angle of the stored initial
                            // value for the same axis is subtracted. With InitialValueX = 0.866
                            // (30.00), a reading of 0.5 on x yields 30.00.
                            switch (_telidInfo.PvText)
                            {
                                case "10":
                                case "21":

                                    rtnValue = GetGradFromGValue(rtnValue);

                                    if (_telidInfo.T382i_Initial != null && _telidInfo.T382i_Initial.IsInitialized)
                                    {
                                        switch (_index)
                                        {
                                            case 0: //x-Axe

                                                rtnValue = rtnValue - GetGradFromGValue(_telidInfo.T382i_Initial.InitialValueX);
                                                break;

                                            case 1: //y-Axe

                                                rtnValue = rtnValue - GetGradFromGValue(_telidInfo.T382i_Initial.InitialValueY);
                                                break;

                                            case 2: //z-Axe

                                                rtnValue = rtnValue - GetGradFromGValue(_telidInfo.T382i_Initial.InitialValueZ);
                                                break;
                                        }
                                    }

                                    break;
                            }
                        }
                    }
                    else
                    {
                        Tracer.WriteLine("TELIDLogging: getValue. T382/322 not enough data bytes");
                        throw new IndexOutOfRangeException("getValue");
                    }
                    break;

                // Formats 1 and 2 share the word layout of format 0, with three differences: they
                // always enforce the axis tag, they scale by 0.002 and 0.004 instead of 0.001, and
                // they never convert to an angle. The raw count 1000 gives 2.000 for format 1 and
                // 4.000 for format 2.
                case 1: //T322
                case 2: //T322

                    if (_data.Length >= 6)
                    {
                        switch (_index)
                        {
                            case 0:
                                xWerte = (ushort)((_data[1] * 256) + _data[0]);
                                break;

                            case 1:
                                xWerte = (ushort)((_data[3] * 256) + _data[2]);
                                break;

                            case 2:
                            default:
                                xWerte = (ushort)((_data[5] * 256) + _data[4]);
                                break;
                        }
                        if (((xWerte & 0xC000) >> 14) != _index)
                        {
                            Tracer.WriteLine("TELIDLogging: getValue. Wrong axis to convert");
                            Tracer.WriteLine(string.Format("Expected {0}, found: {1}", _index, ((_data[1] & 0xC0) >> 6)));
                            throw new Exception("Wrong Axis");
                        }
                        if (((xWerte & 0x3000) >> 12) == 0) { Negativ = 0; } else { Negativ = -2048; }
                        xWerte = (ushort)(xWerte & GetMask(11));
                        switch (_format)
                        {
                            case 1:
                                rtnValue = (((double)(xWerte + Negativ)) * 0.002D);
                                break;
                            case 2:
                                rtnValue = (((double)(xWerte + Negativ)) * 0.004D);
                                break;
                        }
                        if (_telidInfo.CalibrationDecoded != null && _telidInfo.CalibrationDecoded is TELID322CalibrationDataset)
                        { 
                            TELID322CalibrationDataset calibrationDataset = (TELID322CalibrationDataset)_telidInfo.CalibrationDecoded;
                            rtnValue = rtnValue * calibrationDataset.FactorsList[_format].factors[_index] + calibrationDataset.FactorsList[_format].offsets[_index];
                        }
                        rtnValue = Math.Round(rtnValue, 3);
                    }
                    else
                    {
                        Tracer.WriteLine("TELIDLogging: getValue. T382/322 not enough data bytes");
                        throw new IndexOutOfRangeException("getValue");
                    }
                    break;

                // Format 5 reads two big-endian words from four bytes. Index 0 clears the two
                // lowest status bits of the first word and maps it linearly to °C before unit
                // conversion: 0x66, 0x66 gives 0x6664, about 23.43, shown as 23.4 in °C. Index 1
                // returns the second word unscaled, and any other index returns 0.
                case 5: //T332      (case 4, 8)
                    if (_data.Length >= 4)
                    {
                        switch (_index)
                        {
                            case 0: // Temperature
                                temp = (UInt16)((_data[0] * 256) + _data[1]);
                                temp = (UInt16)(temp & 0xfffc); //Clear Status Bits 
                                rtnValue = (-46.85 + 175.72 * ((temp) / Math.Pow(2, 16))); //(Factory Unit: Deg Celcius)

                                rtnValue = GetTemperatureNewUnit(rtnValue); //New Unit
                                break;

                            case 1: // humidity
                                temp = (UInt16)((_data[2] * 256) + _data[3]);
                                rtnValue = Convert.ToDouble(temp);
                                break;
                        }
                    }
                    else
                    {
                        Tracer.WriteLine("TELIDLogging: getValue. T332 not enough data bytes");
                        throw new IndexOutOfRangeException("getValue");
                    }
                    break;

                // Format 6 index 0 is humidity: the first word with the two low bits of _data[1]
                // cleared, scaled as -6 + 125 * raw / 65536 and rounded to one decimal, with no
                // unit conversion. Bytes 0x80, 0x00 give 32768, so -6 + 62.5 = 56.5. Index 1
                // returns the second word unscaled.
                case 6: //T312/T312.85 (case 7, 9)
                    if (_data.Length >= 4)
                    {
                        switch (_index)
                        {
                            case 0:
                                double temp_H = _data[0] * 256 + (_data[1] & 0xfc); //clear status bits
                                rtnValue = (Math.Round(-6 + (125 * (temp_H / Math.Pow(2, 16))), 1));
                                break;

                            case 1:
                                temp = (UInt16)((_data[2] * 256) + _data[3]);
                                rtnValue = Convert.ToDouble(temp);
                                break;
                        }
                    }
                    else
                    {
                        Tracer.WriteLine("TELIDLogging: getValue. T332 not enough data bytes");
                        throw new IndexOutOfRangeException("getValue");
                    }
                    break;

                // Format 7 reverses the channel order of format 5 and adds a third word. Humidity
                // comes from bytes 0-1 as in format 6 and temperature from bytes 2-3 as in format
                // 5; any other index returns bytes 4-5 unscaled.
                case 7: //T302 (case 8, 14)
                    if (_data.Length >= 6)
                    {
                        switch (_index)
                        {
                            // Humidity
                            case 0:
                                temp = (UInt16)((_data[0] * 256) + (_data[1] & 0xfc));
                                rtnValue = (Math.Round(-6 + (125 * (temp / Math.Pow(2, 16))), 1));
                                break;

                            //Temperature
                            case 1:
                                temp = (UInt16)((_data[2] * 256) + _data[3]);
                                temp = (UInt16)(temp & 0xfffc); //Clear Status Bits 
                                rtnValue = (-46.85 + 175.72 * ((temp) / Math.Pow(2, 16))); //(Factory Unit: Deg Celcius)
                                rtnValue = GetTemperatureNewUnit(rtnValue); //New Unit
                                break;

                            //Index
                            default:
                                temp = (UInt16)((_data[4] * 256) + _data[5]);
                                rtnValue = Convert.ToDouble(temp);
                                break;
                        }
                    }
                    else
                    {
                        Tracer.WriteLine("TELIDLogging: getValue. T332 not enough data bytes");
                        throw new IndexOutOfRangeException("getValue");
                    }
                    break;

                // Format 8 keeps a 12-bit two's-complement value in the top 12 bits of a
                // big-endian word, at 0.0625 per count, and ignores _index. Positive: 0x19, 0x00
                // gives 0x1900 >> 4 = 400, so 25.0. Negative: 0xFF, 0x00 gives 0x0FF0, masking
                // with 0x7ff leaves 0x7F0 = 2032, and 2032 - 0x800 = -16, so -1.0.
                case 8: //T311/T311 for ACE (case 10, 15)
                    if (_data.Length >= 2)
                    {
                        temp = (UInt16)((_data[0] * 256) + _data[1]);
                        if ((temp & 0x8000) != 0)
                        {
                            temp = (UInt16)(temp >> 4); //Shift so only the 12bit remain
                            temp = (UInt16)(temp & 0x7ff); //anything else "AND-ed"  = 0
                            rtnValue = (double)(((float)(temp - 0x800)) * 0.0625);
                        }
                        else
                        {
                            temp = (UInt16)(temp >> 4); //Shift so only the 12bit remain
                            rtnValue = (double)(((float)temp) * 0.0625);
                        }
                        rtnValue = GetTemperatureNewUnit(rtnValue); //New Unit
                    }
                    else
                    {
                        Tracer.WriteLine("TELIDLogging: getValue. T312 not enough data bytes");
                        throw new IndexOutOfRangeException("getValue");
                    }
                    break;

                // Format 9 decodes with a TELID342CalibrationDataset and yields 0 without one. D1
                // is the 24-bit value in bytes 0-2 and D2 the one in bytes 3-5. Then dT = D2 - C5
                // * 256 and TEMP = 2000 + dT * C6 / 2^23, in hundredths of a degree, since TEMP is
                // later divided by 100 and passed on as °C. With dT = 0, TEMP is 2000, that is
                // 20.00.
                case 9: //T342 (case 11, 16)
                    if (_data.Length >= 6)
                    {
                        if (_telidInfo.CalibrationDecoded != null && _telidInfo.CalibrationDecoded is TELID342CalibrationDataset)
                        {
                            uint D1 = (uint)(_data[0] * 65536 + _data[1] * 256 + _data[2]);
                            int D2 = (_data[3] * 65536 + _data[4] * 256 + _data[5]);
                            TELID342CalibrationDataset calibrationDataset = (TELID342CalibrationDataset)_telidInfo.CalibrationDecoded;
                            double dT = ((uint)D2) - (calibrationDataset.C5 * (Math.Pow(2, 8)));
                            //actual temperature:
                            double TEMP = 2000 + (dT * calibrationDataset.C6) / (Math.Pow(2, 23));
                            double OFF;
                            double SENS;
                            double OFF2;
                            double SENS2;
                            double T2;

                            // PvText is parsed as hex, so a non-hex text makes Byte.Parse throw
                            // FormatException. Bit 0 selects the first correction set and a final
                            // divisor of 10; bit 1 selects the second set and a divisor of 100.
                            // For pressure, bit 0 takes precedence, and with neither bit set index
                            // 0 keeps the value 0.
                            Byte PV = (Byte)Byte.Parse(_telidInfo.PvText, System.Globalization.NumberStyles.HexNumber);
                            if (_index == 0)
                            {
                                OFF = calibrationDataset.C2 * (Math.Pow(2, 16)) + ((calibrationDataset.C4 * dT) / (Math.Pow(2, 7)));
                                SENS = calibrationDataset.C1 * (Math.Pow(2, 15)) + ((calibrationDataset.C3 * dT) / (Math.Pow(2, 8)));

                                if ((PV & 1) != 0)
                                {
                                    // TEMP is in hundredths, so TEMP / 100 < 20 means below 20.00,
                                    // and < -15 means below -15.00. The squared terms are built
                                    // from the first-order TEMP and subtracted from OFF and SENS
                                    // before the pressure formula. At exactly 2000 the high branch
                                    // runs and both terms are 0.
                                    if (((TEMP / 100) < 20))
                                    { //Low temperature
                                        OFF2 = 3 * (Math.Pow((TEMP - 2000), 2) / (Math.Pow(2, 1)));
                                        SENS2 = 5 * (Math.Pow((TEMP - 2000), 2) / (Math.Pow(2, 3)));
                                        if (((TEMP / 100) < -15))
                                        { //very low temperature
                                            OFF2 += 7 * (Math.Pow((TEMP + 1500), 2));
                                            SENS2 += 4 * (Math.Pow((TEMP + 1500), 2));
                                        }
                                    }
                                    else
                                    { //high temperature
                                        OFF2 = 1 * (Math.Pow((TEMP - 2000), 2) / (Math.Pow(2, 4)));
                                        SENS2 = 0;
                                    }

                                    //second order pressure correction
                                    OFF -= OFF2;
                                    SENS -= SENS2;
                                    // Pressure is (D1 * SENS / 2^21 - OFF) / 2^15. Dividing by 10
                                    // here, or by 100 for bit 1, leaves mbar, which
                                    // GetPressureNewUnit requires as input.
                                    rtnValue = (Double)(((D1 * SENS / (Math.Pow(2, 21))) - OFF) / (Math.Pow(2, 15)));
                                    rtnValue /= 10;
                                    rtnValue = GetPressureNewUnit(rtnValue);
                                }
                                else if ((PV & 2) != 0)
                                {
                                    if (((TEMP / 100) < 20))
                                    { //Low temperature
                                        OFF2 = 3 * (Math.Pow((TEMP - 2000), 2));
                                        SENS2 = 7 * (Math.Pow((TEMP - 2000), 2) / (Math.Pow(2, 3)));
                                        if (((TEMP / 100) < -15))
                                        { //very low temperature
                                            SENS2 += 2 * (Math.Pow((TEMP + 1500), 2));
                                        }
                                    }
                                    else
                                    {
                                        OFF2 = 0;
                                        SENS2 = 0;
                                        // Above 45.00 (TEMP > 4500) SENS2 becomes negative, so
                                        // subtracting it below raises SENS.
                                        if (((TEMP / 100) > 45))
                                        { //high temperature
                                            SENS2 -= (Math.Pow((TEMP - 4500), 2) / (Math.Pow(2, 3)));
                                        }
                                    }

                                    //second order pressure correction
                                    OFF -= OFF2;
                                    SENS -= SENS2;
                                    rtnValue = (((D1 * SENS / (Math.Pow(2, 21))) - OFF) / (Math.Pow(2, 15)));
                                    rtnValue /= 100;
                                    rtnValue = GetPressureNewUnit(rtnValue);
                                }
                            }
                            else
                            {
                                // Any index other than 0 yields temperature, with T2 built from dT
                                // squared. The bit 0 and bit 1 corrections are not exclusive: with
                                // both bits set, both T2 values are subtracted, and the second
                                // threshold test sees the already corrected TEMP. The result in
                                // hundredths is divided by 100 and converted.
                                if ((PV & 1) != 0)
                                {
                                    if (((TEMP / 100) < 20))
                                    { //Low temperature
                                        T2 = 3 * (Math.Pow(dT, 2) / (Math.Pow(2, 33)));
                                    }
                                    else
                                    { //high temperature                            
                                        T2 = 7 * (Math.Pow(dT, 2) / (Math.Pow(2, 37)));
                                    }
                                    TEMP -= T2;
                                }
                                if ((PV & 2) != 0)
                                {
                                    if (((TEMP / 100) < 20))
                                    { //Low temperature
                                        T2 = (Math.Pow(dT, 2) / (Math.Pow(2, 31)));
                                    }
                                    else
                                    { //high temperature
                                        T2 = 0;
                                    }
                                    TEMP -= T2;
                                }
                                rtnValue = (TEMP / 100);
                                rtnValue = GetTemperatureNewUnit(rtnValue);
                            }

                        }
                    }
                    else
                    {
                        Tracer.WriteLine("TELIDLogging: getValue. T342 not enough data bytes");
                        throw new IndexOutOfRangeException("getValue");
                    }
                    break;

                // Format 11 holds five big-endian words in ten bytes, one per index 0 to 4; any
                // higher index reads the fifth word. Without a TELID352CalibrationDataset the
                // result stays 0.
                case 11: //T352 (case 13, 18)
                    if (_data.Length >= 10)
                    {
                        switch (_index)
                        {
                            case 0:
                                rawValue = (uint)((_data[0] * 256) + _data[1]);
                                break;

                            case 1:
                                rawValue = (uint)((_data[2] * 256) + _data[3]);
                                break;

                            case 2:
                                rawValue = (uint)((_data[4] * 256) + _data[5]);
                                break;

                            case 3:
                                rawValue = (uint)((_data[6] * 256) + _data[7]);
                                break;

                            case 4:
                            default:
                                rawValue = (uint)((_data[8] * 256) + _data[9]);
                                break;
                        }
                        if (_telidInfo.CalibrationDecoded != null && _telidInfo.CalibrationDecoded is TELID352CalibrationDataset)
                        {
                            // Each word is sign-and-magnitude rather than two's complement: bit 15
                            // is the sign and bits 0-14 count in steps of 0.125. The word 0x8010
                            // gives 16 * 0.125 = 2, negated to -2.0. That difference goes through
                            // Diff * Rx / (Vo - Diff), is offset by Off and is divided by 0.00385
                            // * Off, giving °C for GetTemperatureNewUnit.
                            bool negativeValue = (rawValue & 0x8000) != 0;
                            rawValue = rawValue & 0x7fff; //get rid of sign and positiv bit
                            double Diff = rawValue * 0.125;
                            if (negativeValue) { Diff = Diff * -1; }
                            TELID352CalibrationDataset calibrationDataset = (TELID352CalibrationDataset)_telidInfo.CalibrationDecoded;
                            rtnValue = Diff * calibrationDataset.Rx;
                            rtnValue = rtnValue / (calibrationDataset.Vo - Diff);
                            rtnValue = rtnValue - calibrationDataset.Off;
                            rtnValue = rtnValue / (0.00385 * calibrationDataset.Off);
                            rtnValue = GetTemperatureNewUnit(rtnValue);
                        }
                    }
                    else
                    {
                        Tracer.WriteLine("TELIDLogging: getValue. T352 not enough data bytes");
                        throw new IndexOutOfRangeException("getValue");
                    }
                    break;

                // Format 12 requires a TELID343_02CalibrationDataset: null throws
                // ArgumentNullException and any other type throws ArgumentException. Index 0
                // interpolates the first word linearly between the calibration points P_16384 and
                // P_49152 at those raw counts. With P_16384 = 0 and P_49152 = 10, bytes 0x80, 0x00
                // (32768) give 16384 * 10 / 32768 = 5, which the multiplication below turns into
                // 5000 mbar.
                case 12: //T342_v02 (case 12)

                    if (_data.Length >= 4)
                    {
                        if (_telidInfo.CalibrationDecoded != null)
                        {
                            if (_telidInfo.CalibrationDecoded is TELID343_02CalibrationDataset)
                            {
                                TELID343_02CalibrationDataset _TELID343_02CalibrationDataset = _telidInfo.CalibrationDecoded as TELID343_02CalibrationDataset;
                                switch (_index)
                                {
                                    case 0:

                                        rtnValue = ((_data[0] * 256) + _data[1] - 16384) * (_TELID343_02CalibrationDataset.P_49152 - _TELID343_02CalibrationDataset.P_16384) / 32768f + _TELID343_02CalibrationDataset.P_16384;

                                        // The initial amplification and offset act on the
                                        // interpolated value before the multiplication by 1000, so
                                        // they are in the calibration's own unit, not in mbar.
                                        if (_telidInfo.T343_02_Initial != null)
                                        {
                                            rtnValue = rtnValue * _telidInfo.T343_02_Initial.Amplification + _telidInfo.T343_02_Initial.Offset;
                                        }

                                        rtnValue = rtnValue * 1000.0; //Pressure in mbar

                                        rtnValue = GetPressureNewUnit(rtnValue); //New Unit

                                        break;

                                    case 1:
                                        // Temperature uses the top 12 bits of the second word:
                                        // subtract 24, multiply by 0.05 and subtract 50. Bytes
                                        // 0x5F, 0x40 give 0x5F40 >> 4 = 1524, so (1524 - 24) *
                                        // 0.05 - 50 = 25.0. Other indices return 0.
                                        rtnValue = ((((_data[2] * 256) + _data[3]) >> 4) - 24) * 0.05 - 50;

                                        rtnValue = GetTemperatureNewUnit(rtnValue); //New Unit

                                        break;
                                }
                            }
                            else
                            {
                                throw new ArgumentException("Something is wrong with TELID343.02 calibration");
                            }
                        }
                        else
                        {
                            throw new ArgumentNullException("TELID 343.02 calibration is null!");
                        }
                    }
                    else
                    {
                        Tracer.WriteLine("TELIDLogging: getValue. T342 not enough data bytes");
                        throw new IndexOutOfRangeException("getValue");
                    }

                    break;

                // Formats 13 to 15 repeat the decoding of formats 1 and 2, always checking the
                // axis tag, at 0.001, 0.002 and 0.004 per count. Calibration reads FactorsList
                // entries 13 to 15, so the dataset list has to reach that far.
                case 13: //Filter T322_2g
                case 14: //Filter T322_4g
                case 15: //Filter T322_8g

                    if (_data.Length >= 6)
                    {
                        switch (_index)
                        {
                            case 0:
                                xWerte = (ushort)((_data[1] * 256) + _data[0]);
                                break;
                            case 1:
                                xWerte = (ushort)((_data[3] * 256) + _data[2]);
                                break;
                            case 2:
                            default:
                                xWerte = (ushort)((_data[5] * 256) + _data[4]);
                                break;
                        }
                        if (((xWerte & 0xC000) >> 14) != _index)
                        {
                            Tracer.WriteLine("TELIDLogging: getValue. Wrong axis to convert");
                            Tracer.WriteLine(string.Format("Expected {0}, found: {1}", _index, ((_data[1] & 0xC0) >> 6)));
                            throw new Exception("Wrong Axis");
                        }
                        if (((xWerte & 0x3000) >> 12) == 0) { Negativ = 0; } else { Negativ = -2048; }
                        xWerte = (ushort)(xWerte & GetMask(11));
                        switch (_format)
                        {
                            case 13:
                                rtnValue = (((double)(xWerte + Negativ)) * 0.001D);
                                break;
                            case 14:
                                rtnValue = (((double)(xWerte + Negativ)) * 0.002D);
                                break;
                            case 15:
                                rtnValue = (((double)(xWerte + Negativ)) * 0.004D);
                                break;
                        }
                        if (_telidInfo.CalibrationDecoded != null && _telidInfo.CalibrationDecoded is TELID322CalibrationDataset)
                        { 
                            TELID322CalibrationDataset calibrationDataset = (TELID322CalibrationDataset)_telidInfo.CalibrationDecoded;
                            rtnValue = (rtnValue * calibrationDataset.FactorsList[_format].factors[_index]) + calibrationDataset.FactorsList[_format].offsets[_index];
                        }
                        rtnValue = Math.Round(rtnValue, 3);
                    }
                    else
                    {
                        Tracer.WriteLine("TELIDLogging: getValue. T382/322 not enough data bytes");
                        throw new IndexOutOfRangeException("getValue");
                    }
                    break;

                // Format 16 returns the first byte as it is, with no length check, so an empty
                // array makes the indexer throw IndexOutOfRangeException directly and nothing is
                // logged.
                case 16: //T316.01
                    rtnValue = _data[0];
                    break;

                // Format 17 reads one big-endian wetness word from bytes 0-1 and ignores _index.
                // On a Platform.IsLORREVEXAdvanced system the raw count is returned. Otherwise a
                // TELID354CalibrationDataset maps the count to a percentage, and without one the
                // result is 0.
                case 17: //T354

                    if (_data.Length >= 2)
                    {
                        wetness = (uint)((_data[0] * 256) + _data[1]);
                        if (!Platform.IsLORREVEXAdvanced)
                        {
                            if (_telidInfo.CalibrationDecoded != null && _telidInfo.CalibrationDecoded is TELID354CalibrationDataset)
                            {
                                TELID354CalibrationDataset calibrationDataset = (TELID354CalibrationDataset)_telidInfo.CalibrationDecoded;
                                // A and B form a falling line that maps ADC_Min to 100 and ADC_Max
                                // to 0. With ADC_Min 1000 and ADC_Max 3000, A = -0.05 and B = 100
                                // / (1 - 1/3) = 150, so a count of 2000 gives 50. The result is
                                // rounded to a whole number and clamped to 0..100, so a count of
                                // 500 gives 125, stored as 100.
                                double A = -(100.0 / (calibrationDataset.ADC_Max - calibrationDataset.ADC_Min));
                                double B = 100.0 / (1 - ((double)calibrationDataset.ADC_Min / calibrationDataset.ADC_Max));
                                rtnValue = (wetness * A) + B;

                                rtnValue = Math.Round(rtnValue, 0);
                                if (rtnValue < 0) { rtnValue = 0; }
                                if (rtnValue > 100) { rtnValue = 100; }
                            }
                        }
                        else
                        {
                            rtnValue = wetness;
                        }
                    }
                    else
                    {
                        Tracer.WriteLine("TELIDLogging: getValue. T354 not enough data bytes");
                        throw new IndexOutOfRangeException("getValue");
                    }

                    break;

                // Format 18 decodes exactly like format 8: a 12-bit two's-complement value in the
                // top 12 bits of bytes 0-1, at 0.0625 per count, ignoring _index.
                case 18: //T311_tmp117

                    if (_data.Length >= 2)
                    {
                        temp = (UInt16)((_data[0] * 256) + _data[1]);
                        if ((temp & 0x8000) != 0)
                        {
                            temp = (UInt16)(temp >> 4); //Shift so only the 12bit remain
                            temp = (UInt16)(temp & 0x7ff); //anything else "AND-ed"  = 0
                            rtnValue = (double)(((float)(temp - 0x800)) * 0.0625);
                        }
                        else
                        {
                            temp = (UInt16)(temp >> 4); //Shift so only the 12bit remain
                            rtnValue = (double)(((float)temp) * 0.0625);
                        }
                        rtnValue = GetTemperatureNewUnit(rtnValue); //New Unit
                    }
                    else
                    {
                        Tracer.WriteLine("TELIDLogging: getValue. T354T not enough data bytes");
                        throw new IndexOutOfRangeException("getValue");
                    }
                    break;

                // Format 19 combines the two. Index 0 is the wetness word in bytes 0-1, handled as
                // in format 17, and index 1 is the temperature word in bytes 2-3, decoded as in
                // format 18. Other indices return 0.
                case 19: //T354_t

                    if (_data.Length >= 4)
                    {
                        switch (_index)
                        {
                            case 0:
                                wetness = (uint)((_data[0] * 256) + _data[1]);
                                if (!Platform.IsLORREVEXAdvanced)
                                {
                                    if (_telidInfo.CalibrationDecoded != null && _telidInfo.CalibrationDecoded is TELID354CalibrationDataset)
                                    {
                                        TELID354CalibrationDataset calibrationDataset = (TELID354CalibrationDataset)_telidInfo.CalibrationDecoded;
                                        double A = -(100.0 / (calibrationDataset.ADC_Max - calibrationDataset.ADC_Min));
                                        double B = 100.0 / (1 - ((double)calibrationDataset.ADC_Min / calibrationDataset.ADC_Max));
                                        rtnValue = (wetness * A) + B;

                                        rtnValue = Math.Round(rtnValue, 0);
                                        if (rtnValue < 0) { rtnValue = 0; }
                                        if (rtnValue > 100) { rtnValue = 100; }
                                    }
                                }
                                else
                                {
                                    rtnValue = wetness;
                                }
                                break;

                            case 1:
                                temp = (UInt16)((_data[2] * 256) + _data[3]);
                                if ((temp & 0x8000) != 0)
                                {
                                    temp = (UInt16)(temp >> 4); //Shift so only the 12bit remain
                                    temp = (UInt16)(temp & 0x7ff); //anything else "AND-ed"  = 0
                                    rtnValue = (double)(((float)(temp - 0x800)) * 0.0625);
                                }
                                else
                                {
                                    temp = (UInt16)(temp >> 4); //Shift so only the 12bit remain
                                    rtnValue = (double)(((float)temp) * 0.0625);
                                }
                                rtnValue = GetTemperatureNewUnit(rtnValue); //New Unit
                                break;
                        }
                    }
                    else
                    {
                        Tracer.WriteLine("TELIDLogging: getValue. T354 VWC+T not enough data bytes");
                        throw new IndexOutOfRangeException("getValue");
                    }

                    break;

                // Compressed formats pack values in three-byte groups. Format 168 index 0 reads
                // bytes 0-2 as a 24-bit value, then tests bit 15 and shifts as format 8 does; when
                // _data[0] is 0 the result equals format 8 applied to bytes 1-2. Index 1 returns
                // bytes 3-5 as a 24-bit counter, so 0x00, 0x01, 0x00 gives 256.
                case 168: //T311 compressed - Temp.
                    if (_data.Length >= 6)
                    {
                        switch (_index)
                        {
                            case 0:
                                rawValue = (uint)((_data[0] * 65536) + (_data[1] * 256) + _data[2]);
                                if ((rawValue & 0x8000) != 0)
                                {
                                    rawValue = rawValue >> 4; //Shift so only the 12bit remain
                                    rawValue = rawValue & 0x7ff; //anything else "AND-ed"  = 0
                                    rtnValue = (double)(((float)((int)rawValue - 0x800)) * 0.0625);
                                }
                                else
                                {
                                    rawValue = rawValue >> 4; //Shift so only the 12bit remain
                                    rtnValue = (double)(((float)rawValue) * 0.0625);
                                }
                                rtnValue = GetTemperatureNewUnit(rtnValue); //New Unit
                                break;

                            case 1:
                                rtnValue = (_data[3] * 65536) + (_data[4] * 256) + _data[5];
                                break;
                        }
                    }
                    else
                    {
                        Tracer.WriteLine("TELIDLogging: getValue. T312 compressed not enough data bytes");
                        throw new IndexOutOfRangeException("getValue");
                    }
                    break;

                // Format 166 takes humidity from bytes 1-2 as in format 6. For index 1 it returns
                // the word in bytes 4-5 unscaled (labelled "-" by GetUnit), and for index 2 the
                // 24-bit counter from bytes 6-8.
                case 166: // T332 compressed (Humidity / Temp. / Index)

                    if (_data.Length >= 9)
                    {
                        switch (_index)
                        {
                            case 0: //Humidity
                                double temp_H = (double)(((_data[1] * 256) + (_data[2] & 0xfc))); //clear status bits
                                rtnValue = (Math.Round(-6 + (125 * (temp_H / Math.Pow(2, 16))), 1));
                                break;

                            case 1: //Temperature
                                UInt16 temp_T = (UInt16)((_data[4] * 256) + _data[5]);
                                rtnValue = Convert.ToDouble(temp_T);
                                break;

                            case 2: //Index
                                rtnValue = (_data[6] * 65536) + (_data[7] * 256) + _data[8];
                                break;
                        }
                    }
                    else
                    {
                        Tracer.WriteLine("TELIDLogging: getValue. T332 compressed not enough data bytes");
                        throw new IndexOutOfRangeException("getValue");
                    }
                    break;

                // Format 167 uses four groups in twelve bytes: humidity from bytes 1-2,
                // temperature from bytes 4-5 using the format 5 formula, an unscaled reserved word
                // from bytes 7-8, and the counter from bytes 9-11.
                case 167: // T312.85 compressed (Humidity / Temp. / Reserved / Index)

                    if (_data.Length >= 12)
                    {
                        switch (_index)
                        {
                            case 0: //Humidity
                                double temp_H = ((_data[1] * 256) + (_data[2] & 0xfc)); //clear status bits
                                rtnValue = (Math.Round(-6 + (125 * (temp_H / Math.Pow(2, 16))), 1));
                                break;

                            case 1: //Temperature
                                UInt16 temp_T = (UInt16)((_data[4] * 256) + _data[5]);
                                temp_T = (UInt16)(temp_T & 0xfffc); //Clear Status Bits 
                                rtnValue = (-46.85 + 175.72 * ((temp_T) / Math.Pow(2, 16))); //(Factory Unit: Deg Celcius)
                                rtnValue = GetTemperatureNewUnit(rtnValue); //New Unit
                                break;

                            case 2: //Reserved
                                temp_T = (UInt16)((_data[7] * 256) + _data[8]);
                                rtnValue = Convert.ToDouble(temp_T);
                                break;

                            case 3: //Index
                                rtnValue = (_data[9] * 65536) + (_data[10] * 256) + _data[11];
                                break;
                        }
                    }
                    else
                    {
                        Tracer.WriteLine("TELIDLogging: getValue. T332 compressed not enough data bytes");
                        throw new IndexOutOfRangeException("getValue");
                    }
                    break;

                // Format 172 decodes like format 12, with each value moved into a three-byte
                // group: pressure from bytes 1-2, temperature from bytes 4-5, and for index 2 the
                // counter from bytes 6-8. Unlike format 12, a missing or differently typed
                // calibration does not throw; the result stays 0 for every index, the counter
                // included.
                case 172: //T343.v02 compressed

                    if (_data.Length >= 9)
                    {
                        if (_telidInfo.CalibrationDecoded != null && _telidInfo.CalibrationDecoded is TELID343_02CalibrationDataset)
                        {
                            TELID343_02CalibrationDataset _TELID343_02CalibrationDataset = _telidInfo.CalibrationDecoded as TELID343_02CalibrationDataset;
                            switch (_index)
                            {
                                case 0:

                                    rtnValue = ((_data[1] * 256) + _data[2] - 16384) * (_TELID343_02CalibrationDataset.P_49152 - _TELID343_02CalibrationDataset.P_16384) / 32768f + _TELID343_02CalibrationDataset.P_16384;

                                    if (_telidInfo.T343_02_Initial != null)
                                    {
                                        rtnValue = rtnValue * _telidInfo.T343_02_Initial.Amplification + _telidInfo.T343_02_Initial.Offset;
                                    }

                                    rtnValue = rtnValue * 1000.0; //Pressure in mbar

                                    rtnValue = GetPressureNewUnit(rtnValue); //New Unit

                                    break;

                                case 1:
                                    rtnValue = ((((_data[4] * 256) + _data[5]) >> 4) - 24) * 0.05 - 50;

                                    rtnValue = GetTemperatureNewUnit(rtnValue); //New Unit

                                    break;

                                case 2:
                                    rtnValue = (_data[6] * 65536) + (_data[7] * 256) + _data[8];
                                    break;
                            }
                        }
                    }
                    else
                    {
                        Tracer.WriteLine("TELIDLogging: getValue. T343 compressed not enough data bytes");
                        throw new IndexOutOfRangeException("getValue");
                    }

                    break;

                // Format 174 reads wetness from all 24 bits of bytes 0-2 before applying the
                // format 17 mapping. Index 1 returns the counter from bytes 3-5.
                case 174: //T354.compressed

                    if (_data.Length >= 6)
                    {
                        switch (_index)
                        {
                            case 0:
                                wetness = (uint)((_data[0] * 65536) + (_data[1] * 256) + _data[2]);

                                if (!Platform.IsLORREVEXAdvanced)
                                {
                                    if (_telidInfo.CalibrationDecoded != null && _telidInfo.CalibrationDecoded is TELID354CalibrationDataset)
                                    {
                                        TELID354CalibrationDataset calibrationDataset = (TELID354CalibrationDataset)_telidInfo.CalibrationDecoded;
                                        double A = -(100.0 / (calibrationDataset.ADC_Max - calibrationDataset.ADC_Min));
                                        double B = 100.0 / (1 - ((double)calibrationDataset.ADC_Min / calibrationDataset.ADC_Max));
                                        rtnValue = (wetness * A) + B;

                                        rtnValue = Math.Round(rtnValue, 0);
                                        if (rtnValue < 0) { rtnValue = 0; }
                                        if (rtnValue > 100) { rtnValue = 100; }
                                    }
                                }
                                else
                                {
                                    rtnValue = wetness;
                                }
                                break;

                            case 1:
                                rtnValue = (_data[3] * 65536) + (_data[4] * 256) + _data[5];
                                break;
                        }
                    }
                    else
                    {
                        Tracer.WriteLine("TELIDLogging: getValue. T354 compressed not enough data bytes");
                        throw new IndexOutOfRangeException("getValue");
                    }

                    break;

                // Format 175 decodes as format 168 does: temperature from the 24-bit value in
                // bytes 0-2 and the counter from bytes 3-5.
                case 175: //T311.tmp117 compressed - Temp.

                    if (_data.Length >= 6)
                    {
                        switch (_index)
                        {
                            case 0:
                                rawValue = (UInt32)((_data[0] * 65536) + (_data[1] * 256) + _data[2]);
                                if ((rawValue & 0x8000) != 0)
                                {
                                    rawValue = rawValue >> 4; //Shift so only the 12bit remain
                                    rawValue = rawValue & 0x7ff; //anything else "AND-ed"  = 0
                                    rtnValue = (double)(((float)((int)rawValue - 0x800)) * 0.0625);
                                }
                                else
                                {
                                    rawValue = rawValue >> 4; //Shift so only the 12bit remain
                                    rtnValue = (double)(((float)rawValue) * 0.0625);
                                }
                                rtnValue = GetTemperatureNewUnit(rtnValue); //New Unit
                                break;

                            case 1:
                                //Index                            
                                rtnValue = (_data[3] * 65536) + (_data[4] * 256) + _data[5];
                                break;
                        }
                    }
                    else
                    {
                        Tracer.WriteLine("TELIDLogging: getValue. T354 T compressed not enough data bytes");
                        throw new IndexOutOfRangeException("getValue");
                    }

                    break;

                // Format 176 has three groups: wetness from bytes 0-2 as in format 174,
                // temperature from bytes 3-5 as in format 168, and the counter from bytes 6-8.
                case 176: //T354.t compressed

                    if (_data.Length >= 9)
                    {
                        switch (_index)
                        {
                            case 0:

                                wetness = (uint)((_data[0] * 65536) + (_data[1] * 256) + _data[2]);

                                if (!Platform.IsLORREVEXAdvanced)
                                {
                                    if (_telidInfo.CalibrationDecoded != null && _telidInfo.CalibrationDecoded is TELID354CalibrationDataset)
                                    {
                                        TELID354CalibrationDataset calibrationDataset = (TELID354CalibrationDataset)_telidInfo.CalibrationDecoded;
                                        double A = -(100.0 / (calibrationDataset.ADC_Max - calibrationDataset.ADC_Min));
                                        double B = 100.0 / (1 - ((double)calibrationDataset.ADC_Min / calibrationDataset.ADC_Max));
                                        rtnValue = (wetness * A) + B;

                                        rtnValue = Math.Round(rtnValue, 0);
                                        if (rtnValue < 0) { rtnValue = 0; }
                                        if (rtnValue > 100) { rtnValue = 100; }
                                    }
                                }
                                else
                                {
                                    rtnValue = wetness;
                                }
                                break;

                            case 1:

                                rawValue = (uint)((_data[3] * 65536) + (_data[4] * 256) + _data[5]);

                                if ((rawValue & 0x8000) != 0)
                                {
                                    rawValue = rawValue >> 4; //Shift so only the 12bit remain
                                    rawValue = rawValue & 0x7ff; //anything else "AND-ed"  = 0
                                    rtnValue = (double)(((float)((int)rawValue - 0x800)) * 0.0625);
                                }
                                else
                                {
                                    rawValue = rawValue >> 4; //Shift so only the 12bit remain
                                    rtnValue = (double)(((float)rawValue) * 0.0625);
                                }

                                rtnValue = GetTemperatureNewUnit(rtnValue); //New Unit

                                break;

                            case 2:
                                //Index                            
                                rtnValue = (_data[6] * 65536) + (_data[7] * 256) + _data[8];
                                break;
                        }
                    }
                    else
                    {
                        Tracer.WriteLine("TELIDLogging: getValue. T354 compressed not enough data bytes");
                        throw new IndexOutOfRangeException("getValue");
                    }
                    break;

                // Unknown formats do not throw; they are logged and return -1, so the caller gets
                // a number rather than an exception.
                default: //Unknown Format
                    Tracer.WriteLine(string.Format("TELIDLogging: wrong format: {0}", _format));
                    rtnValue = -1;
                    break;
            }
            return rtnValue;
        }

        //Convert Temparature from °C to new unit
        internal static double GetTemperatureNewUnit(double _tempInGradCelsius, int _numDecimals = -1)
        {
            // Takes a value in °C and converts it to ConfiguredUnit_Temperature; any unlisted unit
            // leaves it unchanged. For example, 25 °C becomes 77.0 in Fahrenheit, and in Rankine
            // (25 + 273.15) * 9 / 5 = 536.67, rounded to 536.7.
            double result = _tempInGradCelsius;

            switch (ConfiguredUnit_Temperature)
            {
                case TemperatureUnits.GradFahrenheit:
                    result = _tempInGradCelsius * 9.0 / 5.0 + 32.0; //° Celsius * 9/5 + 32
                    break;

                case TemperatureUnits.GradRankine:
                    result = (_tempInGradCelsius + 273.15) * 9.0 / 5.0; //(° Celsius + 273.15) * 9/5
                    break;

                case TemperatureUnits.Kelvin:
                    result = _tempInGradCelsius + 273.15; //° Celsius + 273.15
                    break;

                default: //Grad Celsius
                    break;
            }

            // A positive _numDecimals sets the precision. Zero or any negative value, including
            // the default -1, rounds to one decimal, so whole numbers cannot be requested.
            // Math.Round without a mode rounds midpoints to the nearest even digit.
            if (_numDecimals > 0)
            {
                result = Math.Round(result, _numDecimals);
            }
            else
            {
                result = Math.Round(result, 1);
            }

            return result;
        }

        //Convert Temparature from the configured unit to °C
        internal static double GetTemperature_Celsius(double _tempInConfiguredUnit)
        {
            // Inverse of GetTemperatureNewUnit, reading the same static field but without
            // rounding: 77 °F gives (77 - 32) * 5 / 9 = 25.
            switch (ConfiguredUnit_Temperature)
            {
                case TemperatureUnits.GradFahrenheit:
                    return (_tempInConfiguredUnit - 32.0) * 5.0 / 9.0; //= (° Fahrenheit - 32) * 5/9

                case TemperatureUnits.GradRankine:
                    return _tempInConfiguredUnit * 5.0 / 9.0 - 273.15; //= ° Rankine * 5/9 - 273.15

                case TemperatureUnits.Kelvin:
                    return _tempInConfiguredUnit - 273.15; //= Kelvin - 273.15

                default: //°C
                    return _tempInConfiguredUnit;
            }
        }

        //Convert Pressure from mbar to new unit
        internal static double GetPressureNewUnit(double _pressInmbar, int _numDecimals = -1)
        {
            // Takes mbar and scales it by the factor for ConfiguredUnit_Pressure; mbar and
            // unlisted units keep the value as it is.
            double result = _pressInmbar;

            switch (ConfiguredUnit_Pressure)
            {
                case PressureUnits.atm:
                    result = _pressInmbar * 0.000986923; //Pressure[mbar] * 0.000986923
                    break;
                case PressureUnits.kPa:
                    result = _pressInmbar / 10.0; //Pressure[mbar] / 10
                    break;
                case PressureUnits.psi:
                    result = _pressInmbar * 0.01450377; //Pressure[mbar] * 0.01450377
                    break;
                case PressureUnits.mmHg:
                    result = _pressInmbar * 0.750061575; //Pressure[mbar] * 0.750061575
                    break;
            }

            // A positive _numDecimals overrides the magnitude rule below. GetDeciValue_TelidNfc
            // and GetValueHfv2 call this method with the default -1.
            if (_numDecimals > 0)
            {
                result = Math.Round(result, _numDecimals);
            }
            else //min. 3 decimals
            {
                // Without an explicit precision, the number of decimals falls as the converted
                // value grows. For 1013.25 mbar: in mbar it rounds to 1013; in kPa, 101.325
                // becomes 101.3; in psi, about 14.696 becomes 14.7; in atm it becomes 1.000. Any
                // negative result is below 10 and keeps three decimals.
                if (result < 10)
                {
                    result = Math.Round(result, 3);
                }
                else if (result < 100)
                {
                    result = Math.Round(result, 2);
                }
                else if (result < 1000)
                {
                    result = Math.Round(result, 1);
                }
                else
                {
                    result = Math.Round(result);
                }
            }

            return result;
        }

        //Convert Pressure from the configured unit to mbar
        internal static double GetPressure_mbar(double _pressInConfiguredUnit)
        {
            // Inverse of GetPressureNewUnit, dividing by the same factors without rounding: 101.3
            // kPa gives 1013 mbar.
            switch (ConfiguredUnit_Pressure)
            {
                case PressureUnits.atm:
                    return _pressInConfiguredUnit / 0.000986923; //= Pressure[atm] / 0.000986923

                case PressureUnits.kPa:
                    return _pressInConfiguredUnit * 10.0; //= Pressure[kPa] * 10

                case PressureUnits.psi:
                    return _pressInConfiguredUnit / 0.01450377; //= Pressure[psi] / 0.01450377

                case PressureUnits.mmHg:
                    return _pressInConfiguredUnit / 0.750061575; //= Pressure[mmHg] / 0.750061575

                default: //mbar
                    return _pressInConfiguredUnit;
            }
        }

        internal static double GetDeciValue_TelidNfc(byte _byte1, byte _byte2, int numDecimals, bool _convertToNewUnitTemp = false, bool _convertToNewUnitPress = false)
        {
            // Decodes a signed 16-bit big-endian value in tenths and can convert it as a
            // temperature or as a pressure, but not both; the guard enforces this with
            // ArgumentException. numDecimals is applied last, after the unit conversion has
            // already rounded. Asking for 2 decimals on a converted temperature therefore still
            // yields at most one.
            if (_convertToNewUnitPress && _convertToNewUnitTemp)
            {
                throw new ArgumentException("Cannot convert to new Pressure and new Temperature units at the same time!!");
            }

            int tempValue = _byte1 * 256 + _byte2;
            // Clearing bit 15 and subtracting 0x8000 is the same as reading the word as two's
            // complement. Bytes 0xFF, 0x9C are 65436, which becomes 32668 - 32768 = -100, so
            // -10.0. Bytes 0x00, 0xFA give 250 and 25.0.
            if ((tempValue & 0x8000) != 0) //Bit 15 is 1 => negative value
            {
                tempValue = tempValue & 0x7fff;
                tempValue = tempValue - 0x8000;
            }

            double rtnValue = ((double)tempValue) / 10.0;

            if (_convertToNewUnitTemp)
            {
                rtnValue = GetTemperatureNewUnit(rtnValue);
            }
            if (_convertToNewUnitPress)
            {
                rtnValue = GetPressureNewUnit(rtnValue);
            }

            return Math.Round(rtnValue, numDecimals);
        }

        internal static double GetRawValue_TelidNfc(byte _byte1, byte _byte2)
        {
            // Same signed decoding without scaling or conversion: 0x80, 0x01 gives -32767.
            // Rounding an integer to 0 decimals leaves it unchanged.
            int tempValue = _byte1 * 256 + _byte2;
            if ((tempValue & 0x8000) != 0) //Bit 15 is 1 => negative value
            {
                tempValue = tempValue & 0x7fff;
                tempValue = tempValue - 0x8000;
            }

            return Math.Round((double)tempValue, 0); //Round to 0 decimals
        }

        //Calibrate or convert T311 value without old temp. conversion (case 7)  
        internal static double GetCalibratedValue311(byte _byte1, byte _byte2, Base_TELIDCalibration _calib)
        {
            // TELID_MakeFromTemp decodes the pair in °C. A TELID311CalibrationDataset is applied
            // next, still in °C, and only then is the unit converted; any other or null
            // calibration is skipped. Platform.IsLORREVEXComputer keeps two decimals, while -1
            // otherwise gives one.
            double rtnValue = Convert.ToDouble(TELID_MakeFromTemp(_byte1, _byte2));

            if (_calib != null && _calib is TELID311CalibrationDataset)
            {
                TELID311CalibrationDataset calibrationDataset = (TELID311CalibrationDataset)_calib;
                rtnValue = GetCalibrated_T311CalibDataset(rtnValue, calibrationDataset);
            }

            if (Platform.IsLORREVEXComputer)
            { //Computer tools show more decimals
                rtnValue = GetTemperatureNewUnit(rtnValue, 2); //New Unit
            }
            else
            {
                rtnValue = GetTemperatureNewUnit(rtnValue, -1); //New Unit
            }

            return rtnValue;
        }

        //Calibrate T311_pt1000 value without old temp. conversion (case 7)  
        internal static double GetCalibratedValue311_pt1000(byte _byte1, byte _byte2, TELID311_pt1000_Initialization _init, Base_TELIDCalibration _calib)
        {
            if (_init != null)
            {
                // The 12-bit reading comes from _byte1 and the high nibble of _byte2. Counts up to
                // 512 are doubled and raised by 24576, larger ones doubled and raised by 16384,
                // and VADC is that total times 4096 / 65536, that is, divided by 16. For example,
                // 0x10, 0x00 gives 256, then 25088, then 1568; 0x40, 0x00 gives 1024, then 18432,
                // then 1152.
                int tempValue = _byte1 * 256 + (_byte2 & 0xf0);
                tempValue = tempValue >> 4; //Get rid of the 4 status bits

                //Andere Berechnung ab übergültem Bereich V_ADC
                if (tempValue <= 512)
                {
                    tempValue = tempValue << 1;
                    tempValue = tempValue + 24576;
                }
                else
                {
                    tempValue = tempValue << 1;
                    tempValue = tempValue + 16384;
                }

                double VADC = tempValue * (4096 / Math.Pow(2, 16));

                // The _init values Rx, Vo and Off turn VADC into °C: VADC * Rx / (Vo - VADC),
                // minus Off, divided by 0.00385 * Off. The calibration dataset and the unit
                // conversion then follow as in GetCalibratedValue311.
                double rtnValue = (VADC * _init.Rx / (_init.Vo - VADC) - _init.Off) / (0.00385 * _init.Off);

                if (_calib != null && _calib is TELID311CalibrationDataset)
                {
                    TELID311CalibrationDataset calibrationDataset = (TELID311CalibrationDataset)_calib;
                    rtnValue = GetCalibrated_T311CalibDataset(rtnValue, calibrationDataset);
                }

                if (Platform.IsLORREVEXComputer)
                { //Computer tools show more decimals
                    rtnValue = GetTemperatureNewUnit(rtnValue, 2); //New Unit
                }
                else
                {
                    rtnValue = GetTemperatureNewUnit(rtnValue, -1); //New Unit
                }

                return rtnValue;
            }
            else
            {
                // A null _init cannot be decoded, so it raises ArgumentNullException instead of
                // returning a value.
                throw new ArgumentNullException("TELID311_ace_Initialization is null!");
            }
        }

        //Calibrate T311.tmp117 value (case 17)  
        internal static double GetCalibratedValue311_tmp117(byte _byte1, byte _byte2, Base_TELIDCalibration _calib)
        {
            // Reads the pair as a signed 16-bit word with the low four bits cleared, at 0.0078125
            // per count. Bytes 0x0C, 0x80 give 3200, so 25.0, and 0xFF, 0x00 give -256, so -2.0.
            // The (short) cast is what makes values with bit 15 set negative.
            double rtnValue = Convert.ToDouble((short)(_byte1 * 256 + (_byte2 & 0xf0))) * 0.0078125; //Lowest 4 bits are spare bits

            if (_calib != null && _calib is TELID311CalibrationDataset)
            {
                TELID311CalibrationDataset calibrationDataset = (TELID311CalibrationDataset)_calib;
                rtnValue = GetCalibrated_T311CalibDataset(rtnValue, calibrationDataset);
            }

            if (Platform.IsLORREVEXComputer)
            { //Computer tools show more decimals
                rtnValue = GetTemperatureNewUnit(rtnValue, 2); //New Unit
            }
            else
            {
                rtnValue = GetTemperatureNewUnit(rtnValue, -1); //New Unit
            }

            return rtnValue;
        }

        //Calibrate T311.tmp112 value
        internal static double GetCalibratedValue311_tmp112(byte _byte1, byte _byte2, Base_TELIDCalibration _calib)
        {
            // Casting to short before shifting makes the shift arithmetic, so the sign survives.
            // At 0.0625 per count, 0x19, 0x00 gives 6400 >> 4 = 400, so 25.0, while 0xFF, 0x00
            // gives -256 >> 4 = -16, so -1.0.
            double rtnValue = Convert.ToDouble((short)((short)(_byte1 * 256 + (_byte2 & 0xf0)) >> 4)) * 0.0625; //4 lowest spare bits

            if (_calib != null && _calib is TELID311CalibrationDataset)
            {
                TELID311CalibrationDataset calibrationDataset = (TELID311CalibrationDataset)_calib;
                rtnValue = GetCalibrated_T311CalibDataset(rtnValue, calibrationDataset);
            }

            if (Platform.IsLORREVEXComputer)
            { //Computer tools show more decimals
                rtnValue = GetTemperatureNewUnit(rtnValue, 2); //New Unit
            }
            else
            {
                rtnValue = GetTemperatureNewUnit(rtnValue, -1); //New Unit
            }

            return rtnValue;
        }

        /// <summary>
        /// Kind 1 adds CalibrationValue0 to every input. Kind 2 maps Value0 to Value0 +
        /// CalibrationValue0 and Value1 to Value1 + CalibrationValue1 linearly, but only for inputs
        /// within [Value0, Value1]. Outside that range, for other kinds or for a null dataset, the
        /// input is returned unchanged. With Value0 0, Value1 100 and corrections 0.5 and -0.5, the
        /// span is 99 over 100, so 50 becomes 0.99 * 50 + 0.5 = 50.0 and 100 becomes 99.5.
        /// </summary>
        private static double GetCalibrated_T311CalibDataset(double _toCalibrate, TELID311CalibrationDataset _dataset)
        {
            if (_dataset != null)
            {
                switch (_dataset.Kind)
                {
                    case 1:
                        return _toCalibrate + _dataset.CalibrationValue0;

                    case 2:
                        if (_toCalibrate >= _dataset.Value0 && _toCalibrate <= _dataset.Value1)
                        {
                            double CalibSpan = _dataset.Value1 + _dataset.CalibrationValue1 - (_dataset.Value0 + _dataset.CalibrationValue0);
                            double OriginalSpan = _dataset.Value1 - _dataset.Value0;
                            return (CalibSpan / OriginalSpan) * (_toCalibrate - _dataset.Value0) + (_dataset.Value0 + _dataset.CalibrationValue0);
                        }
                        break;
                }
            }

            return _toCalibrate;
        }

        //Calibrate T341 TELID Dataset (case 9)
        internal static double GetCalibratedValue341(byte _VC, byte _b1, byte _b2, byte _b3, byte _b4, byte _b5, byte _b6, Base_TELIDCalibration _calib, out double _temp)
        {
            double rtnValue = 0;
            _temp = 0;

            if (_calib != null && _calib is TELID341CalibrationDataset)
            {
                // Same first-order model as format 9 of GetValueHfv2, with the variant byte passed
                // in as _VC: D1 comes from _b1.._b3, D2 from _b4.._b6, and dT and _temp are in
                // hundredths of a degree. Unlike format 9, one call corrects both values,
                // returning pressure and delivering temperature through _temp. Without a
                // TELID341CalibrationDataset both stay 0.
                uint D1 = (uint)(_b1 * 65536 + _b2 * 256 + _b3);
                double dT = ((uint)(_b4 * 65536 + _b5 * 256 + _b6)) - (((TELID341CalibrationDataset)_calib).C5 * (Math.Pow(2, 8)));

                //actual temperature:
                _temp = 2000 + (dT * ((TELID341CalibrationDataset)_calib).C6) / (Math.Pow(2, 23));

                double OFF = ((TELID341CalibrationDataset)_calib).C2 * (Math.Pow(2, 16)) + ((((TELID341CalibrationDataset)_calib).C4 * dT) / (Math.Pow(2, 7)));
                double SENS = ((TELID341CalibrationDataset)_calib).C1 * (Math.Pow(2, 15)) + ((((TELID341CalibrationDataset)_calib).C3 * dT) / (Math.Pow(2, 8)));

                double T2;
                double OFF2;
                double SENS2;

                // Bit 0 is checked first and returns, so it wins when both bits are set. OFF2 and
                // SENS2 are computed from _temp before T2 is subtracted; moving the subtraction
                // earlier would change both pressure terms.
                if ((_VC & 1) != 0)
                {
                    if (((_temp / 100) < 20))
                    { //Low temperature
                        T2 = 3 * (Math.Pow(dT, 2) / (Math.Pow(2, 33)));
                        OFF2 = 3 * (Math.Pow((_temp - 2000), 2) / (Math.Pow(2, 1)));
                        SENS2 = 5 * (Math.Pow((_temp - 2000), 2) / (Math.Pow(2, 3)));
                        if (((_temp / 100) < -15))
                        { //very low temperature
                            OFF2 += 7 * (Math.Pow((_temp + 1500), 2));
                            SENS2 += 4 * (Math.Pow((_temp + 1500), 2));
                        }
                    }
                    else
                    { //high temperature
                        T2 = 7 * (Math.Pow(dT, 2) / (Math.Pow(2, 37)));
                        OFF2 = 1 * (Math.Pow((_temp - 2000), 2) / (Math.Pow(2, 4)));
                        SENS2 = 0;
                    }

                    //second order temp and pressure correction
                    _temp -= T2;
                    OFF -= OFF2;
                    SENS -= SENS2;

                    // _temp goes from hundredths to °C and then into the configured unit with one
                    // decimal; the pressure formula below does not read it again.
                    _temp = (double)_temp / (double)100;
                    _temp = GetTemperatureNewUnit(_temp);

                    //Pressure in mbar
                    rtnValue = (((D1 * SENS / (Math.Pow(2, 21))) - OFF) / (Math.Pow(2, 15)));

                    //Depending on the range:
                    rtnValue = rtnValue / 10;

                    rtnValue = GetPressureNewUnit(rtnValue);

                    return rtnValue;
                }
                // Bit 1 uses its own tables and divides by 100 instead of 10. With neither bit
                // set, no second-order correction runs and the method returns 0.
                if ((_VC & 2) != 0)
                {
                    if (((_temp / 100) < 20))
                    { //Low temperature
                        T2 = Math.Pow(dT, 2) / (Math.Pow(2, 31));
                        OFF2 = 3 * (Math.Pow((_temp - 2000), 2));
                        SENS2 = 7 * (Math.Pow((_temp - 2000), 2) / (Math.Pow(2, 3)));
                        if (((_temp / 100) < -15))
                        { //very low temperature
                            SENS2 += 2 * (Math.Pow((_temp + 1500), 2));
                        }
                    }
                    else
                    {
                        T2 = 0;
                        OFF2 = 0;
                        SENS2 = 0;

                        if (((_temp / 100) > 45))
                        { //high temperature
                            SENS2 -= (Math.Pow((_temp - 4500), 2) / (Math.Pow(2, 3)));
                        }
                    }

                    //second order temp and pressure correction
                    _temp -= T2;
                    OFF -= OFF2;
                    SENS -= SENS2;

                    _temp = (double)_temp / (double)100;
                    _temp = GetTemperatureNewUnit(_temp);

                    //Pressure in mbar
                    rtnValue = (((D1 * SENS / (Math.Pow(2, 21))) - OFF) / (Math.Pow(2, 15)));

                    //Depending on the range:
                    rtnValue = rtnValue / 100;

                    rtnValue = GetPressureNewUnit(rtnValue);

                    return rtnValue;
                }
            }

            return rtnValue;
        }

        //Calibrate T343 CompTDataset (case 10)
        internal static double GetCalibratedValue343(byte _b1, byte _b2, byte _b3, byte _b4, byte _b5, byte _b6, Base_TELIDCalibration _calib, out double _temp)
        {
            double rtnValue = 0;
            _temp = 0;
            if (_calib != null && _calib is TELID343CalibrationDataset)
            {
                // Temperature comes from the top 12 bits of _b3 and _b4, minus 24, at 0.05 per
                // count, offset by T_min from the dataset; with T_min = -50, bytes 0x5F, 0x40 give
                // 25.0, the same as format 12. Pressure interpolates _b1 and _b2 between P_16384
                // and P_49152 as format 12 does, then becomes mbar. Without a
                // TELID343CalibrationDataset both results are 0.
                int tempValue = _b3 * 256 + _b4;
                _temp = ((tempValue >> 4) - 24) * 0.05 + ((TELID343CalibrationDataset)_calib).T_min;

                //Temperature in °C
                if (Platform.IsLORREVEXComputer)
                { //Computer tools show more decimals
                    _temp = GetTemperatureNewUnit(_temp, 2); //New Unit
                }
                else
                {
                    _temp = GetTemperatureNewUnit(_temp, -1); //New Unit
                }

                //Pressure in bar
                tempValue = _b1 * 256 + _b2;
                rtnValue = (tempValue - 16384) * (((TELID343CalibrationDataset)_calib).P_49152 - ((TELID343CalibrationDataset)_calib).P_16384) / 32768f + ((TELID343CalibrationDataset)_calib).P_16384;
                rtnValue = rtnValue * 1000.0; //Pressure in mbar

                rtnValue = GetPressureNewUnit(rtnValue); //New Unit
            }
            return rtnValue;
        }

        /// <summary>
        /// Turns a g value into the angle in degrees whose cosine it is, rounded to two decimals: 1
        /// gives 0, 0 gives 90 and -1 gives 180. Inputs are clamped to [-1, 1] first, so readings
        /// slightly above 1 give 0 rather than NaN. A NaN input passes the clamps and is returned
        /// as 0.
        /// </summary>
        private static double GetGradFromGValue(double _axisGValue)
        {
            if (_axisGValue > 1) { _axisGValue = 1; }
            if (_axisGValue < -1) { _axisGValue = -1; }
            double rtnValue;
            try
            {
                rtnValue = Math.Round(Math.Acos(_axisGValue) * (180 / Math.PI), 2);
            }
            catch
            {
                rtnValue = 0;
            }
            if (Double.IsNaN(rtnValue))
            {
                rtnValue = 0;
            }
            return rtnValue;
        }

        /// <summary>
        /// Normalizes the three axis values by their vector length and returns the angle of each
        /// axis against that vector in degrees: (0, 0, 2) gives 90, 90 and 0. An all-zero input
        /// returns three zeros before the normalization, which would otherwise divide by zero.
        /// </summary>
        private static double[] GetGradsFromGValues(double _xValue, double _yValue, double _zValue)
        {
            double[] rtnValues = new double[3];            

            if (_xValue == 0 && _yValue == 0 && _zValue == 0)
            { 
                return rtnValues;
            }

            double g_Vektorentotal = Math.Sqrt(Math.Pow(_xValue, 2.0) + Math.Pow(_yValue, 2.0) + Math.Pow(_zValue, 2.0));
            double XAchse = _xValue / g_Vektorentotal;
            double YAchse = _yValue / g_Vektorentotal;
            double ZAchse = _zValue / g_Vektorentotal;

            try
            {
                rtnValues[0] = Math.Round(Math.Acos(XAchse) * (180 / Math.PI), 2);
                rtnValues[1] = Math.Round(Math.Acos(YAchse) * (180 / Math.PI), 2);
                rtnValues[2] = Math.Round(Math.Acos(ZAchse) * (180 / Math.PI), 2);
            }
            catch
            {
                rtnValues[0] = 0;
                rtnValues[1] = 0;
                rtnValues[2] = 0;
            }

            return rtnValues;
        }

        /// <summary>
        /// Decodes a 12-bit two's-complement value held in bits 4-15 at 0.125 per count. The
        /// magnitude bits come from HiByte without bit 7 and from the high nibble of LoByte, and a
        /// set bit 7 subtracts 256. For example, 0x19, 0x00 gives 400 and 50.0; 0xF0, 0x00 gives
        /// 1792, so -(256 - 224) = -32.0; 0xFF, 0xF0 gives -0.125. decimal arithmetic keeps the
        /// 0.125 steps exact.
        /// </summary>
        internal static decimal TELID_MakeFromTemp(byte HiByte, byte LoByte)
        {
            int temp = ((Convert.ToInt16(((HiByte & 0x7f) * 256) + (LoByte & 0xf0))) >> 4); //Bits 0:3 are spare, Bits 4:15 temperature, scale 0.125

            if ((HiByte & 0x80) != 0)
            {// Negative value (Bit15 = 1)
                return Convert.ToDecimal(
                    Decimal.Multiply(
                        Decimal.Subtract(new decimal(256), Decimal.Multiply(Convert.ToDecimal(temp), Convert.ToDecimal(0.125)))
                        , Decimal.MinusOne)
                    );
            }
            else
            {  // positive value

                return Convert.ToDecimal(Decimal.Multiply(Convert.ToDecimal(temp), Convert.ToDecimal(0.125)));
            }
        }

        /// <summary>
        /// Builds a mask of the lowest _numBits bits: 11 gives 0x7FF. Zero or negative counts give
        /// 0, and 32 gives 0xFFFFFFFF, because 1 &lt;&lt; 31 as an int becomes 0x80000000 as a
        /// uint. More than 32 logs and throws ArgumentOutOfRangeException.
        /// </summary>
        private static uint GetMask(int _numBits)
        {
            if (_numBits > 32) //uint32
            {
                Tracer.WriteLine("TELIDLogging getMask: numBits > 32");
                    throw new ArgumentOutOfRangeException("getMask Function");
            }

            uint mask = 0;            
            for (int i = 0; i < _numBits; i++)
            {
                uint nBit;

                nBit = (uint)(1 << i);
                mask = (uint)(mask | nBit); //OR Verknüpfung
            }
            return mask;
        }
    }
}
