using System;
using System.Collections.Generic;
using System.Linq;
using Converter = caltatra.DevTools.Converter;
using TELIDProtocol.TELID.Helpers;
using TELIDProtocol.TELID.MemMapPRO;

namespace TELIDProtocol.TELID.DataStructures
{
    /// <summary>
    /// One log header as read from a TELID, plus the sizes derived from it. DataByteCount and
    /// TotalDataByteCount depend on DataProEvent, MeasurementsProDataset and DataSizeBytes, so all
    /// three must be set before the counts are read.
    /// </summary>
    public class TELIDHeader
    {
        /// <summary>
        /// Bytes taken by the header itself: 21 for header version 0, 31 for version 1 and 32 for
        /// version 2. Only the parser sets it; both constructors leave it at 0.
        /// </summary>
        public int HeaderByteLength;

        /// <summary>
        /// Datatset number; auto counter by firmware.
        /// </summary>
        public uint DatasetNumber;
        /// <summary>
        /// hfv2: dataset type byte
        /// <para>0x00 = normal, 0x80 = (status message) TeLID switched off / last data of current file if the log mode with "stop on full" was chosen</para>
        /// hfut / hfpro dataset type
        /// <para>0x00/0x01: alive message / normal data</para>
        /// <para>0x02: data after switch on TELID300pro</para>
        /// <para>0x04: data by reset of TELID300pro </para>
        /// <para>0x10-0x19: data by autostart condition 1-10/1-6 alarm conditions</para>
        ///	<para>0x20: data by switch off alarm condition of TELID300pro (switch off by error or low Battery)</para>
        ///	<para>0x40: StartLogging event for hfut and hfpro</para>
        ///	<para>0x80: StopLogging event for hfut and hfpro</para>
        /// <para>0xA0: data after login - for application software purposes only, the software must leave a message in the log file after a login</para>
        /// <para>0xB0: data after logout - for application software purposes only, the software must leave a message in the log file after a logout</para>
        ///	<para>0xC0: bridge balancing event</para>
        ///	<para>0xD0: Variable 1 autostart event - for application software purposes only, the software must leave a message in the log file after a variable 1 autostart event</para>
        ///	<para>0xE0: Variable 2 autostart event - for application software purposes only, the software must leave a message in the log file after a variable 2 autostart event</para>
        ///	<para>0xE1: log last alive message before switch-off by battery (read log or EEPROM or app is start)</para>
        ///	<para>0xE2: log is read or app/telidreader is start after battery low has switch off the device during logging time.</para>
        ///	<para>0xF0: NULL dataset - this dataset will be ignored by application software.</para>
        /// </summary>
        public byte DatasetType;
        /// <summary>
        /// Date / time corresponding to the Alive message(UTC).
        /// 
        /// <para>The time stamp for all datasets will be calculated as follows:</para>
        ///  Time = Alive time - Sample rate * sequence no 
        ///
        /// <para>Since the application software can only know the alive time before reading the dataset they need to adjust the
        /// time to the first data. E.g. to convert a log file to a CSV table. The timestamp for the first dataset
        /// will be calculated with following equation:</para>
        /// Time = Alive time - (logs per event * sample rate)
        /// </summary>
        public DateTime Time;
        /// <summary>
        /// Number of (Bits/Measurement)
        /// </summary>
        public byte DataSize;
        /// <summary>
        /// 0x00 all unsigned (next bytes are00)
        /// 0xF0 all signed (next bytes are00)
        /// 0xFF switch measured value is encoded in byte 1 DataSize
        /// 0xFE only alive message today but prepare for switch calibration
        /// </summary>
        public byte DataFormat;
        /// <summary>
        /// <para>=0xFF, no variable mode (data size is the uneven number of bit)</para>
        /// <para>Else none: number of 32-bit values per dataset</para>
        /// </summary>
        public byte MeasurementsProDataset;
        /// <summary>
        /// MSB[24bit]
        /// <para>Number of logged datasets per single log event</para>		
        /// <para>number of samples taken per log event</para>	
        /// LSB[24bit]
        /// </summary>
        public uint DataProEvent;
        public int Status;
        public int BatteryStatus;
        public uint ReaderID;
        public uint RepeatCount;
        public List<TELIDValue> LoggedValues;


        /// <summary>
        /// Zeitabstand der Abtastung: Der Zeitabstand der Abtastung [ms] - NOT in Protocol Description Hfv2!!
        /// </summary>
        internal TimeSpan SampleTime;

        /// <summary>
        /// byte[] für die Einheiten der der gemessenen Werte pro Messung (gleiches Array wie die Einheitpatterns).
        /// </summary>
        internal byte[] Units;
        /// <summary>
        /// byte[] für die Anzahl der Nachkommastellen der gemessenen Werte pro Messung.
        /// </summary>
        internal byte[] Decimals;
        /// <summary>
        /// the number of bytes for the data/measurement field
        /// </summary>
        internal int DataSizeBytes;

        /// <summary>
        /// Leaves DataSizeBytes, HeaderByteLength and RepeatCount at 0, so DataByteCount is 0 until
        /// they are set. LoggedValues stays null.
        /// </summary>
        public TELIDHeader()
        {
            this.DatasetNumber = 0;
            this.DatasetType = 0;
            // Holds the creation time in UTC, not a logged time, until a parser overwrites it.
            this.Time = DateTime.UtcNow;
            this.DataSize = 0;
            this.DataFormat = 0;
            this.MeasurementsProDataset = 0;
            this.DataProEvent = 0;
            this.Status = 0;
            this.BatteryStatus = 0;
            this.ReaderID = 0;
            this.LoggedValues = null;
        }

        internal TELIDHeader(uint _number, byte _datasetType, DateTime _time, byte _dataSize, byte _dataFormat, byte _measurProSet, uint _dataProEvent, int _status, int _battStatus, uint _readerID, uint _repeatCount,
            TELIDValue[] _loggedValues)
        {
            this.DatasetNumber = _number;
            this.DatasetType = _datasetType;
            this.Time = _time;
            this.DataSize = _dataSize;
            // Integer division, so DataSize should be a whole number of bytes. 24 bits gives 3
            // bytes, 12 bits gives only 1, and 0 gives 0.
            this.DataSizeBytes = this.DataSize / 8;
            this.DataFormat = _dataFormat;
            this.MeasurementsProDataset = _measurProSet;
            this.DataProEvent = _dataProEvent;
            this.Status = _status;
            this.BatteryStatus = _battStatus;
            this.ReaderID = _readerID;
            this.RepeatCount = _repeatCount;
            // A null array leaves LoggedValues null rather than empty. The entries are added to a
            // new list, so replacing array slots later does not change this header.
            if (_loggedValues != null)
            {
                this.LoggedValues = new List<TELIDValue>();
                this.LoggedValues.AddRange(_loggedValues);
            }
        }

        /// <summary>
        /// Anzahl der Datenbytes insgesamt in der Logdatei für dieses Event.
        /// </summary>
        public int TotalDataByteCount
        {
            // Example: a version 1 header (31 bytes) with 10 datasets per event and 3 measurements
            // of 2 bytes each gives 31 + 60 = 91.
            get { return HeaderByteLength + (int)DataByteCount; }
        }

        /// <summary>
        /// number of data bytes in flash
        /// </summary>
        public uint DataByteCount
        {
            get
            {
                // DataProEvent × MeasurementsProDataset × DataSizeBytes, e.g. 10 × 3 × 2 = 60,
                // cast to uint at the end.
                return (uint)((DataProEvent * MeasurementsProDataset) * this.DataSizeBytes);
            }
        }

        #region initialize from bytes

        /// <summary>
        /// Block $4 = HF300pro log Header
        /// <para>sA3XX Header</para>
        /// </summary>
        ///  <param name="_headerInfoBytes">27 bytes long</param>
        internal static TELIDHeader InitializeFromLogBytesHfv2(uint _number, byte[] _headerInfoBytes)
        {
            // Copied into a list to use GetRange for the BCD fields; the caller's array is not
            // changed.
            List<byte> headerBytes = new List<byte>();
            headerBytes.AddRange(_headerInfoBytes);

            // The first byte is the header version and picks the layout: 0 = 21 bytes, 1 = 31
            // bytes, 2 = 32 bytes. The time stamp is BCD in bytes 1 to 7 in all three.
            byte headerVersion = headerBytes[0];
            switch (headerVersion)
            {
                case 0x00:

                    // Checked before any field is read, so a short array throws this exception
                    // rather than an index error.
                    if (headerBytes.Count < 21)
                    {
                        throw new Exception("Header.InitializeData Not enough bytes!");
                    }

                
                    // Version 0 multi-byte fields are big-endian; e.g. data-per-event bytes 00 01
                    // 2C give 300. The dataset type is fixed to 0x00 and the repeat counter to 0.
                    TELIDHeader tHeader2 = new TELIDHeader(_number,

                        //dataset type
                        0x00,
                        //DateTime
                        Converter.BCD.ArrayToDateTime(headerBytes.GetRange(1, 7).ToArray()),
                        //DataSize
                        headerBytes[8],
                        //DataFormat
                        headerBytes[9],
                        //Set Byte
                        headerBytes[10],

                        //Data per Event
                        (uint)(headerBytes[11] * 0x10000 + headerBytes[12] * 0x0100 + headerBytes[13]),

                        //Device Status
                        (int)(headerBytes[14] * 0x0100 + headerBytes[15]),

                        //Batt Status
                        (int)(headerBytes[16] * 0x0100 + headerBytes[17]),

                        //Reader ID
                        (uint)(headerBytes[18] * 0x10000 + headerBytes[19] * 0x0100 + headerBytes[20]),

                        //Repeat Counter
                        0,

                        //no logged Values
                        null)
                        {HeaderByteLength = 21};


                

                    // With DataFormat 0xFE or 0xFF, byte 10 does not count measurements, so it is
                    // cleared and DataByteCount becomes 0.
                    switch (tHeader2.DataFormat)
                    {
                        case 0xFE:
                        case 0xFF:
                            tHeader2.MeasurementsProDataset = 0;
                            break;
                    }


                    return tHeader2;

                case 0x01:
                    if (headerBytes.Count < 31)
                    {
                        throw new Exception("HeaderV1.InitializeData Not enough bytes!");
                    }

                    // Version 1 packs size and count into byte 16. The high nibble × 2 gives the
                    // bytes per measurement, and the low nibble gives the measurements per
                    // dataset. For example, 0x23 gives 2 × 2 × 8 = 32 bits (4 bytes) and 3
                    // measurements. Data per event and the repeat counter are 32-bit big-endian;
                    // the reader ID is 24-bit.
                    TELIDHeader tHeader1 = new TELIDHeader(_number,

                                                //dataset type
                                                0x01,
                                                //DateTime
                                                Converter.BCD.ArrayToDateTime(headerBytes.GetRange(1, 7).ToArray()),
                                                //DataSize. for dataheaders, this is actually one part of the measurement-bitsize.
                                                //the other part can be found in HF300_datasets.BitsPerMeas
                                                //attention since 2022-11-18: A407 may necessitate version 3 of the header
                                                (byte)(((headerBytes[16] & 0xF0) >> 4) * 2 * 8),
                                                //DataFormat
                                                0x00,
                                                //Measurements/Dataset
                                                (byte)(headerBytes[16] & 0x0F),
                                                //Data per Event
                                                (uint)(headerBytes[17] * 0x1000000 + headerBytes[18] * 0x10000 + headerBytes[19] * 0x0100 + headerBytes[20]),
                                                //Status
                                                (int)headerBytes[21],
                                                //Batt Status
                                                (int)(headerBytes[22] * 0x0100 + headerBytes[23]),
                                                //Reader ID
                                                (uint)(headerBytes[24] * 0x10000 + headerBytes[25] * 0x0100 + headerBytes[26]),
                                                //Repeat Counter
                                                (uint)(headerBytes[27] * 0x1000000 + headerBytes[28] * 0x10000 + headerBytes[29] * 0x0100 + headerBytes[30]),
                                                //no logged Values
                                                null) { 
                                                    // SampleTime is BCD in bytes 8 to 10; version 1 has
                                                    // no finer part.
                                                    HeaderByteLength = 31,
                                                    SampleTime = Converter.BCD.ArrayToTimeSpan(headerBytes.GetRange(8, 3).ToArray())
                                                };


                    // A high nibble of 0 marks a special mode read as 16-bit values. DataSizeBytes
                    // must be set by hand as well, because the constructor already derived it as 0
                    // from DataSize 0.
                    if (tHeader1.DataSize == 0)
                    {
                        //special mode
                        tHeader1.DataSize = 16;
                        tHeader1.DataSizeBytes = 2;
                    }

                    // A non-zero repeat counter marks the header with DataFormat 0x50, replacing
                    // the 0x00 passed above.
                    if (tHeader1.RepeatCount > 0)
                        tHeader1.DataFormat = 0x50;


                    // One unit and one decimal count per measurement; with 0 measurements both
                    // arrays are empty.
                    tHeader1.Units = new byte[tHeader1.MeasurementsProDataset];
                    tHeader1.Decimals = new byte[tHeader1.MeasurementsProDataset];


                    for (int i = 0; i < tHeader1.MeasurementsProDataset; i++)
                    {
                        // Unit codes are stored backwards: measurement 0 at byte 13, measurement 1
                        // at byte 12 and measurement 2 at byte 11.
                        tHeader1.Units[i] = headerBytes[13 - i];
                        // Decimals are nibbles: the low and high nibble of byte 15 serve
                        // measurements 0 and 1, and the low nibble of byte 14 serves measurement
                        // 2. Any measurement past 2 keeps 0 decimals.
                        switch (i)
                        {
                            case 0:
                                tHeader1.Decimals[i] = (byte)(headerBytes[15] & 0x0F);
                                break;
                            case 1:
                                tHeader1.Decimals[i] = (byte)((headerBytes[15] & 0xF0) >> 4);
                                break;
                            case 2:
                                tHeader1.Decimals[i] = (byte)(headerBytes[14] & 0x0F);
                                break;
                        }

                    }

                    return tHeader1;

                case 0x02:
                    {
                        // Version 2 is version 1 shifted by one byte from byte 11 on, because byte
                        // 11 now adds to the sample time.
                        if (headerBytes.Count < 32)
                        {
                            throw new Exception("HeaderV1.InitializeData Not enough bytes!");
                        }

                        TELIDHeader tHeader = new TELIDHeader(_number,

                                                    //dataset type
                                                    0x01,
                                                    //DateTime
                                                    Converter.BCD.ArrayToDateTime(headerBytes.GetRange(1, 7).ToArray()),
                                                    //DataSize. for dataheaders, this is actually one part of the measurement-bitsize.
                                                    //the other part can be found in HF300_datasets.BitsPerMeas
                                                    //attention since 2022-11-18: A407 may necessitate version 3 of the header
                                                    (byte)(((headerBytes[17] & 0xF0) >> 4) * 2 * 8),
                                                    //DataFormat
                                                    0x00,
                                                    //Measurements/Dataset
                                                    (byte)(headerBytes[17] & 0x0F),
                                                    //Data per Event
                                                    (uint)(headerBytes[18] * 0x1000000 + headerBytes[19] * 0x10000 + headerBytes[20] * 0x0100 + headerBytes[21]),
                                                    //Status
                                                    (int)headerBytes[22],
                                                    //Batt Status
                                                    (int)(headerBytes[23] * 0x0100 + headerBytes[24]),
                                                    //Reader ID
                                                    (uint)(headerBytes[25] * 0x10000 + headerBytes[26] * 0x0100 + headerBytes[27]),
                                                    //Repeat Counter
                                                    (uint)(headerBytes[28] * 0x1000000 + headerBytes[29] * 0x10000 + headerBytes[30] * 0x0100 + headerBytes[31]),
                                                    //no logged Values
                                                    null)
                        {
                            HeaderByteLength = 32,
                            SampleTime = Converter.BCD.ArrayToTimeSpan(headerBytes.GetRange(8, 3).ToArray())
                        };


                        // Byte 11 adds 10 ms steps to the BCD sample time; e.g. 25 adds 250 ms.
                        tHeader.SampleTime = tHeader.SampleTime.Add(TimeSpan.FromMilliseconds(10 * headerBytes[11]));
                        if (tHeader.DataSize == 0)
                        {
                            //special mode
                            tHeader.DataSize = 16;
                            tHeader.DataSizeBytes = 2;
                        }

                        if (tHeader.RepeatCount > 0)
                            tHeader.DataFormat = 0x50;


                        tHeader.Units = new byte[tHeader.MeasurementsProDataset];
                        tHeader.Decimals = new byte[tHeader.MeasurementsProDataset];


                        for (int i = 0; i < tHeader.MeasurementsProDataset; i++)
                        {
                            // Units are again stored backwards, now starting at byte 14:
                            // measurement 0 at 14, 1 at 13 and 2 at 12. Decimals sit in bytes 16
                            // and 15.
                            tHeader.Units[i] = headerBytes[14 - i];
                            switch (i)
                            {
                                case 0:
                                    tHeader.Decimals[i] = (byte)(headerBytes[16] & 0x0F);
                                    break;
                                case 1:
                                    tHeader.Decimals[i] = (byte)((headerBytes[16] & 0xF0) >> 4);
                                    break;
                                case 2:
                                    tHeader.Decimals[i] = (byte)(headerBytes[15] & 0x0F);
                                    break;
                            }

                        }
                        return tHeader;
                    }
                default:
                    // Reached only by a direct call; InitializeFromBytes rejects other versions
                    // first.
                    throw new Exception("FirstByte not supported");
            }
        }

        public override string ToString()
        {


            string rString = "";
            rString += string.Format("Dataset Number: {0}\n", this.DatasetNumber);
            rString += string.Format("Time: {0}\n", this.Time.ToString("yyyy-MM-dd HH:mm:ss"));
            rString += string.Format("Data Size: {0}\n", this.DataSize);
            rString += string.Format("Data Format: {0}\n", this.DataFormat);
            rString += string.Format("Measurements/Dataset: {0}\n", this.MeasurementsProDataset);
            rString += string.Format("Data/Event: {0}\n", this.DataProEvent);
            rString += string.Format("Status: {0}\n", this.Status);
            rString += string.Format("Battery Status: {0}\n", this.BatteryStatus);
            rString += string.Format("Reader ID: {0}\n", this.ReaderID);
            rString += string.Format("Dataset Number: {0}\n", this.DatasetNumber);
            rString += string.Format("SampleTime: {0}\n", this.SampleTime);


            if (this.Units != null)
            {
                for (int i = 0; i < this.Units.Length; i++)
                    rString += string.Format("Unit[{0}]: {1}, Decimals[{0}]: {2}\n", i, this.Units[i], this.Decimals[i]);
            }

            return rString;
        }

        #endregion


        #region hfv2, header v1 logs
        /// <summary>
        /// this decides the firmware version of the logging.
        /// since 2022-11-18 4, 5, 6, 7 HF300pro might necessitate header version 3
        /// </summary>
        public static TELIDHeader InitializeFromBytes(uint _number, byte[] _headerInfoBytes)
        {
            // Null and empty input are refused before the version byte is read.
            if (_headerInfoBytes == null)
                throw new ArgumentNullException();
            if (_headerInfoBytes.Length == 0)
                throw new ArgumentException("_headerInfoBytes");


            // Versions 0, 1 and 2 all go to the same parser, where the first byte decides the
            // layout.
            switch (_headerInfoBytes[0])
            {
                case 0:  //hfv2
                case 1:  //hf300pro
                case 2:
                    return TELIDHeader.InitializeFromLogBytesHfv2(_number, _headerInfoBytes);

                default:
                    throw new ArgumentException("FirstByte Header not implemented");
            }
        }

        /// <summary>
        /// returns the TELIDValue object of the parsed datasetByteArray
        /// this function works with both version: 1, 3
        /// 2022-11-071 - based on QRY_MID_USM_13 raed every addr value with command 0x1b instead command 0x50
        /// </summary>
        public static TELIDValue GetHeaderv1TelidValueFromBytes(uint _datasetNum, List<byte> _dataBytes)
        {
            // Bytes 0 to 6 are the BCD time stamp. The value bytes start at byte 7 and cover
            // _dataBytes[7] + 3 bytes.
            return new TELIDValue(_datasetNum,
                                    Converter.BCD.ArrayToDateTime(_dataBytes.GetRange(0, 7).ToArray()),
                                    GetHeaderv1ValuesFromBytes(_dataBytes[0], _dataBytes[2], null, null, _dataBytes.GetRange(7, _dataBytes[7] + 3)));
        }


        /// <summary>
        /// convert bytes to values
        /// </summary>
        public static Value[] GetHeaderv1ValuesFromBytes(int _bytesPerMeas, int _measProDataset, byte[] _numDecimals, byte[] _units, List<byte> _dataBytes)
        {
            List<Value> returnValues = new List<Value>();

            // Measurement i starts at i × _bytesPerMeas. _numDecimals and _units need at least
            // _measProDataset entries, and _dataBytes needs at least _measProDataset ×
            // _bytesPerMeas bytes.
            for (int i = 0; i < _measProDataset; i++)
            {
                returnValues.Add(new Value(GetHeaderv1MagnitudeFromBytes(_bytesPerMeas, _dataBytes.GetRange(i * _bytesPerMeas, _bytesPerMeas), _numDecimals[i]), Hfpro_Units.GetUnitString(_units[i])));

            }

            return returnValues.ToArray();
        }

        /// <summary>
        /// convert bytes to values
        /// </summary>
        public static double GetHeaderv1MagnitudeFromBytes(int _bytesPerMeas, List<byte> _dataBytes, int _numDecimals)
        {
            // The value is built in an int, so 1 to 4 bytes are accepted; 0 bytes fails at the
            // sign check below.
            if (_bytesPerMeas > 4)
                throw new ArgumentException("int supports up to 32 bits = 4 bytes");

            int value = 0;
            int pow = 1;

            for (int i = 0; i < _bytesPerMeas; i++)
            {
                // Little-endian: byte i is weighted by 256^i. With 2 bytes 18 FC this gives 0x18 +
                // 0xFC × 256 = 64536.
                value += (_dataBytes[i] * (pow << (i * 8)));
            }

            //this means that there is a negative value (two's complement)
            int valueEncode = 0x100 << ((_bytesPerMeas - 1) * 8);
            // If the top bit of the last byte is set, subtracting 256^bytes gives two's
            // complement: 64536 − 65536 = −1000, which is −10.0 with 2 decimals. For 4 bytes the
            // shift yields 0, but the int sum has already wrapped negative in an unchecked
            // context, so the sign still holds.
            if ((_dataBytes[_bytesPerMeas - 1] & 0x80) != 0)
                value -= valueEncode;

            // Decimals scale by 10^n; e.g. 1234 with 2 decimals gives 12.34.
            return (((double)value) / Math.Pow(10, _numDecimals));
        }


        #endregion
    }

    /// <summary>
    /// Class for Value with respective unit.
    /// </summary>
    public class Value
    {
        public double value;

        public string unit;


        public Value()
        {
            this.value = 0;

            this.unit = "";
        }

        public Value(double _value, string _unit)
        {
            this.value = _value;
            this.unit = _unit;
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", this.value, this.unit);
        }
    }

    /// <summary>
    /// One logged dataset: its number, its time and the values it carries.
    /// </summary>
    public class TELIDValue
    {
        public uint DatasetNumber;
        /// <summary>
        /// Date / time corresponding to the Alive message(UTC)
        /// </summary>
        public DateTime LogTime;
        /// <summary>
        /// Loged values
        /// </summary>
        public List<Value> Values;


        /// <summary>
        /// Starts with an empty list and the current UTC time.
        /// </summary>
        public TELIDValue()
        {
            this.DatasetNumber = 0;

            this.LogTime = DateTime.UtcNow;

            this.Values = new List<Value>();
        }

        /// <param name="_datasetNumber">Datatset number; auto counter by firmware.</param>
        public TELIDValue(uint _datasetNumber, DateTime _logTime, params Value[] _values)
        {
            this.DatasetNumber = _datasetNumber;

            this.LogTime = _logTime;

            // Calling with no values gives an empty list; only an explicit null array leaves
            // Values null.
            if (_values != null)
            {
                this.Values = new List<Value>();
                this.Values.AddRange(_values);
            }
        }

        public override string ToString()
        {
            string rString = "";

            rString += string.Format("{0}\t", this.DatasetNumber);
            rString += string.Format("{0}\n", this.LogTime.ToString("yyyy-MM-dd HH:mm:ss"));

            foreach (var currentValue in this.Values)
                rString += string.Format("{0}\t", currentValue);

            return rString;
        }

    }


}
