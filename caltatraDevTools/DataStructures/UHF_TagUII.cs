/*
 * Parses a UHF tag's identifier read into a 2-byte PC word, optional XPC words and the remaining
 * bytes as the UII. PC bit flags decide how the UII is handled. An EPC is decoded as ASCII. A UID
 * is decoded with 6-bit ASCII and checked through the ISO15459 UID classes. The static decoders
 * split a reader's answer into several tags, optionally with antenna numbers and RSSI values, and
 * build one instance for each length-prefixed entry.
 */
using caltatra.DevTools.Converter;
using caltatra.DevTools.DataStructures.ISO15459;
using System;
using System.Collections.Generic;
using System.Linq;

namespace caltatra.DevTools.DataStructures
{
	public class UHF_TagUII
	{
		public byte[] PC;
		public byte[] XPC_W1;
		public byte[] XPC_W2;
		public byte[] UII;

		/// <summary>
		/// The UII starts at index 2, 4 or 6. If PC[0] has bit 0x02 set and XPC_W1[0] has bit 0x80
		/// set, it starts at index 6. Fewer bytes than the chosen words need throws; exactly enough
		/// leaves an empty UII.
		/// </summary>
		public UHF_TagUII(byte[] _data)
		{
			if (_data.Length < 2)
			{
				throw new Exception("Not enough bytes!");
			}

			int startIndex = 2;
			PC = new byte[2];
			for (int i = 0; i < PC.Length; i++) { PC[i] = _data[i]; }
			if ((PC[0] & 0x02) != 0) // -> XPC there are 2 or 4 more bytes!
			{
				if (_data.Length < 4)
				{
					throw new Exception("Not enough bytes!");
				}
				XPC_W1 = new byte[2];
				for (int i = 0; i < XPC_W1.Length; i++) { XPC_W1[i] = _data[i + 2]; }
				startIndex += 2;

				if ((XPC_W1[0] & 0x80) != 0) // extension by 2 more bytes?
				{
					if (_data.Length < 6)
					{
						throw new Exception("Not enough bytes!");
					}
					XPC_W2 = new byte[2];
					for (int i = 0; i < XPC_W2.Length; i++) { XPC_W2[i] = _data[i + 4]; }
					startIndex += 2;
				}
			}
			var list = new List<byte>();
			list.AddRange(_data);
			list.RemoveRange(0, startIndex);
			UII = list.ToArray();
		}

		/// <summary>
		/// Bit 0x01 of the first PC byte selects UID; any other value is treated as EPC.
		/// </summary>
		public bool IsUID
		{
			get
			{
				return (PC[0] & 0x01) != 0;
			}
		}

		public bool IsEPC
		{
			get
			{
				return !IsUID;
			}
		}

		public byte[] GetUIIBytes()
		{
			return UII;
		}

		public string GetStringHEX()
		{
			if (UII.Length == 0)
			{
				return "<empty code>";
			}
			return HEXString.FromByteArray(UII, " ");
		}

		/// <summary>
		/// if it is EPC -> ASCII conversion
		/// if it is UID -> 6 bit ASCII conversion
		/// </summary>
		public string GetASCII()
		{
			if (UII.Length == 0)
			{
				return "";
			}
			if (IsEPC)
			{
				return ASCII.FromByteArray(UII);
			}
			else
			{
				return ASCII_6bit.ToASCIIString(UII,0);
			}
		}

		/// <summary>
		/// For a UID the second PC byte is returned whole as the AFI; an EPC returns 0.
		/// </summary>
		public byte GetAFI()
		{
			if (IsUID)
			{
				return PC[1];
			}
			return 0;
		}

		/// <summary>
		/// For an EPC this is bits 1 to 7 of the second PC byte shifted down, so 0x0B gives 5 (and
		/// IsEpcHazMat gives true from bit 0). A UID gives 0.
		/// </summary>
		public byte GetEPCAttributeBits()
		{
			if (IsUID == false)
			{
				return (byte)((PC[1]&0xFE)>>1);
			}
			return 0;
		}

		public bool IsEpcHazMat()
		{
			if (IsUID == false)
			{
				if ((PC[1] & 0x01) != 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Builds the UID from the GetASCII text; any exception while building or checking it
		/// yields false.
		/// </summary>
		public bool IsQC_UID
		{
			get
			{
				try
				{
					if (IsUID)
					{
						// validate
						var uid = new UID(GetASCII());
						if (uid.IssuingAgencyCode == "QC")
						{
							return true;
						}
					}
				}
				catch
				{
				}
				return false;
			}

		}

		/// <summary>
		/// Requires the QC agency code and company data starting with a fixed prefix; exceptions
		/// yield false.
		/// </summary>
		public bool IsLorrevexUID
		{
			get
			{
				try
				{
					if (IsUID)
					{
						// validate
						var uid = new UID(GetASCII());
						if (uid.IssuingAgencyCode == "QC")
						{
							if (uid.CompanyData.StartsWith("MICS"))
							{
								return true;
							}
						}
					}
				}
				catch
				{
				}
				return false;
			}
		}

		/// <summary>
		/// Builds from the raw UII bytes, whereas the checks above build from the GetASCII text. A
		/// failure gives null.
		/// </summary>
		public UID Get_UID()
		{
			if (IsUID)
			{
				try
				{
					return new UID(UII);
				}
				catch
				{

				}
			}
			return null;
		}

		public UID_QC Get_UID_QC()
		{
			if (this.IsQC_UID)
			{
				try
				{
					return new UID_QC(UII);
				}
				catch
				{

				}
			}
			return null;
		}

		/// <summary>
		/// Unlike the other getters, an exception from the UID_QCMICS constructor is not caught
		/// here.
		/// </summary>
		public UID_QCMICS Get_UID_QCMICS()
		{
			if (IsLorrevexUID)
			{
				return new UID_QCMICS(UII);
			}
			return null;
		}

		/// <summary>
		/// Tries the most specific UID form first, then the generic UID. It falls back to the hex
		/// string for EPC tags or when every UID attempt fails.
		/// </summary>
		public string GetDefaultTextRepresentation()
		{
			if (IsUID)
			{
				try
				{
					if (IsLorrevexUID)
					{
						var uid = Get_UID_QCMICS();
						if (uid != null)
						{
							return uid.UIDString;
						}
					}
					else if (IsQC_UID)
					{
						var uid = Get_UID_QC();
						if (uid != null)
						{
							return uid.UIDString;
						}
					}
				}
				catch
				{
				}
				try
				{
					var uid = Get_UID();
					if (uid != null)
					{
						return uid.UIDString;
					}
				}
				catch
				{
				}
			}
			return this.GetStringHEX();
		}

		/// <summary>
		/// WITHOUT particular ANTENNA numbers!
		/// </summary>
		public static UHF_TagUII[] DecodeFromReadEPC(byte[] _readEpcAnswerData, bool _withAntByte, out double[] _rssiValues)
		{
			if (_readEpcAnswerData == null)
			{
				throw new ArgumentNullException("_readEpcAnswerData is NULL");
			}
			int[] antNumbers;
			// Delegates to the antenna-aware decoder and discards the antenna numbers.
			if (_withAntByte)
			{
				return DecodeFromReadEPC_GetAntNums(_readEpcAnswerData, out antNumbers, out _rssiValues);
			}
			var ret = new List<UHF_TagUII>();
			var rssi = new List<double>();
			var byteLeft = new List<byte>();
			// The first byte is the tag count. It only decides whether parsing starts; after that,
			// entries are read until the bytes run out.
			byte numTags = _readEpcAnswerData[0];
			if (numTags > 0)
			{
				byteLeft.AddRange(_readEpcAnswerData);
				byteLeft.RemoveAt(0);
				while (byteLeft.Count > 0)
				{
					var cnt = byteLeft[0];
					byteLeft.RemoveAt(0);
					// An odd length byte means 3 RSSI bytes come before the tag bytes and are
					// counted in the length: 17 gives 3 RSSI bytes and 14 tag bytes.
					if ((cnt % 2) != 0)
					{
						// 16bit RSSI exists
						if (byteLeft[0] != 0x00)
						{
							throw new ArgumentException("RSSI format is wrong");
						}
						// The sign comes from bit 0x80. Bytes 00 FF 9C give 32668 - 32768 = -100,
						// stored as -10.0.
						int rssiInt = (byteLeft[1] & 0x7F) * 256 + byteLeft[2];
						if ((byteLeft[1] & 0x80) != 0)
						{
							rssiInt = rssiInt - 0x8000;
						}
						rssi.Add((double)(rssiInt) / 10);
						byteLeft.RemoveRange(0, 3);
						cnt -= 3;
					}
					{
						// A length larger than the remaining bytes makes GetRange throw out of
						// this method.
						ret.Add(new UHF_TagUII(byteLeft.GetRange(0, cnt).ToArray()));
						byteLeft.RemoveRange(0, cnt);
					}
					numTags--;
				}
			}

			// RSSI values are collected only for entries that carry them, so they line up with the
			// returned tags only when every entry has one. The result is null when no entry does.
			if (rssi.Count > 0)
			{
				_rssiValues = rssi.ToArray();
			}
			else
			{
				_rssiValues = null;
			}
			return ret.ToArray();
		}

		/// <summary>
		/// WITH particular ANTENNA numbers!
		/// </summary>
		public static UHF_TagUII[] DecodeFromReadEPC_GetAntNums(byte[] _readEpcAnswerData, out int[] _antNumbers, out double[] _rssiValues)
		{
			if (_readEpcAnswerData == null)
			{
				throw new ArgumentNullException("_readEpcAnswerData is NULL");
			}

			var ret = new List<UHF_TagUII>();
			var antNums = new List<int>();
			var rssi = new List<double>();
			var byteLeft = new List<byte>();
			// After the first byte come repeated groups of antenna number, tag count, and that
			// many length-prefixed tag entries. The first byte only decides whether parsing
			// starts.
			byte numAnts = _readEpcAnswerData[0];
			if (numAnts > 0)
			{
				byteLeft.AddRange(_readEpcAnswerData);
				byteLeft.RemoveAt(0);
				byte antNum;
				byte numTags;
				while (byteLeft.Count > 0)
				{
					antNum = byteLeft[0];
					numTags = byteLeft[1];
					byteLeft.RemoveRange(0, 2);
					{
						while (numTags > 0)
						{
							var cnt = byteLeft[0];
							byteLeft.RemoveAt(0);
							if ((cnt % 2) != 0)
							{
								// 16bit RSSI exists
								if (byteLeft[0] != 0x00)
								{
									throw new ArgumentException("RSSI format is wrong");
								}
								int rssiInt = (byteLeft[1] & 0x7F) * 256 + byteLeft[2];
								if ((byteLeft[1] & 0x80) != 0)
								{
									rssiInt = rssiInt - 0x8000;
								}
								rssi.Add((double)(rssiInt) / 10);
								byteLeft.RemoveRange(0, 3);
								cnt -= 3;
							}
							{
								ret.Add(new UHF_TagUII(byteLeft.GetRange(0, cnt).ToArray()));
								byteLeft.RemoveRange(0, cnt);
								// Antenna numbers stay parallel to the returned tags, one per tag.
								antNums.Add(antNum);
							}
							numTags--;
						}
					}
				}
			}

			_antNumbers = antNums.ToArray();
			if (rssi.Count > 0)
			{
				_rssiValues = rssi.ToArray();
			}
			else
			{
				_rssiValues = null;
			}
			return ret.ToArray();
		}
	}
}
