/*
 * Decodes and encodes a 128-byte sensor parameter block and renders its values as text. The
 * constructors check the array length and, unless in diagnose mode, the header bytes 00 06 06.
 * They then decode the sample time (BCD minutes at byte 28), the threshold (big-endian bytes
 * 33–34), the counter (big-endian bytes 112–115) and the sensor type (byte 127). SetNewParameters
 * changes only threshold and sample time. ToArray writes those two values back at the same
 * offsets, under header 00 02 03 with zeros elsewhere.
 */
using System;
using caltatra.DevTools.Converter;
using TELIDProtocol.Helpers;
namespace TELIDProtocol.TELIDSensor
{
    /// <summary>
    /// TELID371-use MASTER PARAMETERS
    /// </summary>
    public class TELID371use_Parameters : ITELID_Parameters
    {
        #region Constructor
        /// <summary>
        /// Constructor DE LA CLASS TELID371use_Parameters
        /// </summary>
        public TELID371use_Parameters(Byte[] _readArray)
        {
            InitializeBlockContents(_readArray);
            caltatra.DevTools.Tracer.WriteLine("TELID 371.use Sensor parameters initialized");
        }

        /// <summary>
        /// Constructor DE LA CLASS TELID371use_Parameters for diagnose read
        /// </summary>
        public TELID371use_Parameters(Byte[] _readArray, bool _diagnose)
        {
            // Diagnose mode decodes the same fields but skips the header-byte check, so blocks
            // with any header are accepted.
            if (_diagnose)
            {
                if (_readArray.Length != 128)
                {
                    caltatra.DevTools.Tracer.WriteLine(string.Format("Initialize array wrong length: {0}", _readArray.Length));
                    throw new IndexOutOfRangeException("TELID371use_Parameters byte array length");
                }
                SampleTime = TimeSpan.FromMinutes(BCD.ToByte(_readArray[28])); //Basisclicknr (Xc) = sampletime (min)
                // Big-endian 16-bit value in raw units, not mT, e.g. bytes 0x01, 0x2C give 1*256 +
                // 44 = 300.
                Threshold = _readArray[33] * 256 + _readArray[34]; //(grenswaarde = mT * 90/1.755)
                // The u suffixes make the arithmetic uint, so a byte 112 of 128 or more does not
                // overflow int. For example, bytes 00 00 01 00 give 256.
                Counter = _readArray[112] * 16777216u + _readArray[113] * 65536u + _readArray[114] * 256u + _readArray[115];
                SensorType = _readArray[127];
            }
            else
            {
                InitializeBlockContents(_readArray);
                caltatra.DevTools.Tracer.WriteLine("TELID 371.use Sensor parameters initialized");
            }
        }
        /// <summary>
        /// Shared decode for the normal path; throws on a wrong length or on any header byte other
        /// than 00 06 06.
        /// </summary>
        private void InitializeBlockContents(Byte[] _readArray)
        {
            if (_readArray.Length != 128)
            {
                caltatra.DevTools.Tracer.WriteLine(string.Format("Initialize array wrong length: {0}", _readArray.Length));
                throw new IndexOutOfRangeException("TELID371use_Parameters byte array length");
            }
            caltatra.DevTools.Tracer.WriteLine(string.Format("First Bytes: {0:X}, {1:X}, {2:X}. Expected 00 06 06", _readArray[0], _readArray[1], _readArray[2]));
            if (_readArray[0] != 0)
            {
                throw new Exception("Error block ID");
            }
            if (_readArray[1] != 6)
            {
                throw new Exception("Error block ID");
            }
            if (_readArray[2] != 6)
            {
                throw new Exception("Error block ID");
            }

            //Decode All Parameters for TELID371use
            SampleTime = TimeSpan.FromMinutes(BCD.ToByte(_readArray[28])); //Basisclicknr (Xc) = sampletime (min)
            Threshold = _readArray[33] * 256 + _readArray[34]; //(grenswaarde = mT * 90/1.755)
            Counter = _readArray[112] * 16777216u + _readArray[113] * 65536u + _readArray[114] * 256u + _readArray[115];
            SensorType = _readArray[127];
        }

        /// <summary>
        /// The threshold is taken in raw units (see mThresholdmT), not in mT. Counter and
        /// SensorType are left unchanged.
        /// </summary>
        public void SetNewParameters(int _threshold, int _sampleTimeMinutes)
        {
            Threshold = _threshold;
            SampleTime = new TimeSpan(0, _sampleTimeMinutes, 0);
        }
        
        /// <summary>
        /// Creates the block to write
        /// </summary>
        /// <returns>Block ready to write</returns>
        public byte[] ToArray()
        {
            // The written block starts with header 0, 2, 3, which differs from the 00 06 06
            // required when reading.
            System.Collections.Generic.List<byte> localArray = new System.Collections.Generic.List<byte>(new byte[]
            {
                0,
                2,
                3
            });

            // Pads offsets 3 to 27 so the sample time lands at index 28, the offset it is read
            // from.
            for(int i = 3; i <= 27; i++)
            {
                localArray.Add(0);
            }
            
            // Convert.ToByte rounds the minutes and throws OverflowException above 255.
            localArray.Add(BCD.FromByte(Convert.ToByte(SampleTime.TotalMinutes))); //Basisclicknr (Xc) = sampletime (min)
            
            // Pads offsets 29 to 32 so the threshold bytes land at 33 and 34, high byte first,
            // matching the decode.
            for (int i = 29; i <= 32; i++)
            {
                localArray.Add(0);
            }
            //SampleThreshold
            localArray.Add((byte)((Threshold & 0xFF00) >> 8));
            // Only the low 16 bits of Threshold are written.
            localArray.Add((byte)(Threshold & 0xFF));

            // Fills the rest up to 128 bytes, so Counter and SensorType are written as zeros.
            while (localArray.Count < 128)
            {
                localArray.Add(0);
            }
            caltatra.DevTools.Tracer.WriteLine("TELID 371.use Sensor parameters ToArray");
            return localArray.ToArray();
        }

        /// <summary>
        /// Creates the csv lines of the parameters
        /// </summary>
	    /// <returns>csv format string</returns>
        public string ToCSVString(string _listSeparator)
        {
            // Builds three rows, each a label, the separator and a value: sample time, threshold
            // in mT and operating hours.
            string listLine = "";
            listLine += StringHelper.GetCsvFieldText(sSampleTime, _listSeparator) + _listSeparator;
            listLine += StringHelper.GetCsvFieldText(string.Format("{0}", SampleTime), _listSeparator) + Environment.NewLine;
            listLine += StringHelper.GetCsvFieldText(sThreshold, _listSeparator) + _listSeparator;
            // Uses the current culture's decimal separator, so a comma list separator may meet a
            // comma decimal.
            listLine += StringHelper.GetCsvFieldText(string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:0.0}", mThresholdmT), _listSeparator) + Environment.NewLine;
            listLine += StringHelper.GetCsvFieldText(sTimeCounter, _listSeparator) + _listSeparator;
            listLine += StringHelper.GetCsvFieldText(string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:0.0}", mNumHoursRunning), _listSeparator) + Environment.NewLine;
            
            caltatra.DevTools.Tracer.WriteLine("TELID 371.use Sensor parameters toCSVString");
            return listLine;
        }
        public override string ToString()
        {
            string listLine = "";
            listLine += sSampleTime + ": ";
            listLine += string.Format("{0}", SampleTime) + Environment.NewLine;
            listLine += sThreshold + ": ";
            listLine += string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:0.0}", mThresholdmT) + Environment.NewLine;
            listLine += sTimeCounter + ": ";
            listLine += string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:0.0}", mNumHoursRunning) + Environment.NewLine;
            caltatra.DevTools.Tracer.WriteLine("TELID 371.use Sensor parameters ToString");
            return listLine;
        }
        /// <summary>
        /// Raw byte 127; it is not written by ToArray or shown in the text output.
        /// </summary>
        public int SensorType { get; private set; }

        /// <summary>
        /// Sample Time
        /// </summary>
        public TimeSpan SampleTime { get; private set; }

        private string sThreshold = "Limit level (mT)";

        /// <summary>
        /// Threshold Level
        /// </summary>
        public int Threshold { get; private set; }

        /// <summary>
        /// Converts raw units to mT, e.g. 300 * 1.755 / 90 = 5.85 mT.
        /// </summary>
        private double mThresholdmT { get { return Threshold * 1.755 / 90.0; } }

        private string sSampleTime = "Sample Time (hh:mm:ss)";
        private string sTimeCounter = "Operating Time (h)";
 
        /// <summary>
        /// Counter counts sample periods, e.g. 256 periods of 15 minutes (0.25 h) give 64 h.
        /// </summary>
        private double mNumHoursRunning { get { return Counter * SampleTime.TotalHours; } }
        /// <summary>
        /// Operating time counter, in sample periods
        /// </summary>
        public uint Counter;

        #endregion
    }
}
