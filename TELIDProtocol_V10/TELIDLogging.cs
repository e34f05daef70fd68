/*
 * Converts the raw bytes read from a TELID logger into an array of TELIDHeader datasets, each
 * holding timestamped TELIDValue rows of converted measurements. GetValues first stores the
 * requested temperature and pressure units on Calculations. It then branches on the product's
 * technology type, and each branch walks the bytes with its own layout and cursor. All branches
 * check the static StopConverting flag, and after each sample they update the static Progress
 * through SetProgress and raise ConvertingProgressEvent. Because Progress, StopConverting and
 * T392nfc_ShockEvents are static, every call and every listener shares them, and the NFC branch
 * removes shock events from that list as it passes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using caltatra.DevTools;

using static TELIDProtocol.SupportedTELIDConstants;
using TELIDProtocol.TELID;
using TELIDProtocol.TELID.DataStructures;
using TELIDProtocol.TELID.Helpers;
using TELIDProtocol.TELID.MemMapHf001v2;
using TELIDProtocol.TELID.MemMapPRO;
using TELIDProtocol.TELIDSensor;

namespace TELIDProtocol
{
    /// <summary>
    /// Holds only static members, so there is one shared conversion state per process rather than
    /// one per instance.
    /// </summary>
    public class TELIDLogging
    {
        /// <summary>
        /// Reads and writes the same static field that SetProgress fills. SetProgress keeps it
        /// between 0 and 100 as long as the remaining byte count stays between zero and the
        /// maximum.
        /// </summary>
        public static int ProgressValue
        {
            get { return Progress; }
            set { Progress = value; }
        }

        /// <summary>
        /// Raised after each converted sample, and after each skipped header block in the Hf001_v2
        /// path, with a fresh object as sender and the current Progress value.
        /// </summary>
        public static event ConvertingEventHandler ConvertingProgressEvent;
        public delegate void ConvertingEventHandler(object sender, ProgressEventArgs e);

        /// <summary>
        /// Marked volatile so that another thread polling ProgressValue sees each update made
        /// during a conversion.
        /// </summary>
        public static volatile int Progress = 0;

        /// <summary>
        /// Consulted only for NFC data with DataFormat 4. Only the first entry is compared at each
        /// sample and it is removed once passed, so the entries are handled in list order and the
        /// caller's list shrinks during conversion.
        /// </summary>
        public static List<TELIDHeader> T392nfc_ShockEvents;

        /// <summary>
        /// Set from another thread to cancel. GetValues then returns null rather than partial
        /// headers. The method never clears the flag, so the caller must reset it before starting
        /// the next conversion.
        /// </summary>
        public static volatile bool StopConverting;

        /// <summary>
        /// Returns one header per dataset, or null when cancelled. In the NFC and Hf001_v1 paths,
        /// data that runs short stops the loop and keeps what was converted so far; the Hf001_v2,
        /// Uhf and HfPro paths throw "Length Error" instead. _startTime replaces TimeStart only
        /// where logTime is used, which is the NFC and Hf001_v1 paths.
        /// </summary>
        public static TELIDHeader[] GetValues(TelidInfo _telidProduct, TemperatureUnits _tempUnit, PressureUnits _pressUnit, byte[] _dataRead, DateTime? _startTime = null)
        {
            List<TELIDValue> loggedValues_temporary = new List<TELIDValue>();
            List<TELIDHeader> toReturn_Headers = new List<TELIDHeader>();
            // Set before any conversion so that every later Calculations call, including the
            // unit-string lookups, works with the requested units.
            Calculations.ConfiguredUnit_Temperature = _tempUnit;
            Calculations.ConfiguredUnit_Pressure = _pressUnit;
            TELIDHeader telidHeader;
            DateTime logTime = _startTime ?? _telidProduct.TimeStart;
            TimeSpan loggingTimeElapsed;
            int presampleArraySize = 0;
            // For these three types, Hfv2_Block6Sensor must be a TELID322_Parameters instance. The
            // "as" cast gives null for any other type, and reading Presamples from null would
            // throw. The value is used only in the Hf001_v2/Uhf branch to move the first timestamp
            // backwards.
            if (_telidProduct.EnumType == SupportedTELID_Enum.T382_LT || _telidProduct.EnumType == SupportedTELID_Enum.T322_BE || _telidProduct.EnumType == SupportedTELID_Enum.T521)
            {
                presampleArraySize = (_telidProduct.Hfv2_Block6Sensor as TELID322_Parameters).Presamples;
            }


            switch (_telidProduct.TelidTechno)
            {
                // NFC data is a series of blocks. Each block has a 6-byte head with its
                // measurement count at offset 2, followed by that many 2-byte measurements. The
                // count runs down per measurement, not per sample, so one block can end partway
                // through a sample.
                case TelidTechnologyType.Nfc:
                    int dataBytes_Index = 0;
                    List<Value> values = new List<Value>();
                    int eventsRemaining = 0;
                    loggingTimeElapsed = new TimeSpan(0, 0, 0);
                    // Arrives as a total count of measurements. The format switch below turns it
                    // into a number of samples.
                    uint dataTotal_eventsTotal = _telidProduct.Hfnfc_Status.DataSets_TotalNumber;
                    // Byte 3 of the read data is passed in the DataFormat position, so it selects
                    // the decoding used below. This requires at least four bytes of input. The
                    // header starts with one measurement per sample and the raw total as its
                    // per-event count.
                    telidHeader = new TELIDHeader(0, 0, logTime, 16, _dataRead[3], 1, dataTotal_eventsTotal, 0, 0, (uint)ReaderID.ReaderIDInt, 0, null);
                    Tracer.WriteLine("TELIDLogging: NFC TELID Header initialized");


                    Calculations.GetTempUnitString();



                    // Formats 2 to 5 pack several measurements into each sample. Both the loop
                    // limit and DataProEvent are divided by that count using integer division, so
                    // 300 measurements in format 4 give 100 samples, and 301 also give 100.
                    // Formats without a case keep one measurement per sample.
                    switch (telidHeader.DataFormat)
                    {
                        case 2: //- T382 HFv2
                            telidHeader.MeasurementsProDataset = 2;
                            dataTotal_eventsTotal /= 2;
                            telidHeader.DataProEvent /= 2;
                            break;
                        case 3: //- T382 LP
                            telidHeader.MeasurementsProDataset = 3;
                            dataTotal_eventsTotal /= 3;
                            telidHeader.DataProEvent /= 3;
                            break;
                        case 4://- T392 HFv2
                            telidHeader.MeasurementsProDataset = 3;
                            dataTotal_eventsTotal /= 3;
                            telidHeader.DataProEvent /= 3;
                            break;
                        case 5://- T392 LP
                            telidHeader.MeasurementsProDataset = 3;
                            dataTotal_eventsTotal /= 3;
                            telidHeader.DataProEvent /= 3;
                            break;
                    }

                    // Set when a format-0 measurement decodes to exactly 85.1. The next regular
                    // measurement then closes the current header and starts a new one.
                    bool shockEventRemove = false;
                    for (int i = 0; i < dataTotal_eventsTotal; i++)
                    {
                        if (StopConverting)
                        {
                            Tracer.WriteLine("TELIDLogging: Stopped by user");
                            return null;
                        }
                        // A sample needs 2 bytes per measurement, plus 6 more when a new block
                        // head must be read first. For example, index 10 with a new block and 3
                        // measurements needs 10 + 6 + 6 = 22 bytes, or the loop stops.
                        if (dataBytes_Index + (eventsRemaining <= 0 ? 6 : 0) + telidHeader.MeasurementsProDataset * 2 > _dataRead.Length)
                        {
                            Tracer.WriteLine("TELIDLogging: Not enough data to continue converting");
                            break;
                        }
                        values.Clear();

                        // Starts a new block. Only the count byte at offset 2 is taken, so a block
                        // holds at most 255 measurements, and the index then moves past the whole
                        // 6-byte head.
                        if (eventsRemaining <= 0)
                        {
                            byte lowByte = _dataRead[dataBytes_Index];
                            byte highByte = _dataRead[dataBytes_Index + 1];

                            dataBytes_Index += 2;

                            eventsRemaining = _dataRead[dataBytes_Index];
                            dataBytes_Index += 4;
                        }

                        // In format 4, once the current sample time passes the first pending shock
                        // event, the values gathered so far are closed into a header, even if
                        // there are none. A new header starts at the current time with the next
                        // dataset number, and its count is the total minus all values already
                        // returned. For example, with 100 samples of which 40 were returned, the
                        // new count is 60.
                        if (telidHeader.DataFormat == 4 && T392nfc_ShockEvents != null && T392nfc_ShockEvents.Count > 0)
                            if (telidHeader.Time.Add(loggingTimeElapsed).CompareTo(T392nfc_ShockEvents[0].Time) > 0)
                            {
                                if (telidHeader.LoggedValues != null) { telidHeader.LoggedValues.Clear(); } else { telidHeader.LoggedValues = new List<TELIDValue>(); }
                                telidHeader.LoggedValues.AddRange(loggedValues_temporary);
                                telidHeader.DataProEvent = (uint)loggedValues_temporary.Count;
                                toReturn_Headers.Add(telidHeader);
                                telidHeader = new TELIDHeader(telidHeader.DatasetNumber + 1, telidHeader.DatasetType, telidHeader.Time.Add(loggingTimeElapsed), telidHeader.DataSize, telidHeader.DataFormat, telidHeader.MeasurementsProDataset, dataTotal_eventsTotal - (uint)toReturn_Headers.Sum(h => h.LoggedValues.Count), telidHeader.Status, telidHeader.BatteryStatus, telidHeader.ReaderID, telidHeader.RepeatCount, null);
                                loggingTimeElapsed = new TimeSpan(0, 0, 0);
                                loggedValues_temporary.Clear();
                                T392nfc_ShockEvents.RemoveAt(0);
                            }

                        // Each pass consumes 2 bytes and one unit of the block count. The decoders
                        // receive the byte at index + 1 before the byte at index.
                        for (int j = 0; j < telidHeader.MeasurementsProDataset; eventsRemaining--, dataBytes_Index += 2, j++)
                        {
                            switch (telidHeader.DataFormat)
                            {
                                // The 85.1 reading is stored as NaN in the current sample and not
                                // converted. The exact double comparison means that only that
                                // precise decoded value triggers the split.
                                case 0: //- T382 HF
                                    if (Calculations.GetDeciValue_TelidNfc(_dataRead[dataBytes_Index + 1], _dataRead[dataBytes_Index], 1, false, false) == 85.1)
                                    {
                                        shockEventRemove = true;
                                        values.Add(new Value(double.NaN, Calculations.GetTempUnitString()));
                                    }
                                    else
                                    {
                                        // Runs on the first regular value after one or more marker
                                        // samples. The NaN rows stay in the closed header. The new
                                        // header begins at the current time, reuses the dataset
                                        // number if nothing was closed, and then receives this
                                        // value after the measurement loop.
                                        if (shockEventRemove)
                                        {
                                            uint datasetNum = telidHeader.DatasetNumber;
                                            if (loggedValues_temporary.Count > 0)
                                            {
                                                if (telidHeader.LoggedValues != null) { telidHeader.LoggedValues.Clear(); } else { telidHeader.LoggedValues = new List<TELIDValue>(); }
                                                telidHeader.LoggedValues.AddRange(loggedValues_temporary);
                                                telidHeader.DataProEvent = (uint)loggedValues_temporary.Count;
                                                toReturn_Headers.Add(telidHeader);
                                                datasetNum = telidHeader.DatasetNumber + 1;
                                            }
                                            DateTime newlogTime = telidHeader.Time.Add(loggingTimeElapsed);
                                            telidHeader = new TELIDHeader(datasetNum, telidHeader.DatasetType, newlogTime, telidHeader.DataSize, telidHeader.DataFormat, telidHeader.MeasurementsProDataset, dataTotal_eventsTotal - (uint)toReturn_Headers.Sum(h => h.LoggedValues.Count), telidHeader.Status, telidHeader.BatteryStatus, telidHeader.ReaderID, telidHeader.RepeatCount, null);
                                            loggingTimeElapsed = new TimeSpan(0, 0, 0);
                                            loggedValues_temporary.Clear();
                                            shockEventRemove = false;
                                        }
                                        values.Add(new Value(Calculations.GetDeciValue_TelidNfc(_dataRead[dataBytes_Index + 1], _dataRead[dataBytes_Index], 1, true, false), Calculations.GetTempUnitString()));
                                    }
                                    break;

                                case 2: //- T382 HFv2
                                    // Position 0 uses decoder argument 0 and the humidity unit;
                                    // position 1 is decoded like a temperature.
                                    if (j == 0) //- External Temp sensor
                                        values.Add(new Value(Calculations.GetDeciValue_TelidNfc(_dataRead[dataBytes_Index + 1], _dataRead[dataBytes_Index], 0, false, false), Calculations.GetHumidUnitString()));
                                    else if (j == 1) //- TMP235
                                        values.Add(new Value(Calculations.GetDeciValue_TelidNfc(_dataRead[dataBytes_Index + 1], _dataRead[dataBytes_Index], 1, true, false), Calculations.GetTempUnitString()));
                                    break;

                                case 4: //- T392 HFv2
                                    // The three positions use three different decoder settings and
                                    // units, in the order temperature, humidity unit, pressure.
                                    if (j == 0) //- TMP235
                                        values.Add(new Value(Calculations.GetDeciValue_TelidNfc(_dataRead[dataBytes_Index + 1], _dataRead[dataBytes_Index], 1, true, false), Calculations.GetTempUnitString()));
                                    else if (j == 1) //- External Temp sensor
                                        values.Add(new Value(Calculations.GetDeciValue_TelidNfc(_dataRead[dataBytes_Index + 1], _dataRead[dataBytes_Index], 0, false, false), Calculations.GetHumidUnitString()));
                                    else if (j == 2) //- Pressure
                                        values.Add(new Value(Calculations.GetDeciValue_TelidNfc(_dataRead[dataBytes_Index + 1], _dataRead[dataBytes_Index], 0, false, true), Calculations.GetPressureUnitString()));
                                    break;

                                case 0x05: //- T392 LP
                                    // Position 0 is the raw value times 50, so a raw 12 gives 600.
                                    // Position 1 is divided by 10, rounded to one decimal and
                                    // carries no unit. Position 2 is a temperature.
                                    if (j == 0) //- Light
                                        values.Add(new Value(Calculations.GetRawValue_TelidNfc(_dataRead[dataBytes_Index + 1], _dataRead[dataBytes_Index]) * 50, Calculations.GetLightIntensityUnitString()));
                                    else if (j == 1) //- Battery Discharge
                                        values.Add(new Value(Math.Round(Calculations.GetDeciValue_TelidNfc(_dataRead[dataBytes_Index + 1], _dataRead[dataBytes_Index], 2, false, false) / 10, 1), ""));
                                    else if (j == 2) //- Temp
                                        values.Add(new Value(Calculations.GetDeciValue_TelidNfc(_dataRead[dataBytes_Index + 1], _dataRead[dataBytes_Index], 1, true, false), Calculations.GetTempUnitString()));
                                    break;

                                // Formats without their own case, including format 3, decode every
                                // measurement as a temperature.
                                default:
                                    values.Add(new Value(Calculations.GetDeciValue_TelidNfc(_dataRead[dataBytes_Index + 1], _dataRead[dataBytes_Index], 1, true, false), Calculations.GetTempUnitString()));
                                    break;
                            }

                        }
                        // Each row keeps the overall sample index i, even after the data has been
                        // split into several headers.
                        if (values.Count > 0)
                            loggedValues_temporary.Add(new TELIDValue((uint)i, telidHeader.Time.Add(loggingTimeElapsed), values.ToArray()));
                        // Passing the unread byte count makes progress equal to 100 times the
                        // current index divided by the length.
                        SetProgress(_dataRead.Length - dataBytes_Index, _dataRead.Length);
                        ConvertingProgressEvent?.Invoke(new object(), new ProgressEventArgs(Progress));
                        // Elapsed time is reset whenever a new header starts, and that header's
                        // Time is the old Time plus the elapsed time, so the timestamps stay
                        // continuous across splits.
                        loggingTimeElapsed = loggingTimeElapsed.Add(_telidProduct.SampleTime);
                    }

                    // The last header is added only when it has rows. Its DataProEvent keeps the
                    // value set when it was created, because it is not recounted here.
                    if (loggedValues_temporary.Count > 0)
                    {
                        if (telidHeader.LoggedValues != null) { telidHeader.LoggedValues.Clear(); } else { telidHeader.LoggedValues = new List<TELIDValue>(); }
                        telidHeader.LoggedValues.AddRange(loggedValues_temporary);
                        toReturn_Headers.Add(telidHeader);
                    }
                    break;

                // Only the product types listed below are converted. Any other type in this
                // technology adds no header, so an empty array is returned.
                case TelidTechnologyType.Hf001_v1:

                    switch (_telidProduct.EnumType)
                    {
                        case SupportedTELID_Enum.T311:
                        case SupportedTELID_Enum.T311_ac:
                        case SupportedTELID_Enum.T311_ac2:
                        case SupportedTELID_Enum.T311_ace:
                        case SupportedTELID_Enum.T311_ext:
                        case SupportedTELID_Enum.T314_ac:
                        case SupportedTELID_Enum.T314_ac2:
                        case SupportedTELID_Enum.Tempin:

                            // Each sample is 2 bytes, and a single header covers all of them.
                            int hexIndex = 0;
                            byte status = 0;
                            byte batteryStatus = 0;
                            loggingTimeElapsed = new TimeSpan(0, 0, 0);
                            telidHeader = new TELIDHeader(0, 0, logTime, 16, 4, 1, _telidProduct.DataSets_TotalNumber, 0, 0, (uint)ReaderID.ReaderIDInt, 0, null);
                            Tracer.WriteLine("TELIDLogging: OLD TELID Header initialized");
                            for (int i = 0; i < _telidProduct.DataSets_TotalNumber; i++)
                            {
                                if (StopConverting)
                                {
                                    Tracer.WriteLine("TELIDLogging: Stopped by user");
                                    return null;
                                }
                                // Stops when fewer than two bytes remain at the cursor.
                                if (hexIndex + 1 >= _dataRead.Length)
                                {
                                    Tracer.WriteLine("TELIDLogging: Not enough data to continue converting");
                                    break;
                                }
                                // PvText picks the calibration. For "33", PsvText picks between
                                // two converters. A PsvText value not listed adds no row for that
                                // sample, but time, index and progress still advance.
                                switch (_telidProduct.PvText)
                                {
                                    case "31": //Temperature sensor 1
                                        loggedValues_temporary.Add(new TELIDValue((uint)i, logTime.Add(loggingTimeElapsed), new Value[] { new Value(Calculations.GetCalibratedValue311_pt1000(_dataRead[hexIndex], _dataRead[hexIndex + 1], _telidProduct.T311_pt1000_Initial, _telidProduct.CalibrationDecoded), Calculations.GetTempUnitString()) }));
                                        break;
                                    case "32": //Temperature sensor 2
                                        loggedValues_temporary.Add(new TELIDValue((uint)i, logTime.Add(loggingTimeElapsed), new Value[] { new Value(Calculations.GetCalibratedValue311_tmp117(_dataRead[hexIndex], _dataRead[hexIndex + 1], _telidProduct.CalibrationDecoded), Calculations.GetTempUnitString()) }));
                                        break;
                                    case "33": // TMP112
                                        switch (_telidProduct.PsvText)
                                        {
                                            case "01":
                                            case "00":
                                            case "10":
                                            case "11":
                                            case "20":
                                                loggedValues_temporary.Add(new TELIDValue((uint)i, logTime.Add(loggingTimeElapsed), new Value[] { new Value(Calculations.GetCalibratedValue311_tmp117(_dataRead[hexIndex], _dataRead[hexIndex + 1], _telidProduct.CalibrationDecoded), Calculations.GetTempUnitString()) }));
                                                break;
                                            case "31":
                                            case "30":
                                                loggedValues_temporary.Add(new TELIDValue((uint)i, logTime.Add(loggingTimeElapsed), new Value[] { new Value(Calculations.GetCalibratedValue311_tmp112(_dataRead[hexIndex], _dataRead[hexIndex + 1], _telidProduct.CalibrationDecoded), Calculations.GetTempUnitString()) }));
                                                break;
                                        }
                                        break;
                                    default:
                                        loggedValues_temporary.Add(new TELIDValue((uint)i, logTime.Add(loggingTimeElapsed), new Value[] { new Value(Calculations.GetCalibratedValue311(_dataRead[hexIndex], _dataRead[hexIndex + 1], _telidProduct.CalibrationDecoded), Calculations.GetTempUnitString()) }));
                                        break;
                                }
                                // Both fields come from the second byte of each sample, with
                                // battery as the lowest two bits inside the status nibble. Only
                                // the last sample's values reach the header.
                                status = (byte)(_dataRead[hexIndex + 1] & 0x0F);
                                batteryStatus = (byte)(_dataRead[hexIndex + 1] & 0x03);

                                SetProgress(_dataRead.Length - hexIndex, _dataRead.Length);
                                ConvertingProgressEvent?.Invoke(new object(), new ProgressEventArgs(Progress));
                                loggingTimeElapsed = loggingTimeElapsed.Add(_telidProduct.SampleTime);
                                hexIndex += 2;
                            }
                            telidHeader.Status = status;
                            telidHeader.BatteryStatus = batteryStatus;
                            if (telidHeader.LoggedValues != null) { telidHeader.LoggedValues.Clear(); } else { telidHeader.LoggedValues = new List<TELIDValue>(); }
                            telidHeader.LoggedValues.AddRange(loggedValues_temporary);
                            toReturn_Headers.Add(telidHeader);
                            break;


                        // Each sample is 8 bytes carrying pressure and temperature. The header
                        // uses format 6 with two measurements per sample.
                        case SupportedTELID_Enum.T341_256:
                        case SupportedTELID_Enum.T341_512:
                        case SupportedTELID_Enum.T341_1024:
                        case SupportedTELID_Enum.T343:

                            int hexIndex2 = 0;
                            byte batteryStatus2 = 0;
                            loggingTimeElapsed = new TimeSpan(0, 0, 0);
                            telidHeader = new TELIDHeader(0, 0, logTime, 16, 6, 2, _telidProduct.DataSets_TotalNumber, 0, 0, (uint)ReaderID.ReaderIDInt, 0, null);
                            Tracer.WriteLine("TELIDLogging: OLD TELID Header initialized");
                            for (int i = 0; i < _telidProduct.DataSets_TotalNumber; i++)
                            {
                                if (StopConverting)
                                {
                                    Tracer.WriteLine("TELIDLogging: Stopped by user");
                                    return null;
                                }
                                // Requires all 8 bytes of the sample, indices hexIndex2 to
                                // hexIndex2 + 7, to be present.
                                if (hexIndex2 + 7 >= _dataRead.Length)
                                {
                                    Tracer.WriteLine("TELIDLogging: Not enough data to continue converting");
                                    break;
                                }
                                double temperature;
                                double pressure;
                                // Both converters read the first six bytes and return pressure,
                                // with temperature as an out value. Only the T341 path reads
                                // battery bits from byte 7, so for T343 the battery status stays
                                // 0.
                                if (_telidProduct.PvText == "31" || _telidProduct.PvText == "32") //T343
                                {
                                    pressure = Calculations.GetCalibratedValue343
                                    (
                                        _dataRead[hexIndex2] , _dataRead[hexIndex2 + 1], _dataRead[hexIndex2 + 2], _dataRead[hexIndex2 + 3], _dataRead[hexIndex2 + 4], _dataRead[hexIndex2 + 5],
                                        _telidProduct.CalibrationDecoded, out temperature
                                    );
                                    hexIndex2 += 8;
                                }
                                else
                                {
                                    // PvText is parsed as hexadecimal and passed to the converter.
                                    // A non-hex text throws a FormatException, and a value above
                                    // FF throws an OverflowException.
                                    pressure = Calculations.GetCalibratedValue341(byte.Parse(_telidProduct.PvText, System.Globalization.NumberStyles.HexNumber), _dataRead[hexIndex2], _dataRead[hexIndex2 + 1], _dataRead[hexIndex2 + 2], _dataRead[hexIndex2 + 3], _dataRead[hexIndex2 + 4], _dataRead[hexIndex2 + 5], _telidProduct.CalibrationDecoded, out temperature);
                                    batteryStatus2 = (byte)(_dataRead[hexIndex2 + 7] & 0x03);
                                    hexIndex2 += 8;
                                }

                                // Each row holds pressure first and temperature second.
                                loggedValues_temporary.Add(new TELIDValue((uint)i, logTime.Add(loggingTimeElapsed), new Value[] { new Value(pressure, Calculations.GetPressureUnitString()), new Value(temperature, Calculations.GetTempUnitString()) }));

                                SetProgress(_dataRead.Length - hexIndex2, _dataRead.Length);
                                ConvertingProgressEvent?.Invoke(new object(), new ProgressEventArgs(Progress));
                                loggingTimeElapsed = loggingTimeElapsed.Add(_telidProduct.SampleTime);
                            }
                            telidHeader.Status = 0;
                            telidHeader.BatteryStatus = batteryStatus2;
                            if (telidHeader.LoggedValues != null) { telidHeader.LoggedValues.Clear(); } else { telidHeader.LoggedValues = new List<TELIDValue>(); }
                            telidHeader.LoggedValues.AddRange(loggedValues_temporary);
                            toReturn_Headers.Add(telidHeader);
                            break;
                    }

                    break;


                // After the leading block is stripped, the data is a chain of datasets. Each one
                // is a header parsed from the front of the list, followed by DataProEvent samples
                // of (DataSize / 8) × MeasurementsProDataset bytes each. For example, DataSize 16
                // with 3 measurements gives 6 bytes per sample. Consumed bytes are removed, so the
                // next item always starts at index 0.
                case TelidTechnologyType.Hf001_v2:
                case TelidTechnologyType.Uhf:

                    List<byte> data = new List<byte>();
                    data.AddRange(Hf001v2_BlockFunctions.RemoveFirstBytesBlock(_dataRead));
                    int initialDataBytes = data.Count;
                    List<Value> dataRow = new List<Value>();
                    for (uint datasetNum = 0; datasetNum < _telidProduct.DataSets_TotalNumber; datasetNum++)
                    {
                        if (StopConverting)
                        {
                            Tracer.WriteLine("TELIDLogging: Stopped by user");
                            return null;
                        }

                        loggedValues_temporary.Clear();
                        loggingTimeElapsed = new TimeSpan(0, 0, 0);
                        telidHeader = TELIDHeader.InitializeFromLogBytesHfv2(datasetNum, data.ToArray());
                        // Drops the header bytes so that the samples start at the front of the
                        // list.
                        data.RemoveRange(0, telidHeader.HeaderByteLength);
                        Tracer.WriteLine("TELIDLogging: NEW TELID Header initialized");
                        switch (_telidProduct.EnumType)
                        {
                            case SupportedTELID_Enum.T382_LT: //- T382_LT
                            case SupportedTELID_Enum.T322_BE: //- T322_BE
                            case SupportedTELID_Enum.T521:

                                // Presamples move the first timestamp backwards: by half the
                                // samples when the setting is 1 (integer division), or by all of
                                // them when it is 2. For example, 20 samples at 10 s with setting
                                // 1 start 100 s before the header Time.
                                switch (presampleArraySize)
                                {
                                    case 1:
                                        loggingTimeElapsed = loggingTimeElapsed.Subtract(TimeSpan.FromMilliseconds((telidHeader.DataProEvent / 2) * _telidProduct.SampleTime.TotalMilliseconds));
                                        break;
                                    case 2:
                                        loggingTimeElapsed = loggingTimeElapsed.Subtract(TimeSpan.FromMilliseconds(telidHeader.DataProEvent * _telidProduct.SampleTime.TotalMilliseconds));
                                        break;
                                }
                                break;
                        }



                        // An empty dataset is still added to the result, with its LoggedValues
                        // left as the header parser set them.
                        if (telidHeader.DataProEvent <= 0)
                        {
                            SetProgress(data.Count, initialDataBytes);
                            Tracer.WriteLine("TELIDLogging: Data/Event = 0");
                        }
                        else
                        {
                            // In formats 13, 14, 15 and 253, the first datapoint is a 6-byte block
                            // rather than a sample. Its first two bytes are decoded as format 8,
                            // position 0. That datapoint counts toward DataProEvent but adds no
                            // row and no time. Only formats 13 to 15 append this value to each
                            // later row.
                            Value temperatureValueToAdd = null;
                            for (int datapointNum = 0; datapointNum < telidHeader.DataProEvent; datapointNum++)
                            {
                                if (StopConverting) return null;
                                dataRow.Clear();
                                // Throws when fewer bytes remain than one full sample needs.
                                if (data.Count < (telidHeader.DataSize / 8) * telidHeader.MeasurementsProDataset)
                                    throw new System.Exception("Length Error");

                                switch (telidHeader.DataFormat)
                                {
                                    case 13:
                                    case 14:
                                    case 15:
                                    case 253:
                                        if (datapointNum == 0)
                                        {
                                            temperatureValueToAdd = new TELIDProtocol.TELID.DataStructures.Value(Calculations.GetValueHfv2(0, 8, data.GetRange(0, 2).ToArray(), _telidProduct), Calculations.GetUnit(0, 8, _telidProduct.PgText, _telidProduct.PcText, _telidProduct.PvText));
                                            data.RemoveRange(0, 6);

                                            SetProgress(data.Count, initialDataBytes);
                                            ConvertingProgressEvent?.Invoke(new object(), new ProgressEventArgs(Progress));
                                            continue;
                                        }
                                        break;
                                }
                                // Every position is decoded from the same sample slice, and
                                // GetValueHfv2 picks the position's bytes by index.
                                for (int dataPosition = 0; dataPosition < telidHeader.MeasurementsProDataset; dataPosition++)
                                {
                                    try
                                    {
                                        dataRow.Add(new Value(Calculations.GetValueHfv2(dataPosition, telidHeader.DataFormat, data.GetRange(0, (telidHeader.DataSize / 8) * telidHeader.MeasurementsProDataset).ToArray(), _telidProduct), Calculations.GetUnit(dataPosition, telidHeader.DataFormat, _telidProduct.PgText, _telidProduct.PcText, _telidProduct.PvText)));
                                    }
                                    catch (System.Exception ex)
                                    {
                                        throw ex;
                                    }
                                }

                                switch(telidHeader.DataFormat)
                                {
                                    case 13:
                                    case 14:
                                    case 15:
                                        if(temperatureValueToAdd != null)
                                            dataRow.Add(temperatureValueToAdd);
                                        break;
                                }

                                data.RemoveRange(0, (telidHeader.DataSize / 8) * telidHeader.MeasurementsProDataset);
                                // Rows are stamped with the dataset number, not a sample index,
                                // and spaced by the product's SampleTime.
                                loggedValues_temporary.Add(new TELIDValue(datasetNum, telidHeader.Time.Add(loggingTimeElapsed), dataRow.ToArray()));
                                loggingTimeElapsed = loggingTimeElapsed.Add(_telidProduct.SampleTime);
                                SetProgress(data.Count, initialDataBytes);
                                ConvertingProgressEvent?.Invoke(new object(), new ProgressEventArgs(Progress));
                            }
                            Tracer.WriteLine("TELIDLogging: Data/Event > 0. Data added");
                        }
                        if (loggedValues_temporary.Count > 0)
                        {
                            if (telidHeader.LoggedValues != null) { telidHeader.LoggedValues.Clear(); } else { telidHeader.LoggedValues = new List<TELIDValue>(); }
                            telidHeader.LoggedValues.AddRange(loggedValues_temporary);
                        }
                        toReturn_Headers.Add(telidHeader);
                    }
                    break;


                // Uses the same header parser as Hf001_v2, but the sample size comes from
                // DataSizeBytes. The spacing comes from the header's own SampleTime instead of the
                // product's.
                case TelidTechnologyType.HfPro:


                    List<byte> logData = new List<byte>();
                    logData.AddRange(Hfpro_BlockFunctions.RemoveFirstBytesBlock(_dataRead));
                    int initialDataBytesPro = logData.Count;
                    List<Value> dataRowPRo = new List<Value>();
                    for (uint datasetNum = 0; datasetNum < _telidProduct.DataSets_TotalNumber; datasetNum++)
                    {
                        if (StopConverting)
                        {
                            Tracer.WriteLine("TELIDLogging: Stopped by user");
                            return null;
                        }

                        loggedValues_temporary.Clear();
                        loggingTimeElapsed = new TimeSpan(0, 0, 0);
                        telidHeader = TELIDHeader.InitializeFromLogBytesHfv2(datasetNum, logData.ToArray());
                        logData.RemoveRange(0, telidHeader.HeaderByteLength);
                        Tracer.WriteLine("TELIDLogging: PRO TELID Header initialized");




                        if (telidHeader.DataProEvent <= 0)
                        {

                            SetProgress(logData.Count, initialDataBytesPro);
                            Tracer.WriteLine("TELIDLogging: Data/Event = 0");
                        }
                        else
                        {
                            for (int datapointNum = 0; datapointNum < telidHeader.DataProEvent; datapointNum++)
                            {
                                if (StopConverting) return null;

                                if (logData.Count < telidHeader.DataSizeBytes)
                                    throw new System.Exception("Length Error");

                                // The converter reads from the front of logData; the bytes are
                                // removed only after it returns.
                                loggedValues_temporary.Add(Hfpro_Calculations.GetTelidValueFromBytes(telidHeader, telidHeader.Time.Add(loggingTimeElapsed), logData));
                                logData.RemoveRange(0, telidHeader.DataSizeBytes);
                                loggingTimeElapsed = loggingTimeElapsed.Add(telidHeader.SampleTime);
                                SetProgress(logData.Count, initialDataBytesPro);
                                ConvertingProgressEvent?.Invoke(new object(), new ProgressEventArgs(Progress));
                            }
                            Tracer.WriteLine("TELIDLogging: Data/Event > 0. Data added");
                        }
                        if (loggedValues_temporary.Count > 0)
                        {
                            if (telidHeader.LoggedValues != null) { telidHeader.LoggedValues.Clear(); } else { telidHeader.LoggedValues = new List<TELIDValue>(); }
                            telidHeader.LoggedValues.AddRange(loggedValues_temporary);
                        }
                        toReturn_Headers.Add(telidHeader);
                    }

                    break;
            }
            // Technology types without a case leave the list empty.
            Tracer.WriteLine("TELIDLogging: getValues completed");

            return toReturn_Headers.ToArray();
        }

        /// <summary>
        /// Maps remaining bytes linearly from max → 0 down to 0 → 100. For example, max 200 with 50
        /// remaining gives 75. Convert.ToInt32 rounds to the nearest integer, so 33.33 becomes 33.
        /// _maxBytes must be positive, because zero makes the slope infinite, the result is not a
        /// number, and the conversion throws an OverflowException.
        /// </summary>
        private static void SetProgress(int _remainingBytes, int _maxBytes)
        {
            double m = -1 * (100.0 / (double)_maxBytes);
            int b = 100;
            double x = _remainingBytes;

            Progress = Convert.ToInt32((m * x) + b);
        }
    }
}
