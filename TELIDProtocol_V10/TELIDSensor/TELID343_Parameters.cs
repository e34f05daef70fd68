/*
 * Holds the sample-time setting of a TELID343 logger, taken from a 64-byte parameter block read
 * from the device and written back into that block for sending. Either factory method checks the
 * length, decodes a minute byte and a second byte at its own offsets, and keeps a copy of the
 * whole block. SetNewParameters changes only SampleTime; ToArray pads the kept block to 64 bytes
 * and writes offsets 31 and 33 before returning it. ToCSVString and ToString format the sample
 * time for display.
 */
using System;
using System.Collections.Generic;
using TELIDProtocol.Helpers;

namespace TELIDProtocol.TELIDSensor
{
    /// <summary>
    /// Parameters for the TELID343
    /// </summary>
    public class TELID343_Parameters : ITELID_Parameters
    {
        /// <summary>
        /// Type of the sensor, 0 = T343, 2 = T343_NP
        /// </summary>
        public int SensorType { get; private set; }
        /// <summary>
        /// Time between to measurements taken by the logger
        /// </summary>
        public TimeSpan SampleTime { get; private set; }
        /// <summary>
        /// Copy of the block as read; ToArray patches it in place, so bytes it does not touch go
        /// back to the device as they were read.
        /// </summary>
        private List<byte> m_blockBytes = new List<byte>();
        /// <summary>
        /// Private, so instances come only from the Initialize methods.
        /// </summary>
        private TELID343_Parameters()
        {
            caltatra.DevTools.Tracer.WriteLine("TELID 343 Sensor parameters initialized");
        }

        internal static TELID343_Parameters Initialize_0(byte[] _readArray)
        {
            TELID343_Parameters parms = new TELID343_Parameters();
            // The block must be exactly 64 bytes, not merely long enough to reach index 33.
            if (_readArray.Length != 64)
            {
                caltatra.DevTools.Tracer.WriteLine(string.Format("Initialize array wrong length: {0}", _readArray.Length));
                throw new Exception("Byte Array Wrong length");
            }
            int min = _readArray[31];
            int sec = _readArray[33];
            // A non-zero minute byte wins and the second byte is ignored, e.g. min 5, sec 30 gives
            // 5 minutes; min 0, sec 0 gives a zero TimeSpan.
            if (min != 0)
            {
                parms.SampleTime = TimeSpan.FromMinutes(min);
            }
            else
            {
                parms.SampleTime = TimeSpan.FromSeconds(sec);
            }
            // The whole array is kept so ToArray can resend the unchanged bytes.
            parms.m_blockBytes.Clear();
            parms.m_blockBytes.AddRange(_readArray);
            return parms;
        }

        internal static TELID343_Parameters Initialize_FE(byte[] _readArray)
        {
            TELID343_Parameters parms = new TELID343_Parameters();
            if (_readArray.Length != 64)
            {
                caltatra.DevTools.Tracer.WriteLine(string.Format("Initialize array wrong length: {0}", _readArray.Length));
                throw new Exception("Byte Array Wrong length");
            }
            // Same decoding as Initialize_0, but minutes sit at offset 21 and seconds at 23.
            int min = _readArray[21];
            int sec = _readArray[23];
            if (min != 0)
            {
                parms.SampleTime = TimeSpan.FromMinutes(min);
            }
            else
            {
                parms.SampleTime = TimeSpan.FromSeconds(sec);
            }
            parms.m_blockBytes.Clear();
            parms.m_blockBytes.AddRange(_readArray);
            return parms;
        }

        /// <summary>
        /// Calculates and Sets the new sample time
        /// </summary>
        /// <param name="_sampleTimeHours">Hours to log</param>
        /// <param name="_sampleTimeMinutes">Minutes to log</param>
        /// <param name="_sampleTimeSeconds">Seconds to log</param>
        public void SetNewParameters(int _sampleTimeHours, int _sampleTimeMinutes, int _sampleTimeSeconds)
        {
            // TimeSpan normalises overflowing parts, e.g. (0, 90, 0) becomes 01:30:00; ToArray
            // later fits the value into the byte fields.
            SampleTime = new TimeSpan(_sampleTimeHours, _sampleTimeMinutes, _sampleTimeSeconds);
        }
        /// <summary>
        /// Calculates a binary representation
        /// </summary>
        /// <returns>Array to be sent to the TELID</returns>
        public byte[] ToArray()
        {
            //Big capacity -> Fill with null
            if (m_blockBytes.Count > 64)
            {
                caltatra.DevTools.Tracer.WriteLine("T343 Error initializing block data");
                throw new Exception("Error initializing block data");
            }
            // Zero padding guarantees that indexes 31 and 33 exist.
            while (m_blockBytes.Count < 64)
            {
                m_blockBytes.Add(0);
            }
            // Minute encoding is used when there is no seconds part or the value exceeds 255
            // seconds. Example: 4:30 is 270 s, so minutes are used; TotalMinutes 4.5 becomes byte
            // 4, since Convert.ToByte rounds halves to even.
            if (SampleTime.Seconds == 0 || SampleTime.TotalSeconds > 255)
            {
                // Anything above 255 minutes is stored as 255.
                if (SampleTime.TotalMinutes > 0xFF)
                {
                    m_blockBytes[31] = 0xFF;
                }
                else
                {
                    m_blockBytes[31] = Convert.ToByte(SampleTime.TotalMinutes);
                }
                m_blockBytes[33] = 0x00;
            }
            else
            {
                // Seconds-only encoding, e.g. 45 s writes 0 at 31 and 45 at 33, which Initialize_0
                // reads back as 45 seconds.
                m_blockBytes[31] = 0x00;
                m_blockBytes[33] = Convert.ToByte(SampleTime.TotalSeconds);
            }
            caltatra.DevTools.Tracer.WriteLine("TELID 343 Sensor parameters ToArray");
            return m_blockBytes.ToArray();
        }

        /// <summary>
        /// Label shared by the CSV and plain-text output.
        /// </summary>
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
            // The default TimeSpan format gives e.g. 00:05:00; the trailing newline ends this
            // label and value row.
            result += StringHelper.GetCsvFieldText(string.Format("{0}", SampleTime), _listSeparator) + Environment.NewLine;
            caltatra.DevTools.Tracer.WriteLine("TELID 343 Sensor parameters toCSVString");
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
            caltatra.DevTools.Tracer.WriteLine("TELID 343 Sensor parameters ToString");
            return result;
        }
    }
}
