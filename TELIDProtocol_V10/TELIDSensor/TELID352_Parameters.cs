/*
 * Reads and writes the 128-byte parameter block of the T352 logger, whose settings are the sample
 * time in whole minutes and the sensor type. The block is checked and decoded on construction, and
 * SetNewParameters changes the minutes. ToArray builds a fresh block that keeps nothing of the
 * read data except the sample time.
 */
using System;
using System.Collections.Generic;
using TELIDProtocol.Helpers;

namespace TELIDProtocol.TELIDSensor
{
    /// <summary>
    /// Parameters for the TELID352
    /// </summary>
    public class TELID352_Parameters : ITELID_Parameters
    {
        /// <summary>
        /// Type of the sensor
        /// </summary>
        public int SensorType { get; private set; }
        /// <summary>
        /// Time between to measurements taken by the logger
        /// </summary>
        public TimeSpan SampleTime { get; private set; }
        /// <summary>
        /// Constructor. Initializes all settings to 0
        /// </summary>
        public TELID352_Parameters()
        {
            // Leaves SampleTime zero and SensorType 0, so ToArray then writes 0 minutes.
            caltatra.DevTools.Tracer.WriteLine("TELID 352 Sensor parameters initialized");
        }
        /// <summary>
        /// Constructor taking a byte array as argument
        /// </summary>
        /// <param name="_readArray">Datablock</param>
        public TELID352_Parameters(byte[] _readArray)
        {
            InitializeBlockContents(_readArray);
            caltatra.DevTools.Tracer.WriteLine("TELID 352 Sensor parameters initialized");
        }

        /// <summary>
        /// With _diagnose true only the length is checked; the 00 06 06 header is not required.
        /// </summary>
        public TELID352_Parameters(byte[] _readArray, bool _diagnose)
        {
            if (_diagnose == false)
            {
                InitializeBlockContents(_readArray);
                caltatra.DevTools.Tracer.WriteLine("TELID 352 Sensor parameters initialized");
            }
            else
            {
                if (_readArray.Length != 128)
                {
                    caltatra.DevTools.Tracer.WriteLine(string.Format("Initialize array wrong length: {0}", _readArray.Length));
                    throw new IndexOutOfRangeException("TELID352_Parameters byte array length");
                }
                // Byte 28 holds the minutes as a single BCD byte, decoded by BCD.ToByte.
                SampleTime = TimeSpan.FromMinutes(caltatra.DevTools.Converter.BCD.ToByte(_readArray[28]));
                SensorType = _readArray[127];
            }
        }

        /// <summary>
        /// Normal decode: the block must be 128 bytes with header 00 06 06. ToArray writes the
        /// header 00 02 03, so its output is rejected here.
        /// </summary>
        private void InitializeBlockContents(byte[] _readArray)
        {
            if (_readArray.Length != 128)
            {
                caltatra.DevTools.Tracer.WriteLine(string.Format("Initialize array wrong length: {0}", _readArray.Length));
                throw new IndexOutOfRangeException("TELID352_Parameters byte array length");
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

            SampleTime = TimeSpan.FromMinutes(caltatra.DevTools.Converter.BCD.ToByte(_readArray[28]));
            // The last byte of the block carries the sensor type.
            SensorType = _readArray[127];
        }
        /// <summary>
        /// Calculates and Sets the new parameters
        /// </summary>
        /// <param name="_sampleTimeMinutes">Minutes to log</param>
        public void SetNewParameters(int _sampleTimeMinutes)
        {
            // TimeSpan normalises minutes above 59, so 90 becomes 1:30:00, and its TotalMinutes is
            // still 90 for ToArray.
            SampleTime = new TimeSpan(0, _sampleTimeMinutes, 0);
        }
        /// <summary>
        /// Calculates a binary representation
        /// </summary>
        /// <returns>Array to be sent to the TELID</returns>
        public byte[] ToArray()
        {
            // Layout written: header 00 02 03, zeros through byte 27, the BCD minutes at byte 28,
            // then zero padding to 128 bytes.
            List<byte> telparams = new List<byte>();
            telparams.Add(0x00);
            telparams.Add(0x02);
            telparams.Add(0x03);
            for (int i = 3; i <= 25; i++)
            {
                telparams.Add(0x00);
            }
            telparams.Add(0x00);
            telparams.Add(0x00);
            // Convert.ToByte rounds TotalMinutes and throws OverflowException above 255, so longer
            // sample times cannot be encoded. Any seconds in SampleTime are rounded away.
            telparams.Add(caltatra.DevTools.Converter.BCD.FromByte(Convert.ToByte(SampleTime.TotalMinutes)));
            while (telparams.Count < 128)
                telparams.Add(0);
            caltatra.DevTools.Tracer.WriteLine("TELID 352 Sensor parameters ToArray");
            return telparams.ToArray();
        }

        string sSampleTime = "Sample Time (hh:mm:ss)";
        /// <summary>
        /// Returns a CSV string containing the parameter settings
        /// </summary>
        /// <param name="_listSeparator">Separator to use</param>
        /// <returns>CSV string</returns>
        public string ToCSVString(string _listSeparator)
        {
            string result = "";
            result += StringHelper.GetCsvFieldText(sSampleTime, _listSeparator) + _listSeparator;
            // The output is a single row with the sample time label, the separator and the value.
            result += StringHelper.GetCsvFieldText(string.Format("{0}", SampleTime), _listSeparator) + Environment.NewLine;
            caltatra.DevTools.Tracer.WriteLine("TELID 352 Sensor parameters toCSVString");
            return result;
        }
        /// <summary>
        /// Returns the parameters as string
        /// </summary>
        /// <returns>the settings as string</returns>
        public override string ToString()
        {
            string result = "";
            result += sSampleTime + ": ";
            result += string.Format("{0}", SampleTime) + Environment.NewLine;
            caltatra.DevTools.Tracer.WriteLine("TELID 352 Sensor parameters ToString");
            return result;
        }
    }
}
