/*
 * Holds the sample time of a sensor parameter block. A factory method parses a 64-byte block read
 * from the device and keeps a copy of every byte. SetNewParameters changes the time, and ToArray
 * writes it back into that copy for sending. The two factories differ only in the offsets that
 * hold the minutes and seconds. ToArray writes the time at offsets 31 and 33, the layout
 * Initialize_0 reads. ToString and ToCSVString render the time for display or export.
 */
using System;
using System.Collections.Generic;
using caltatra.DevTools;
using caltatra.DevTools.Converter;
using TELIDProtocol.Helpers;

namespace TELIDProtocol.TELIDSensor
{
	public class TELID341_Parameters : ITELID_Parameters
	{
		public int SensorType { get; private set; }

		public TimeSpan SampleTime { get; private set; }

		private string sSampleTime = "Sample Time (hh:mm:ss)";

		/// <summary>
		/// The raw block is kept so that ToArray returns every other byte exactly as it was read,
		/// changing only the time fields.
		/// </summary>
		private readonly List<byte> m_blockBytes = new List<byte>();

		private TELID341_Parameters()
		{
			Tracer.WriteLine("TELID 341 Sensor parameters initialized");
		}

		internal static TELID341_Parameters Initialize_0(byte[] _readArray)
		{
			var retVal = new TELID341_Parameters();
			if (_readArray.Length != 64)
			{
				Tracer.WriteLine(string.Format("Initialize array wrong length: {0}", _readArray.Length));
				throw new Exception("Byte Array Wrong length");
			}

			// A nonzero minutes byte wins and the seconds byte is ignored, so minutes 2 and
			// seconds 30 give 2 minutes. Each byte gives a range of 0 to 255.
			int minutes = _readArray[(31)];
			int seconds = _readArray[(33)];
			if (minutes != 0)
			{
				retVal.SampleTime = TimeSpan.FromMinutes(minutes);
			}
			else
			{
				retVal.SampleTime = TimeSpan.FromSeconds(seconds);
			}

			retVal.m_blockBytes.Clear();
			retVal.m_blockBytes.AddRange(_readArray);

			return retVal;
		}

		internal static TELID341_Parameters Initialize_FE(byte[] _readArray)
		{
			var retVal = new TELID341_Parameters();
			if (_readArray.Length != 64)
			{
				Tracer.WriteLine(string.Format("Initialize array wrong length: {0}", _readArray.Length));
				throw new Exception("Byte Array Wrong length");
			}

			// This uses the same minutes-over-seconds rule as Initialize_0, but at offsets 21 and
			// 23.
			int minutes = _readArray[(21)];
			int seconds = _readArray[(23)];
			if (minutes != 0)
			{
				retVal.SampleTime = TimeSpan.FromMinutes(minutes);
			}
			else
			{
				retVal.SampleTime = TimeSpan.FromSeconds(seconds);
			}

			retVal.m_blockBytes.Clear();
			retVal.m_blockBytes.AddRange(_readArray);

			return retVal;
		}

		/// <summary>
		/// Updates this TELID341Parameters class with new contents.
		/// </summary>
		/// <param name="_sampleTimeHours">New sample time hours.</param>
		/// <param name="_sampleTimeMinutes">New sample time minutes.</param>
		/// <param name="_sampleTimeSeconds">New sample time seconds.</param>
		public void SetNewParameters(int _sampleTimeHours,
			int _sampleTimeMinutes,
			int _sampleTimeSeconds)
		{
			// The three parts fold into one TimeSpan, so (1, 30, 0) becomes 90 minutes.
			SampleTime = new TimeSpan(_sampleTimeHours, _sampleTimeMinutes, _sampleTimeSeconds);
		}

		public byte[] ToArray()
		{
			if (m_blockBytes.Count > 64)
			{
				Tracer.WriteLine("T341 Error initializing block data");
				throw new Exception("Error initializing block data");
			}

			while (m_blockBytes.Count < 64)
			{
				m_blockBytes.Add(0x00);
			}

			// The minutes form is used when there are no leftover seconds or the total is too
			// large for the seconds byte. Convert.ToByte rounds the minutes to even. For example,
			// 270 s is 4.5 minutes, which is written as 4, and anything above 255 minutes is
			// clamped to 255.
			if (SampleTime.Seconds == 0 || SampleTime.TotalSeconds > 255)
			{
				if (SampleTime.TotalMinutes > 255)
				{
					m_blockBytes[31] = byte.MaxValue;
				}
				else
				{
					m_blockBytes[31] = Convert.ToByte(SampleTime.TotalMinutes);
				}

				m_blockBytes[33] = 0x00;
			}
			else
			{
				m_blockBytes[31] = 0x00;
				// The total here is at most 255 seconds, so it fits in one byte. For example, 90 s
				// is written as 90.
				m_blockBytes[33] = Convert.ToByte(SampleTime.TotalSeconds);
			}

			Tracer.WriteLine("TELID 341 Sensor parameters ToArray");
			return m_blockBytes.ToArray();
		}

		/// <summary>
		/// Writes out the sensor configuration as a comma delimited string.
		/// </summary>
		/// <returns>Comma delimited string.</returns>
		public string ToCSVString(string _listSeparator)
		{
			string returnString = "";

			// Each row holds the label field, a separator, then the time value, ending with a
			// newline.
			returnString += StringHelper.GetCsvFieldText(sSampleTime,
				_listSeparator) + _listSeparator;
			returnString += StringHelper.GetCsvFieldText(string.Format("{0}", SampleTime), _listSeparator) +
							Environment.NewLine;

			Tracer.WriteLine("TELID 341 Sensor parameters toCSVString");
			return returnString;
		}

		/// <summary>
		/// Writes out a string showing the sensor configuration parameters.
		/// </summary>
		/// <returns>String ready for display.</returns>
		public override string ToString()
		{
			string returnString = "";

			returnString += sSampleTime + ": ";
			returnString += string.Format("{0}", SampleTime) + Environment.NewLine;

			Tracer.WriteLine("TELID 341 Sensor parameters ToString");
			return returnString;
		}
	}
}
