/*
 * Data classes describing a saved script: descriptive strings, a header with pointer entries, a
 * name block, a command list and a Base64 data string. Each block stores its bytes as hex text and
 * exposes GetBytes, which converts that text through HEXString. The composite blocks concatenate
 * their children's bytes in list order. All classes hold public fields with empty-string or zero
 * defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using caltatra.DevTools.Converter;
using System.ComponentModel;

namespace caltatra.DevTools.DataStructures
{
	public class ScriptSave
	{
		public string Name;
		public string Description;
		public string SWVersion;
		public string ScriptVersion;
		public string ScriptCreator;
		public string ScriptCreationDate;

		public ScriptSave.Header         ScriptHeader;
		public ScriptSave.ScrName        ScriptName;
		public ScriptSave.Commands       ScriptCommands;

		public int StartAddress;
		public string DataString;

		/// <summary>
		/// Sets every string to "" and creates the header and command blocks, but leaves ScriptName
		/// null.
		/// </summary>
		public ScriptSave()
		{
			Name = "";
			Description = "";
			SWVersion = "";
			ScriptVersion = "";
			ScriptCreator = "";
			ScriptCreationDate = "";
			ScriptHeader = new Header();
			ScriptCommands = new Commands();
			StartAddress = 0;
			DataString = "";
		}

		/// <summary>
		/// Decodes DataString as Base64; an empty string gives an empty array, and invalid text
		/// throws FormatException.
		/// </summary>
		public byte[] GetBytes()
		{
			return Convert.FromBase64String(DataString);
		}

		#region Nested Classes

		public class Header
		{
			public string                AddressHEX;
			public HeaderInfo            HeaderInfo;
			public List<CMDPointer>      PointerList;

			public Header()
			{
				AddressHEX    = "";
				HeaderInfo    = new HeaderInfo();
				PointerList   = new List<CMDPointer>();
			}

			/// <summary>
			/// Header info bytes come first, then each pointer's bytes in list order.
			/// </summary>
			public byte[] GetBytes()
			{
				var list = new List<byte>();
				list.AddRange(HeaderInfo.GetBytes());
				foreach (var item in PointerList)
				{
					list.AddRange(item.GetBytes());
				}

				return list.ToArray();
			}
		}

		public class HeaderInfo
		{
			public string                CRC;
			public int                   NumCMDs;
			public byte                  Version;
			public byte                  FirstPC;
			public string                BytesHEX;

			public HeaderInfo()
			{
				CRC = "";
				NumCMDs = 0;
				Version = 0;
				FirstPC = 0;
				BytesHEX = "";
			}

			public byte[] GetBytes()
			{
				return HEXString.ToByteArray(BytesHEX);
			}
		}

		public class CMDPointer
		{
			public int                   Index;
			public string                AddressHEX;
			public int                   Length;
			public string                BytesHEX;

			public CMDPointer()
			{
				Index = 0;
				AddressHEX = "";
				Length = 0;
				BytesHEX = "";
			}

			public byte[] GetBytes()
			{
				return HEXString.ToByteArray(BytesHEX);
			}
		}

		public class ScrName
		{
			public string                AddressHEX;
			public string                Name;
			public string                BytesHEX;

			public ScrName()
			{
				AddressHEX = "";
				Name = "";
				BytesHEX = "";
			}
			public ScrName(int _addr, string _name)
			{
				// Six uppercase hex digits: 0x1234 becomes "001234".
				AddressHEX = String.Format("{0:X6}", _addr);
				Name = _name;
				// The name's ASCII bytes as space-separated hex, which GetBytes converts back.
				BytesHEX = HEXString.FromByteArray(ASCII.ToByteArray(_name), " ");
			}
			public byte[] GetBytes()
			{
				return HEXString.ToByteArray(BytesHEX);
			}
		}

		public class Commands
		{
			public string                AddressHEX;
			public List<CommandInfo>     CommandList;
			public Commands()
			{
				AddressHEX  = "";
				CommandList = new List<CommandInfo>();
			}

			/// <summary>
			/// Concatenates the commands' bytes in list order.
			/// </summary>
			public byte[] GetBytes()
			{
				var list = new List<byte>();
				foreach (var item in CommandList)
				{
					list.AddRange(item.GetBytes());
				}

				return list.ToArray();
			}
		}

		public class CommandInfo
		{
			public int                    Index;
			public string                 Label;
			public string                 TypeHEX;
			public string                 BytesHEX;
			/// <summary>
			/// The default is false in both the attribute and the constructor.
			/// </summary>
			[DefaultValue(false)]
			public bool                   InputTextASCII;

			public CommandInfo()
			{
				Index = 0;
				Label = "";
				TypeHEX = "";
				BytesHEX = "";
				InputTextASCII = false;
			}

			public byte[] GetBytes()
			{
				return HEXString.ToByteArray(BytesHEX);
			}
		}
		#endregion
	}
}
