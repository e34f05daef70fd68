/*
 * Holds one UDP message as the text fields of a semicolon-separated record and converts between
 * that record and typed values. Constructors fill the string fields from addresses, ports and a
 * data string. ToPacketString and GetLogString join the fields back into a record, while
 * FromPacketString and FromByteArray split received text into messages, one record per
 * carriage-return-terminated line. The typed properties parse the stored strings on every read, so
 * a bad field only shows up when it is read. The nested v4ProtAnswer decodes the hex data field
 * into framed protocol bytes for logging.
 */
using caltatra.DevTools.Converter;
using System;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace caltatra.DevTools.DataStructures
{
	/// <summary>
	/// reicevedStr: max. 85 Bytes
	/// 
	///     12 bytes receiver IP address
	///  +  1 byte  ;
	///  + 12 bytes sent IP address
	///  +  1 byte  ;
	///  +  5 bytes port
	///  +  1 byte  ;
	///  +  5 bytes port
	///  +  1 byte  ;
	///  +  2 bytes  CMD_ASCII
	///  +  1 byte  ;
	///  +  5 bytes Packet length
	///  +  1 byte  ;
	///  +  x bytes data
	///  +  1 byte  ;
	///  + 23 bytes timestamp
	/// </summary>
	public class LorrevexUdpMessage
	{
		#region Members
		/// <summary>
		/// Raw text the message was parsed from; it is set only by FromPacketString and read only
		/// by the Timestamp diagnostics.
		/// </summary>
		private string m_ReicevedString;
		public string ReceiverAddress;
		public string SenderAddress;
		public string SenderPortStr;
		public string ReceiverPortStr;
		public string CmdStr;
		public string PacketLengthStr;
		public string UDP_DataStr;
		public string TimestampStr;
		/// <summary>
		/// Receives the fields after the eighth one in a parsed record; it stays null when the
		/// record has exactly eight fields.
		/// </summary>
		public string[] AdditionalsStr = null;
		#endregion

		#region Properties

		/// <summary>
		/// returns timestamp saved record,
		/// corresponding to time of creation.
		/// </summary>
		public DateTime Timestamp
		{
			get
			{
				var dateVal = Record.FromRecordTimeStr(TimestampStr);
				// When the parsed year is below 11, the raw record and the parsed value are
				// logged, but the value is still returned.
				if (dateVal.Year < 11)
				{
					Tracer.WriteLine("Wrong date!?!");
					Tracer.WriteLine(m_ReicevedString);
					Tracer.WriteLine(dateVal.ToString());
				}
				return dateVal;
			}
		}
		/// <summary>
		/// returns the sender address and port as IPEndPoint.
		/// </summary>
		public IPEndPoint Sender
		{
			get
			{
				// Parses on every read; IPAddress.Parse and int.Parse throw on a malformed address
				// or port string.
				return new IPEndPoint(IPAddress.Parse(SenderAddress), SenderPort);
				
			}
		}
		public int SenderPort
		{
			get
			{
				return int.Parse(SenderPortStr);
			}
		}


		/// <summary>
		/// returns the receiver address and port as IPEndPoint.
		/// </summary>
		public IPEndPoint Receiver
		{
			get
			{
				return new IPEndPoint(IPAddress.Parse(ReceiverAddress), ReceiverPort);

			}
		}
		public int ReceiverPort
		{
			get
			{
				return int.Parse(ReceiverPortStr);
			}
		}
		public uint PacketLength
		{
			get
			{
				return uint.Parse(PacketLengthStr);
			}
		}

		#endregion

		#region Constructors
		public LorrevexUdpMessage() { }

		/// <summary>
		/// The remote address becomes the receiver and the local address the sender.
		/// PacketLengthStr counts the characters of _data, so a hex string "0A1B" gives 4.
		/// </summary>
		public LorrevexUdpMessage(string _remoteAddress, string _localAddress, 
			int _portLocal, int _portRemote, string _cmd, string _data, DateTime _time)
		{
			ReceiverAddress = _remoteAddress;
			SenderAddress = _localAddress;
			SenderPortStr = _portLocal.ToString();
			ReceiverPortStr = _portRemote.ToString();
			CmdStr = _cmd;
			PacketLengthStr = _data.Length.ToString();
			UDP_DataStr = _data;
			TimestampStr = Record.ToRecordTimeStr(_time);
		}

		public LorrevexUdpMessage(IPAddress _remoteAddress, IPAddress _localAddress,
			int _portLocal, int _portRemote, string _cmd, string _data, DateTime _time)
		{
			ReceiverAddress = _remoteAddress.ToString();
			SenderAddress = _localAddress.ToString();
			SenderPortStr = _portLocal.ToString();
			ReceiverPortStr = _portRemote.ToString();
			CmdStr = _cmd;
			PacketLengthStr = _data.Length.ToString();
			UDP_DataStr = _data;
			TimestampStr = Record.ToRecordTimeStr(_time);
		}

		/// <summary>
		/// Leaves CmdStr empty and stamps the current local time instead of taking a time argument.
		/// </summary>
		public LorrevexUdpMessage(IPEndPoint _receiver, IPEndPoint _sender, string _data)
		{
			ReceiverAddress = _receiver.Address.ToString();
			SenderAddress = _sender.Address.ToString();
			SenderPortStr = _sender.Port.ToString();
			ReceiverPortStr = _receiver.Port.ToString();
			CmdStr = string.Empty;
			PacketLengthStr = _data.Length.ToString();
			UDP_DataStr = _data;
			TimestampStr = Record.ToRecordTimeStr(DateTime.Now);

		}
		#endregion

		#region Public Methodes

		/// <summary>
		/// Produces the record without the decoded data suffix, in the same field order that
		/// FromPacketString reads back.
		/// </summary>
		public string ToPacketString()
		{
			//192.168.040.137;192.168.040.217;01029;20301;CC;14;011B8801FF0E0808F9;2013-05-30T13:18:04:875
			return GetLogString(false);
		}

		/// <summary>
		/// Use _appendDataConvertedToString = false for packeg
		/// send to reader!
		/// </summary>
		public string GetLogString(bool _appendDataConvertedToString)
		{
			string ret = string.Empty;
			try
			{
				// Ports and length are written through their int and uint properties, so a stored
				// port "01029" is written as "1029". A parse failure falls to the outer catch and
				// yields an empty string.
				if (UDP_DataStr != null && UDP_DataStr.Length >= 0)
				{
					//192.168.0.38;192.168.0.126;01029;20301;CC;14;011B8801FF0E0807F9;2013-05-30T13:18:04:875"
					ret = ReceiverAddress + ";" +
								SenderAddress + ";" +
								SenderPort.ToString() + ";" +
								ReceiverPort.ToString() + ";" +
								CmdStr + ";" +
								PacketLength.ToString() + ";" +
								UDP_DataStr + ";" +
								TimestampStr;
					// The suffix begins with CR LF; if this text were passed to FromPacketString,
					// the text after the CR would become an additional field.
					if (_appendDataConvertedToString)
					{
						try
						{
							List<byte> arr = new List<byte>();
							// The data field is hex text. v4ProtAnswer removes the first 8 bytes
							// from the list it is given, so a fresh list is built here.
							arr.AddRange(HEXString.ToByteArray(UDP_DataStr));
							v4ProtAnswer ans = new v4ProtAnswer(arr);
							if (ans.Data != null)
							{
								var trial = ASCII.FromByteArray(ans.Data);
								// Payload text starting with '@' is shown as text; any other
								// payload is shown as hex.
								if (trial.StartsWith("@"))
								{
									ret += string.Format("\r\nData: {0}", trial);
								}
								else
								{
									ret += string.Format("\r\nData: {0}", HEXString.FromByteArray(ans.Data));
								}

							}
						}
						catch
						{
							Tracer.WriteLine("LorrevexUdpMessage.GetLogString: Error converting v4ProtAnswer");
						}
					}
				}
				return ret;
			}
			catch (Exception ex)
			{
				Tracer.WriteLine(string.Format("LorrevexUdpMessage.GetLogString-> Convert UDP Format Exception: {0}", ex.Message));
				return string.Empty;
			}
		}

		/// <summary>
		/// Ports are read through int.Parse here too, so a bad port string makes ToString throw.
		/// </summary>
		public override string ToString()
		{
			var ret = string.Empty;
			ret += string.Format("ReceiverAddress: {0}\n", ReceiverAddress);
			ret += string.Format("SenderAddress: {0}\n", SenderAddress);
			ret += string.Format("SenderPort: {0}\n", SenderPort);
			ret += string.Format("ReceiverPort: {0}\n", ReceiverPort);
			ret += string.Format("CMD: {0}\n", CmdStr);
			ret += string.Format("Data: {0}\n", UDP_DataStr);
			ret += string.Format("Time: {0}\n", TimestampStr);

			return ret;
		}

		#endregion

		#region Public Static Methodes
		#region Reconver to this Object
		/// <summary>
		/// Converts a string to UDP-message Object
		/// separator ";" with port set
		/// </summary>
		public static LorrevexUdpMessage FromPacketString(string _source)
		{
			if (string.IsNullOrEmpty(_source))
			{
				return null;
			}

			var ret = new LorrevexUdpMessage();

			// CR is also a separator, so a CR inside a record produces extra fields rather than a
			// rejected record.
			char[] separator = { ';', '\r' };

			try
			{
				string[] arr = _source.TrimEnd('\r').Split(separator);
				// Fewer than eight fields is rejected. int.Parse on the length field throws for
				// non-numbers, and the catch turns that into null. The length must equal the
				// character count of the data field: 6 matches "0A1B2C".
				if (arr == null || arr.Length < 8)
				{
					return null;
				}
				//192.168.0.38;192.168.0.126;01029;20301;CC;14;011B8801FF0E0807F9;2013-05-30T13:18:04:875"
				if (int.Parse(arr[5]) != arr[6].Length)
				{
					return null;
				}
				ret.m_ReicevedString = _source;
				ret.ReceiverAddress = arr[0];
				ret.SenderAddress = arr[1];
				ret.SenderPortStr = arr[2];
				ret.ReceiverPortStr = arr[3];
				ret.CmdStr = arr[4];
				ret.PacketLengthStr = arr[5];
				ret.UDP_DataStr = arr[6];
				ret.TimestampStr = arr[7];
				// Fields beyond the eighth are copied in order into AdditionalsStr.
				if(arr.Length > 8)
				{
					ret.AdditionalsStr = new string[arr.Length - 8];
					for(int i= 0; i < ret.AdditionalsStr.Length; i++)
					{
						ret.AdditionalsStr[i] = arr[i + 8];
					}
				}
				return ret;
			}
			catch (Exception ex)
			{
				Tracer.WriteLine(string.Format("LorrevexUdpMessage.FromPacketString-> Convert UDP Format Exception: {0}", ex.Message));
				return null;
			}
		}

		/// <summary>
		/// Decodes the bytes as ASCII, drops trailing CRs and parses each CR-separated line. Lines
		/// that fail are skipped, and null is returned when no line parses.
		/// </summary>
		public static LorrevexUdpMessage[] FromByteArray(byte[] _source)
		{
			if (_source == null || _source.Length == 0)
			{
				return null;
			}

			var ret = new List<LorrevexUdpMessage>();

			try
			{
				string fullStr = Encoding.ASCII.GetString(_source, 0, _source.Length).TrimEnd('\r');
				
				string[] strings = fullStr.Split('\r');
				if (strings == null || strings.Length == 0)
				{
					return null;
				}
				foreach(string s in strings)
				{
					try
					{
						var msg = LorrevexUdpMessage.FromPacketString(s);
						if (msg != null) ret.Add(msg);
					}
					catch (Exception)
					{
						
					}
				}
				if (ret.Count > 0)
				{
					return ret.ToArray();
				}
			}
			catch (Exception ex)
			{
				Tracer.WriteLine(string.Format("LorrevexUdpMessage.FromByteArray-> Convert UDP Format Exception: {0}", ex.Message));
				return null;
			}

			return null;
		}
		#endregion
		#endregion

		#region Public Helper Classes

		/// <summary>
		/// Frame decoded from the data field: two 4-byte fields, then ASCII hex text holding SOF,
		/// sequence number, a 2-byte length, a command byte, the payload and a 2-byte CRC.
		/// </summary>
		public class v4ProtAnswer
		{
			public byte[] PCANreceiver;
			public byte[] PCANsender;

			public byte SOF;
			public byte SeqNr;
			public int  Length;
			public byte CMD_State_group;
			public byte[] Data;
			public byte[] CRC;

			public v4ProtAnswer()
			{
				PCANreceiver = new byte[4];
				PCANsender = new byte[4];
				SOF = (byte)0;
				SeqNr = (byte)0;
				Length = 0;
				CMD_State_group = (byte)0;
				Data = null;
				CRC = new byte[2];
			}

			/// <summary>
			/// Mutates _data by removing its first 8 bytes. The decoded frame needs at least 7
			/// bytes. Any exception, including the CRC check, resets the fields, leaving Data and
			/// both 4-byte fields null.
			/// </summary>
			public v4ProtAnswer(List<byte> _data) : this()
			{
				try
				{
					PCANreceiver = _data.GetRange(0, 4).ToArray();
					PCANsender = _data.GetRange(4, 4).ToArray();
					_data.RemoveRange(0, 8);
					var arrData = HEXString.ToByteArray(caltatra.DevTools.Converter.ASCII.FromByteArray(_data.ToArray()));
					var list = new List<byte>();
					list.AddRange(arrData);
					SOF = list[0];
					SeqNr = list[1];
					// Big-endian: 0x00 0x0E gives 14. The value is stored but never compared with
					// Data's length.
					Length = list[2] * 256 + list[3];
					CMD_State_group = list[4];
					// The payload is everything between the 5 header bytes and the 2 CRC bytes, so
					// a 9-byte frame gives 2 payload bytes.
					Data = list.GetRange(5, list.Count - 7).ToArray();
					
					CRC = list.GetRange(list.Count - 2, 2).ToArray();
					// The CRC runs over the whole frame including its own CRC bytes, and the
					// result must be zero for the frame to be kept.
					var crc = Checksum.GetCRC16(list.ToArray());
					if (crc[0] != 0 ||
						crc[1] != 0)
					{
						throw new ArgumentException("CRC error");
					}
				}
				catch
				{
					PCANreceiver = PCANsender = null;
					SOF = SeqNr = 0;
					Length = 0;
					Data = null;
					CRC = new byte[2];
				}
			}
		}
		#endregion
	}
}
