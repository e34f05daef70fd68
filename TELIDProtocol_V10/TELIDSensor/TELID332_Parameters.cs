/*
 * Decodes and encodes a 128-byte humidity sensor configuration block. The block holds the sample
 * time, the low and high limits with their enable flags, a compression band, a temperature logging
 * flag, and the recorded absolute minimum and maximum readings. Both constructors parse the block
 * into the properties. With diagnose set to true, the header check and the absolute readings are
 * skipped. SetNewParameters overwrites the editable settings, and ToArray builds a new block from
 * the properties alone, with GetRawValues turning percentages into two raw bytes. ToString and
 * ToCSVString render the same settings for display or export.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using caltatra.DevTools;
using caltatra.DevTools.Converter;
using TELIDProtocol.Helpers;
using TELIDProtocol.TELID.DataStructures;
using TELIDProtocol.TELID.Helpers;

namespace TELIDProtocol.TELIDSensor
{
	/// <summary>
	/// Every property has a private setter, so state changes only through the constructors and
	/// SetNewParameters.
	/// </summary>
	public class TELID332_Parameters : ITELID_Parameters
	{
		/// <summary>
		/// Read from the last byte (index 127) of the block; ToArray only pads that position with
		/// zero.
		/// </summary>
		public int SensorType { get; private set; }

		public TimeSpan SampleTime { get; private set; }

		/// <summary>
		/// value greater than zero and enabled.
		/// </summary>
		public bool LimitMinEnabled { get; private set; }

		/// <summary>
		/// value lesser than 100 and enabled.
		/// </summary>
		public bool LimitMaxEnabled { get; private set; }

		public short LimitMin { get; private set; }

		public short LimitMax { get; private set; }

		/// <summary>
		/// Band width in percent, shown with a leading ± sign. It is stored in the block as a raw
		/// offset above the raw value for 10 %, converted back and forth by the constructors and
		/// ToArray.
		/// </summary>
		public int CompressSpan { get; private set; }

		public bool TemperatureEnable { get; private set; }

		/// <summary>
		/// Stays null if the absolute-value section fails to decode or the diagnose constructor was
		/// used; both text outputs check for null first.
		/// </summary>
		public TELIDValue MaxHumidValue { get; private set; }

		public TELIDValue MinHumidValue { get; private set; }

		/// <summary>
		/// Labels shared by ToString and ToCSVString, so both outputs use the same wording.
		/// </summary>
		private readonly string sTempEnable = "Log Temperature";
		private readonly string sTempEnableYes = "Yes";
		private readonly string sTempEnableNo = "No";
		private readonly string sSampleTime = "Sample Time (hh:mm:ss)";
		private readonly string sLimitMin = "Limit Min (%)";
		private readonly string sLimitMax = "Limit Max (%)";
		private readonly string sCompressBand = "Compress Band";
		private readonly string sAbsoluteMin = "Absolute Min";
		private readonly string sAbsoluteMax = "Absolute Max";

		public TELID332_Parameters(byte[] _readArray)
		{
			InitializeBlockContents(_readArray);

			Tracer.WriteLine("TELID 332 Sensor parameters initialized");
		}

		/// <summary>
		/// Initializes the class from the read block. When _diagnose is true, the block ID checks
		/// and the absolute minimum and maximum values are skipped.
		/// </summary>
		/// <param name="_readArray">The byte array to use for initialization.</param>
		/// <param name="_diagnose">If true, the block is read without block ID checks.</param>
		public TELID332_Parameters(byte[] _readArray, bool _diagnose)
		{
			if (!_diagnose)
			{
				InitializeBlockContents(_readArray);

				Tracer.WriteLine("TELID 332 Sensor parameters initialized");

				return;
			}

			// The diagnose path still requires 128 bytes because every offset below assumes that
			// layout.
			if (_readArray.Length != 128)
			{
				Tracer.WriteLine(string.Format("Initialize array wrong length: {0}", _readArray.Length));
				throw new IndexOutOfRangeException("TELID322_Parameters byte array length");
			}

			var tempList = new List<byte>();
			tempList.AddRange(_readArray);

			LimitMin = (short) Calculations.GetValueHfv2(0, 6, tempList.GetRange(16, 4).ToArray());
			if (LimitMin <= 0)
				LimitMinEnabled = false;
			else
				LimitMinEnabled = true;

			LimitMax = (short) Calculations.GetValueHfv2(0, 6, tempList.GetRange(18, 4).ToArray());
			if (LimitMax >= 100)
				LimitMaxEnabled = false;
			else
				LimitMaxEnabled = true;

			// Same compress-band derivation as in InitializeBlockContents.
			var tempByteArray = tempList.GetRange(20, 2).ToArray();
			int iTemp332 = (tempByteArray[(0)]*256) + tempByteArray[(1)];
			var rawMin = GetRawValues(10);
			var min332Array = new[] {rawMin[(0)], rawMin[(1)], (byte) 0xFF, (byte) 0xFF};
			int preCalcMax332 = ((min332Array[(0)]*256) + min332Array[(1)]) + iTemp332;
			var max332Array = new[] {(byte) ((preCalcMax332 & 0xFF00) >> 8), (byte) (preCalcMax332 & 0xFF), (byte) 0xFF, (byte) 0xFF};
			CompressSpan = (int) Math.Abs(
				Math.Round(Calculations.GetValueHfv2(0, 6, max332Array) -
						   Calculations.GetValueHfv2(0, 6, min332Array)));

			TemperatureEnable = (tempList[25] & 0x02) != 0;
			SampleTime = BCD.ArrayToTimeSpan(tempList.GetRange(27, 3).ToArray());

			// The absolute min/max section is not parsed on this path, so MinHumidValue and
			// MaxHumidValue remain null.
			SensorType = _readArray[127];
		}

		private void InitializeBlockContents(byte[] _readArray)
		{
			// The length check runs before any indexing, so a wrong-sized array fails here with a
			// trace of its length.
			if (_readArray.Length != 128)
			{
				Tracer.WriteLine(string.Format("Initialize array wrong length: {0}", _readArray.Length));
				throw new IndexOutOfRangeException("TELID322_Parameters byte array length");
			}

			Tracer.WriteLine(string.Format("First Bytes: {0:X}, {1:X}, {2:X}. Expected 00 06 06", _readArray[0], _readArray[1], _readArray[2]));
			// Header bytes 0 to 2 must read 00 06 06; each mismatch throws the same generic
			// Exception, so callers cannot tell which byte differed.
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

			// Copied into a List only for GetRange slicing; the input array itself is not written
			// to.
			var tempList = new List<byte>();
			tempList.AddRange(_readArray);

			// Decoded from four bytes starting at 16, so the range overlaps the bytes read next
			// for LimitMax. A result of 0 or less marks the low limit as disabled.
			LimitMin = (short) Calculations.GetValueHfv2(0, 6, tempList.GetRange(16, 4).ToArray());
			if (LimitMin <= 0)
				LimitMinEnabled = false;
			else
				LimitMinEnabled = true;

			// Likewise, a decoded maximum of 100 or more marks the high limit as disabled.
			LimitMax = (short) Calculations.GetValueHfv2(0, 6, tempList.GetRange(18, 4).ToArray());
			if (LimitMax >= 100)
				LimitMaxEnabled = false;
			else
				LimitMaxEnabled = true;

			// Bytes 20 and 21 hold a big-endian raw offset. Adding it to the raw value for 10 %
			// gives a raw maximum, and both values are decoded and subtracted. Example: offset
			// 2620 plus raw 10 % (0x20C4 = 8388) gives 11008 (0x2B00); the rounded absolute
			// difference of the two decoded values becomes CompressSpan.
			var tempByteArray = tempList.GetRange(20, 2).ToArray();
			int iTemp332 = (tempByteArray[(0)]*256) + tempByteArray[(1)];
			var rawMin = GetRawValues(10);
			var min332Array = new[] { rawMin[(0)], rawMin[(1)], (byte)0xFF, (byte)0xFF };
			int preCalcMax332 = ((min332Array[(0)] * 256) + min332Array[(1)]) + iTemp332;
			var max332Array = new[] { (byte)((preCalcMax332 & 0xFF00) >> 8), (byte)(preCalcMax332 & 0xFF), (byte)0xFF, (byte)0xFF };
			CompressSpan = (int)Math.Abs(Math.Round(Calculations.GetValueHfv2(0, 6, max332Array) - Calculations.GetValueHfv2(0, 6, min332Array)));

			// Only bit 0x02 of byte 25 is tested; ToArray writes 0x03 or 0x01 there, so the flag
			// round-trips.
			TemperatureEnable = (tempList[25] & 0x02) != 0;
			// Three BCD bytes from offset 27, the same position ToArray writes them to.
			SampleTime = BCD.ArrayToTimeSpan(tempList.GetRange(27, 3).ToArray());

			// Absolute minimum: a 7-byte BCD timestamp at 96 converted to local time, a type byte
			// at 104 and six value bytes at 106. Any exception is swallowed, leaving MinHumidValue
			// null.
			try
			{
				// Type 6 yields one channel 0 value; any other type yields channel 0 and channel 1
				// values decoded from the same six bytes, each with its own unit.
				if (tempList[104] == 6)
				{
					MinHumidValue = new TELIDValue(0, BCD.ArrayToDateTime(tempList.GetRange(96, 7).ToArray()).ToLocalTime(),
									new Value(Calculations.GetValueHfv2(0, tempList[104], tempList.GetRange(106, 6).ToArray()), Calculations.GetUnit(0, tempList[104])));
				}
				else
				{
					MinHumidValue = new TELIDValue(0, BCD.ArrayToDateTime(tempList.GetRange(96, 7).ToArray()).ToLocalTime(),
									new Value(Calculations.GetValueHfv2(0, tempList[104], tempList.GetRange(106, 6).ToArray()), Calculations.GetUnit(0, tempList[104])),
									new Value(Calculations.GetValueHfv2(1, tempList[104], tempList.GetRange(106, 6).ToArray()), Calculations.GetUnit(1, tempList[104])));
				}
			}
			catch
			{ }
				
			// Same layout shifted by 16: timestamp at 112, type byte at 120, value bytes at 122.
			try
			{
				if (tempList[120] == 6)
				{
					MaxHumidValue = new TELIDValue(0, BCD.ArrayToDateTime(tempList.GetRange(112, 7).ToArray()).ToLocalTime(),
									new Value(Calculations.GetValueHfv2(0, tempList[120], tempList.GetRange(122, 6).ToArray()), Calculations.GetUnit(0, tempList[120])));
				}
				else
				{
					MaxHumidValue = new TELIDValue(0, BCD.ArrayToDateTime(tempList.GetRange(112, 7).ToArray()).ToLocalTime(),
									new Value(Calculations.GetValueHfv2(0, tempList[120], tempList.GetRange(122, 6).ToArray()), Calculations.GetUnit(0, tempList[120])),
									new Value(Calculations.GetValueHfv2(1, tempList[120], tempList.GetRange(122, 6).ToArray()), Calculations.GetUnit(1, tempList[120])));
				}
			}
			catch
			{ }

			SensorType = _readArray[127];
		}


		/// <summary>
		/// Updates this TELID332Parameters class with new contents.
		/// </summary>
		/// <param name="_sampleTimeHours">New sample time hours.</param>
		/// <param name="_sampleTimeMinutes">New sample time minutes.</param>
		/// <param name="_sampleTimeSeconds">New sample time seconds.</param>
		/// <param name="_tempEnable">New T.Enable.</param>
		/// <param name="_humidLimitMin">New H. LO</param>
		/// <param name="_humidLimitMinEnabled">New H. LO enabled</param>
		/// <param name="_humidLimitMax">New H. HI.</param>
		/// <param name="_humidLimitMaxEnabled">New H. HI enabled.</param>
		/// <param name="_compressModeBand">New Compress band.</param>
		public void SetNewParameters(int _sampleTimeHours, int _sampleTimeMinutes, int _sampleTimeSeconds,
				bool _tempEnable, short _humidLimitMin, bool _humidLimitMinEnabled, short _humidLimitMax,
				bool _humidLimitMaxEnabled, int _compressModeBand)
		{
			// Only the editable settings change; SensorType and the absolute readings keep the
			// values read from the block.
			SampleTime = new TimeSpan(_sampleTimeHours, _sampleTimeMinutes, _sampleTimeSeconds);
			TemperatureEnable = _tempEnable;

			LimitMin = _humidLimitMin;
			LimitMinEnabled = _humidLimitMinEnabled;

			LimitMax = _humidLimitMax;
			LimitMaxEnabled = _humidLimitMaxEnabled;

			CompressSpan = _compressModeBand;
		}

		/// <summary>
		/// Builds a new 128-byte block purely from the properties, so SensorType and the absolute
		/// readings are not written back.
		/// </summary>
		public byte[] ToArray()
		{
			// The header written is 00 02 03, while the reading constructor checks for 00 06 06.
			var tempList = new List<byte>
							   {
								   0x00, 0x02, 0x03
							   };

			for (int i = 3; i <= 15; i++)
			{
				tempList.Add(0x00);
			}

			// Enabled limits are stored as raw pairs from GetRawValues and disabled ones as fixed
			// raw pairs, at bytes 16–17 (min) and 18–19 (max).
			if (LimitMinEnabled)
			{
				tempList.AddRange(GetRawValues(LimitMin));
			}
			else
			{
				tempList.Add(0x0c);
				tempList.Add(0x48);
			}

			if (LimitMaxEnabled)
			{
				tempList.AddRange(GetRawValues(LimitMax));
			}
			else
			{
				tempList.Add(0xD9);
				tempList.Add(0x14);
			}

			// Stores the band as raw(10 + CompressSpan) minus raw(10). Example: CompressSpan 5
			// gives 0x2B00 − 0x20C4 = 11008 − 8388 = 2620, written as 0x0A 0x3C at bytes 20 and
			// 21.
			var rawMin = GetRawValues(10);
			var rawMax = GetRawValues(10 + CompressSpan);
			int temp332 = ((rawMax[(0)] * 256) + rawMax[(1)]) - ((rawMin[(0)] * 256) + rawMin[(1)]);
			// The offset must fit a signed 16-bit value, otherwise ArgumentException is thrown
			// before anything is returned.
			if (temp332 > Int16.MaxValue || temp332 < Int16.MinValue)
			{
				throw new ArgumentException("CompressSpan is too big");
			}

			tempList.Add((byte)((temp332 & 0xFF00) >> 8));
			tempList.Add((byte)(temp332 & 0x00FF));

			// Bytes 22 to 24 are zero, then byte 25 holds 0x03 when temperature logging is on and
			// 0x01 when it is off; the reader tests bit 0x02.
			for (int i = 22; i <= 24; i++)
			{
				tempList.Add(0x00);
			}

			if (TemperatureEnable)
			{
				tempList.Add(0x03);
			}
			else
			{
				tempList.Add(0x01);
			}

			// Byte 26 is zero so the BCD sample time starts at offset 27, where the reader expects
			// it.
			tempList.Add(0x00);

			tempList.AddRange(BCD.TimeSpanToArray(SampleTime));

			// Zero padding up to 128 bytes also fills byte 127, which the reader takes as
			// SensorType.
			while (tempList.Count < 128)
			{
				tempList.Add(0x00);
			}

			Tracer.WriteLine("TELID 322 Sensor parameters ToArray");
			return tempList.ToArray();
		}

		/// <summary>
		/// Writes out the sensor configuration as a comma delimited string.
		/// </summary>
		/// <returns>Comma delimited string.</returns>
		public string ToCSVString(string _listSeparator)
		{
			string returnString = "";

			returnString += StringHelper.GetCsvFieldText(sTempEnable, _listSeparator) + _listSeparator;
			if (TemperatureEnable)
			{
				returnString += StringHelper.GetCsvFieldText(sTempEnableYes, _listSeparator) + _listSeparator + Environment.NewLine;
			}
			else
			{
				returnString += StringHelper.GetCsvFieldText(sTempEnableNo, _listSeparator) + _listSeparator + Environment.NewLine;
			}

			// Limit rows appear only for enabled limits, and the max row comes before the min row.
			if (LimitMaxEnabled)
			{
				returnString += StringHelper.GetCsvFieldText(string.Format(sLimitMax, Calculations.GetTempUnitString()),
					_listSeparator) + _listSeparator;
				returnString += StringHelper.GetCsvFieldText(string.Format("{0}", LimitMax), _listSeparator) + Environment.NewLine;
			}

			if (LimitMinEnabled)
			{
				returnString += StringHelper.GetCsvFieldText(string.Format(sLimitMin, Calculations.GetTempUnitString()),
					_listSeparator) + _listSeparator;
				returnString += StringHelper.GetCsvFieldText(string.Format("{0}", LimitMin), _listSeparator) + Environment.NewLine;
			}

			returnString += StringHelper.GetCsvFieldText(sCompressBand,
				_listSeparator) + _listSeparator;
			returnString += StringHelper.GetCsvFieldText(string.Format("±{0}", CompressSpan), _listSeparator) + Environment.NewLine;

			returnString += StringHelper.GetCsvFieldText(sSampleTime, _listSeparator) + _listSeparator;
			returnString += StringHelper.GetCsvFieldText(string.Format("{0}", SampleTime), _listSeparator) +
			                 Environment.NewLine;

			// An absolute row is written only when decoding succeeded and the timestamp year
			// passes the threshold in the condition. It holds the label, the time as yyyy-MM-dd
			// HH:mm:ss, then one or two "value unit" fields in the current culture.
			if (MinHumidValue != null && MinHumidValue.LogTime.Year > 2016)
			{
				returnString += StringHelper.GetCsvFieldText(sAbsoluteMin, _listSeparator) + _listSeparator;

				if (MinHumidValue.Values.Count > 1)
				{
					returnString += StringHelper.GetCsvFieldText(MinHumidValue.LogTime.ToString("yyyy-MM-dd HH:mm:ss"), _listSeparator) + _listSeparator;
					returnString +=
					StringHelper.GetCsvFieldText(
						string.Format(CultureInfo.CurrentCulture, "{0} {1}", MinHumidValue.Values[0].value, MinHumidValue.Values[0].unit), _listSeparator) + _listSeparator;
					returnString +=
						StringHelper.GetCsvFieldText(
							string.Format(CultureInfo.CurrentCulture, "{0} {1}", MinHumidValue.Values[1].value, MinHumidValue.Values[1].unit), _listSeparator) +
						Environment.NewLine;
				}
				else
				{
					returnString += StringHelper.GetCsvFieldText(MinHumidValue.LogTime.ToString("yyyy-MM-dd HH:mm:ss"), _listSeparator) + _listSeparator;
					returnString +=
						StringHelper.GetCsvFieldText(
							string.Format(CultureInfo.CurrentCulture, "{0} {1}", MinHumidValue.Values[0].value, MinHumidValue.Values[0].unit), _listSeparator) +
						Environment.NewLine;
				}
			}

			if (MaxHumidValue != null && MaxHumidValue.LogTime.Year > 2016)
			{
				returnString += StringHelper.GetCsvFieldText(sAbsoluteMax, _listSeparator) + _listSeparator;
				if (MaxHumidValue.Values.Count > 1)
				{
					returnString += StringHelper.GetCsvFieldText(MaxHumidValue.LogTime.ToString("yyyy-MM-dd HH:mm:ss"), _listSeparator) + _listSeparator;
					returnString +=
					StringHelper.GetCsvFieldText(
						string.Format(CultureInfo.CurrentCulture, "{0} {1}", MaxHumidValue.Values[0].value, MaxHumidValue.Values[0].unit), _listSeparator) + _listSeparator;
					returnString +=
						StringHelper.GetCsvFieldText(
							string.Format(CultureInfo.CurrentCulture, "{0} {1}", MaxHumidValue.Values[1].value, MaxHumidValue.Values[1].unit), _listSeparator) +
						Environment.NewLine;
				}
				else
				{
					returnString += StringHelper.GetCsvFieldText(MaxHumidValue.LogTime.ToString("yyyy-MM-dd HH:mm:ss"), _listSeparator) + _listSeparator;
					returnString +=
						StringHelper.GetCsvFieldText(
							string.Format(CultureInfo.CurrentCulture, "{0} {1}", MaxHumidValue.Values[0].value, MaxHumidValue.Values[0].unit), _listSeparator) +
						Environment.NewLine;
				}
			}

			Tracer.WriteLine("TELID 332 Sensor parameters toCSVString");
			return returnString;
		}

		/// <summary>
		/// Writes out a string showing the sensor configuration parameters.
		/// </summary>
		/// <returns>String ready for display.</returns>
		public override string ToString()
		{
			// Same content and order as ToCSVString, as "label: value" lines. An absolute reading
			// puts the timestamp and first value on one line and any second value on its own line.
			string returnString = "";

			returnString += sTempEnable + ": ";
			if (TemperatureEnable)
			{
				returnString += sTempEnableYes + Environment.NewLine;
			}
			else
			{
				returnString += sTempEnableNo + Environment.NewLine;
			}

			if (LimitMaxEnabled)
			{
				returnString += string.Format(sLimitMax, Calculations.GetTempUnitString()) + ": ";
				returnString += string.Format("{0}", LimitMax) + Environment.NewLine;
			}

			if (LimitMinEnabled)
			{
				returnString += string.Format(sLimitMin, Calculations.GetTempUnitString()) + ": ";
				returnString += string.Format("{0}", LimitMin) + Environment.NewLine;
			}

			returnString += sCompressBand + ": ";
			returnString += string.Format("±{0}", CompressSpan) + Environment.NewLine;

			returnString += sSampleTime + ": ";
			returnString += string.Format("{0}", SampleTime) + Environment.NewLine;

			if (MinHumidValue != null && MinHumidValue.LogTime.Year > 2016)
			{
				returnString += sAbsoluteMin + ": ";
				returnString += string.Format("{0} ", MinHumidValue.LogTime.ToString("yyyy-MM-dd HH:mm:ss"));
				returnString +=
					string.Format(CultureInfo.CurrentCulture, "{0} {1}", MinHumidValue.Values[0].value, MinHumidValue.Values[0].unit) + Environment.NewLine;
				if (MinHumidValue.Values.Count > 1)
				{
					returnString +=
						string.Format(CultureInfo.CurrentCulture, "{0} {1}", MinHumidValue.Values[1].value, MinHumidValue.Values[1].unit) +
						Environment.NewLine;
				}
			}

			if (MaxHumidValue != null && MaxHumidValue.LogTime.Year > 2016)
			{
				returnString += sAbsoluteMax + ": ";
				returnString += string.Format("{0} ", MaxHumidValue.LogTime.ToString("yyyy-MM-dd HH:mm:ss"));
				returnString +=
					string.Format(CultureInfo.CurrentCulture, "{0} {1}", MaxHumidValue.Values[0].value, MaxHumidValue.Values[0].unit) + Environment.NewLine;
				if (MaxHumidValue.Values.Count > 1)
				{
					returnString +=
						string.Format(CultureInfo.CurrentCulture, "{0} {1}", MaxHumidValue.Values[1].value, MaxHumidValue.Values[1].unit) +
						Environment.NewLine;
				}
			}

			Tracer.WriteLine("TELID 332 Sensor parameters ToString");
			return returnString;
		}


		/// <summary>
		/// Converts a humidity percentage to two big-endian raw bytes with raw = (H + 6) × 65536 /
		/// 125, truncated. Example: 10 % gives 16 × 65536 / 125 = 8388.6, truncated to 8388 =
		/// 0x20C4.
		/// </summary>
		private byte[] GetRawValues(double _humidity)
		{
			var rawValue = new byte[2];
			// H.RAW	=	( Value H% + 6% ) x 2 16 / 125
			int iTemp332 = (int) ((_humidity + 6)*Math.Pow(2.0, 16.0)/125);
			rawValue[(0)] = (byte) ((iTemp332 & 0xFF00) >> 8);
			// Masking with 0xFC clears the two lowest bits of the low byte; 15 % gives 11010 =
			// 0x2B02, stored as 0x2B 0x00.
			rawValue[(1)] = (byte) (iTemp332 & 0x00FC);
			return rawValue;
		}
	}
}
