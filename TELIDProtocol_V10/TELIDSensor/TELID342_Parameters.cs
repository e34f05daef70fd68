using System;
using System.Collections.Generic;
using caltatra.DevTools;
using caltatra.DevTools.Converter;
using TELIDProtocol.Helpers;

namespace TELIDProtocol.TELIDSensor
{
	/// <summary>
	/// Parameters of a TELID 342 in a 128-byte block. Only the sample time (one BCD byte at 28, in
	/// minutes) and the sensor type at 127 are used.
	/// </summary>
	public class TELID342_Parameters : ITELID_Parameters
	{
		public int SensorType { get; private set; }

		/// <summary>
		/// The public setter allows seconds, which ToArray rounds away.
		/// </summary>
		public TimeSpan SampleTime { get; set; }
		private string sSampleTime = "Sample Time (hh:mm:ss)";

		public TELID342_Parameters(byte[] _readArray)
		{
			InitializeBlockContents(_readArray);

			Tracer.WriteLine("TELID 342 Sensor parameters initialized");
		}

		/// <summary>
		/// Initializes the class from the read block. When _diagnose is true, the block ID checks
		/// are skipped.
		/// </summary>
		/// <param name="_readArray">The byte array to use for initialization.</param>
		/// <param name="_diagnose">If true, the block is read without block ID checks.</param>
		public TELID342_Parameters(byte[] _readArray, bool _diagnose)
		{
			if (!_diagnose)
			{
				InitializeBlockContents(_readArray);

				Tracer.WriteLine("TELID 342 Sensor parameters initialized");

				return;
			}

			// Differs from the checked path only in skipping the 00 06 06 block ID check.
			if (_readArray.Length != 128)
			{
				Tracer.WriteLine(string.Format("Initialize array wrong length: {0}", _readArray.Length));
				throw new IndexOutOfRangeException("TELID342_Parameters byte array length");
			}

			SampleTime = TimeSpan.FromMinutes(BCD.ToByte(_readArray[28]));
			SensorType = _readArray[127];
		}

		private void InitializeBlockContents(byte[] _readArray)
		{
			if (_readArray.Length != 128)
			{
				Tracer.WriteLine(string.Format("Initialize array wrong length: {0}", _readArray.Length));
				throw new IndexOutOfRangeException("TELID342_Parameters byte array length");
			}

			Tracer.WriteLine(string.Format("First Bytes: {0:X}, {1:X}, {2:X}. Expected 00 06 06", _readArray[0], _readArray[1], _readArray[2]));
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

			SampleTime = TimeSpan.FromMinutes(BCD.ToByte(_readArray[28]));
			SensorType = _readArray[127];
		}

		/// <summary>
		/// Updates this TELID342Parameters class with new contents.
		/// </summary>
		/// <param name="_sampleTimeMinutes">New sample time in minutes.</param>
		public void SetNewParameters(int _sampleTimeMinutes)
		{
			// TimeSpan normalizes minutes above 59: 90 becomes 1:30:00, and TotalMinutes is still
			// 90.
			SampleTime = new TimeSpan(0, _sampleTimeMinutes, 0);
		}

		/// <summary>
		/// Layout: header 00 02 03, zeros 3-27, sample time at 28, zeros to 127. SensorType is not
		/// written back.
		/// </summary>
		public byte[] ToArray()
		{
			var tempList = new List<byte>
							   {
								   0x00, 0x02, 0x03
							   };

			for (int i = 3; i <= 27; i++)
			{
				tempList.Add(0x00);
			}

			// Convert.ToByte rounds to the nearest minute, halves to even (2.5 gives 2). It throws
			// OverflowException outside 0-255.
			tempList.Add(BCD.FromByte(Convert.ToByte(SampleTime.TotalMinutes)));

			while (tempList.Count < 128)
			{
				tempList.Add(0x00);
			}

			Tracer.WriteLine("TELID 342 Sensor parameters ToArray");
			return tempList.ToArray();
		}

		/// <summary>
		/// Writes out the sensor configuration as a comma delimited string.
		/// </summary>
		/// <returns>Comma delimited string.</returns>
		public string ToCSVString(string _listSeparator)
		{
			string returnString = "";

			returnString += StringHelper.GetCsvFieldText(sSampleTime, _listSeparator) + _listSeparator;
			returnString += StringHelper.GetCsvFieldText(string.Format("{0}", SampleTime), _listSeparator) +
			                 Environment.NewLine;

			Tracer.WriteLine("TELID 342 Sensor parameters toCSVString");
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

			Tracer.WriteLine("TELID 342 Sensor parameters ToString");
			return returnString;
		}
	}
}
