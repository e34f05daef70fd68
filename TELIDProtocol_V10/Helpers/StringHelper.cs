/*
 * Turns a TelidInfo into display text or CSV rows, choosing per TelidTechno which status, program
 * or sensor block supplies the data. Text builders write "Label:value" lines ended by "\n". CSV
 * builders write "label<separator>value" rows, and each field passes through GetCsvFieldText,
 * which ValueStrConvert also uses for numbers. Times appear in local time as yyyy-MM-dd HH:mm:ss.
 * For a technology they don't handle, the text builders throw NotImplementedException and the CSV
 * builders return an empty string.
 */
using System;
using System.Linq;
using TELIDProtocol.TELID;

namespace TELIDProtocol.Helpers
{
    public static class StringHelper
    {
        /// <summary>
        /// Row labels shared by the text and CSV program builders, so both outputs use the same
        /// names.
        /// </summary>
        private static readonly string sStartTime = "StartTime";
        private static readonly string sProgramTime = "ProgramTime";
        private static readonly string sEndTime = "EndTime";
        private static readonly string sLogsPerEvent = "Logs/Event";
        private static readonly string sLoggingMode = "Mode";


        /// <summary>
        /// returns the string to print into the csv file
        /// </summary>
        public static string GetCsvFieldText(string _contents, string _listSeparator)
        {
            // A null field becomes an empty cell rather than throwing.
            if (_contents == null)
            {
                return "";
            }
            else
            {
                // The field is quoted only when it contains the separator: with ";" the text a;b
                // becomes "a;b" and stays one cell. A null separator makes Contains throw
                // ArgumentNullException.
                if (_contents.Contains(_listSeparator))
                {
                    return "\"" + _contents + "\"";
                }
                else
                    return _contents;
            }
        }

        /// <summary>
        /// Builds lines for the start, program and stop times, then adds per-technology logging
        /// details. For Nfc, everything built before the switch is replaced.
        /// </summary>
        public static string GetProgramStringInfos(TelidInfo _telidInfo)
        {
            string returnStr = "";

            returnStr += sStartTime + ":";
            returnStr += _telidInfo.TimeStart.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
            returnStr += "\n";

            // HfPro skips the ProgramTime line here, though GetProgramCsvString always writes it.
            if (_telidInfo.TelidTechno != TelidTechnologyType.HfPro)
            {
                returnStr += sProgramTime + ":";
                returnStr += _telidInfo.TimeProgram.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                returnStr += "\n";
            }

            // The stop time counts as set only for years 1901 to 2098. DateTime.MinValue, and the
            // fallback TimeConvert.GetDateTimeFromUnixEpochSeconds returns for a non-positive
            // count, both fail the bounds and leave the EndTime line out.
            if (_telidInfo.TimeStop.Year > 1900 && _telidInfo.TimeStop.Year < 2099)
            {
                returnStr += sEndTime + ":";
                returnStr += _telidInfo.TimeStop.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                returnStr += "\n";
            }

            switch (_telidInfo.TelidTechno)
            {
                case TelidTechnologyType.Hf001_v1:
                    {
                        //nothing
                    }
                    break;

                // Hf001_v2 and Uhf share Hfv2_Block5Status for the Logs/Event count and the
                // logging-mode flags.
                case TelidTechnologyType.Hf001_v2:
                case TelidTechnologyType.Uhf:
                    {
                        returnStr += sLogsPerEvent + ":";
                        returnStr += string.Format("{0}", _telidInfo.Hfv2_Block5Status.LogNum_Event);
                        returnStr += "\n";
                    }
                    // Inside this case the technology is Hf001_v2 or Uhf, so the check passes and
                    // the Mode line always follows.
                    if (_telidInfo.TelidTechno == TelidTechnologyType.Hf001_v2 || _telidInfo.TelidTechno == TelidTechnologyType.Uhf || _telidInfo.TelidTechno == TelidTechnologyType.HfPro)
                    {
                        returnStr += sLoggingMode + ":";
                        bool modeWasPrinted = false;
                        if (_telidInfo.Hfv2_Block5Status.IsLoggingCompressedEnabled)
                        {
                            returnStr += "Compressed";
                            modeWasPrinted = true;
                        }
                        if (_telidInfo.Hfv2_Block5Status.IsLoggingOnlyOverLimitEnabled)
                        {
                            returnStr += "Out of Limits";
                            modeWasPrinted = true;
                        }
                        // "Stop Full" is written only when neither the compressed nor the
                        // out-of-limits flag is set.
                        if (!modeWasPrinted)
                        {
                            returnStr += "Stop Full";
                        }
                        returnStr += "\n";
                    }
                    break;
                // HfPro writes only the Mode line, taking its flags from Hfpro_Block1Program
                // instead of the v2 status block.
                case TelidTechnologyType.HfPro:
                    if (_telidInfo.TelidTechno == TelidTechnologyType.Uhf || _telidInfo.TelidTechno == TelidTechnologyType.HfPro)
                    {
                        returnStr += sLoggingMode + ":";
                        bool modeWasPrinted = false;
                        if (_telidInfo.Hfpro_Block1Program.IsLoggingCompressedEnabled)
                        {
                            returnStr += "Compressed";
                            modeWasPrinted = true;
                        }
                        if (_telidInfo.Hfpro_Block1Program.IsLoggingOnlyOverLimitEnabled)
                        {
                            returnStr += "Out of Limits";
                            modeWasPrinted = true;
                        }
                        if (!modeWasPrinted)
                        {
                            returnStr += "Stop Full";
                        }
                        returnStr += "\n";
                    }
                    break;

                case TelidTechnologyType.Nfc:
                    // This assigns rather than appends, so the time lines built above are dropped
                    // and only the Hfnfc_Status text is returned.
                    returnStr = _telidInfo.Hfnfc_Status.ToString();
                    break;
                default:
                    // Any technology value not listed above throws instead of returning partial
                    // text.
                    throw new NotImplementedException();
            }

            return returnStr;
        }

        /// <summary>
        /// GUI-String of the Sensor Infos  
        /// </summary>
        public static string GetSensorStringInfos(TelidInfo _telidInfo)
        {
            // Each technology reads a different object: v1 the sensor parameters inside its FE
            // status block, v2 and Uhf block 6, HfPro block 2, and Nfc its status.
            switch (_telidInfo.TelidTechno)
            {
                case TelidTechnologyType.Hf001_v1:
                    return _telidInfo.Hfv1_BlockFEStatus.SensorParameters.ToString();
                case TelidTechnologyType.Hf001_v2:
                case TelidTechnologyType.Uhf:
                    return _telidInfo.Hfv2_Block6Sensor.ToString();
                case TelidTechnologyType.HfPro:
                    return _telidInfo.Hfpro_Block2Sensor.ToString();
                case TelidTechnologyType.Nfc:
                    return _telidInfo.Hfnfc_Status.ToSensorParamString();
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// the telid general info string, to be displayed in the GUI field of the reader tool
        /// </summary>
        public static string GetGeneralCsvString(TelidInfo _telidInfo, string _listSeparator)
        {
            // Only Hf001_v2 and Uhf have a general CSV block; all others, Hf001_v1 included, get
            // an empty string.
            switch (_telidInfo.TelidTechno)
            {
                case TelidTechnologyType.Hf001_v2:
                case TelidTechnologyType.Uhf:
                    return _telidInfo.Hfv2_Block0General.ToCSVString(_listSeparator);
            }
            return "";
        }

        /// <summary>
        /// the telid 'program' info string, to be displayed in the GUI field of the reader
        /// </summary>
        public static string GetProgramCsvString(TelidInfo _telidInfo, string _listSeparator)
        {
            string returnStr = "";

            // Labels also go through GetCsvFieldText, so with "/" as separator the Logs/Event
            // label is quoted. Each row ends in "\n", not in a separator.
            returnStr += GetCsvFieldText(sStartTime, _listSeparator) + _listSeparator;
            returnStr += GetCsvFieldText(_telidInfo.TimeStart.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"), _listSeparator);
            returnStr += "\n";

            // Written for every handled technology, HfPro included, unlike the text version.
            returnStr += GetCsvFieldText(sProgramTime, _listSeparator) + _listSeparator;
            returnStr += GetCsvFieldText(_telidInfo.TimeProgram.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"), _listSeparator);
            returnStr += "\n";

            if (_telidInfo.TimeStop.Year > 1900 && _telidInfo.TimeStop.Year < 2099)
            {
                returnStr += GetCsvFieldText(sEndTime, _listSeparator) + _listSeparator;
                returnStr += GetCsvFieldText(_telidInfo.TimeStop.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"), _listSeparator);
                returnStr += "\n";
            }

            switch (_telidInfo.TelidTechno)
            {
                case TelidTechnologyType.Hf001_v1:
                    {
                        //nothing
                    }
                    break;

                case TelidTechnologyType.Hf001_v2:
                case TelidTechnologyType.Uhf:
                    {
                        returnStr += GetCsvFieldText(sLogsPerEvent, _listSeparator) + _listSeparator;
                        returnStr += GetCsvFieldText(string.Format("{0}", _telidInfo.Hfv2_Block5Status.LogNum_Event), _listSeparator);
                        returnStr += "\n";
                    }
                    break;

                // HfPro keeps the time rows but adds no mode row here, unlike
                // GetProgramStringInfos.
                case TelidTechnologyType.HfPro:
                    break;

                default:
                    // Nfc and any unlisted technology return an empty string, discarding the time
                    // rows already built.
                    return "";
            }

            return returnStr;
        }

        /// <summary>
        /// the telid 'sensor' info string,  to be displayed in the GUI field of the reader
        /// </summary> 
        public static string GetSensorCsvString(TelidInfo _telidInfo, string _listSeparator)
        {
            // Uses the same technology-to-block mapping as GetSensorStringInfos, but through the
            // CSV renderers.
            switch (_telidInfo.TelidTechno)
            {
                case TelidTechnologyType.Hf001_v1:
                    return _telidInfo.Hfv1_BlockFEStatus.SensorParameters.ToCSVString(_listSeparator);
                case TelidTechnologyType.Hf001_v2:
                case TelidTechnologyType.Uhf:
                    return _telidInfo.Hfv2_Block6Sensor.ToCSVString(_listSeparator);
                case TelidTechnologyType.HfPro:
                    return _telidInfo.Hfpro_Block2Sensor.ToCSVString(_listSeparator);
                case TelidTechnologyType.Nfc:
                    return _telidInfo.Hfnfc_Status.ToSensorParamCSVString(_listSeparator);
            }
            // Unmatched technologies yield an empty string instead of throwing.
            return "";

        }
    }
}
