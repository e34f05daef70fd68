/*
 * Assembles an NFC tag's memory from successive block reads into a list of decoded TLVs. Callers
 * feed raw reads through AddReadSingleBlock or AddReadBytes. The first 4 bytes received become the
 * capability container (CC) block. Later bytes collect in a buffer until NFC_TLV.GetTlvList can
 * cut complete TLVs from it. StillToRead and NextBlockToRead tell the caller how much to read next
 * and from where, so reads and queries alternate. Memory control TLVs decoded so far can claim
 * bytes from each new read, and the NDEF getters interpret the finished list.
 */
using System.Collections.Generic;
using System.Linq;
using caltatra.DevTools.DataStructures.NFC.TLV_Blocks;
using caltatra.DevTools.Converter;
using caltatra.DevTools.DataStructures.NFC.CCBlocks;

namespace caltatra.DevTools.DataStructures.NFC
{
	public class NfcTlvDecoder
	{
		public CCBlock_Base CC_Block;
		/// <summary>
		/// Returns a byte count. It is 4 before the CC block arrives and 0 once the last TLV has
		/// type 0xFE. Otherwise it is 4 for an empty buffer, or the missing bytes of the partial
		/// TLV rounded up to a multiple of 4: a 20-byte TLV with 6 bytes buffered gives 14, rounded
		/// to 16.
		/// </summary>
		public int StillToRead
		{
			get
			{
				if (CC_Block == null)
				{
					return 4;
				}
				if (NfcTlvList.Count > 0 &&
					NfcTlvList.Last().T == 0xFE)
				{
					return 0;
				}
				int stillToRead;
				if (m_ReceivedBytesNotConverted.Count == 0)
				{
					stillToRead = 4;
				}
				else
				{
					stillToRead = NFC_TLV.GetTlvTotalLength(m_ReceivedBytesNotConverted.ToArray()) - m_ReceivedBytesNotConverted.Count;
					if (stillToRead > 0)
					{
						for (; stillToRead % 4 != 0; stillToRead++) ;
						return stillToRead;
					}
				}
				// Reached when the buffer is empty or the partial TLV needs no more bytes; the
				// count drops to 0 once it would reach the CC block's memory size.
				if (this.TotalTlvBytes + m_ReceivedBytesNotConverted.Count + stillToRead >= CC_Block.MemoryInBytes)
				{
					stillToRead = 0;
				}
				switch (m_NfcTagType)
				{
					case NfcTagTypes.TagType2:
						if (this.TotalTlvBytes + m_ReceivedBytesNotConverted.Count + stillToRead >= CC_Block.MemoryInBytes)
						{
							stillToRead = 0;
						}
						break;
					// Type 5 stops 4 bytes earlier than type 2.
					case NfcTagTypes.TagType5:
						if (this.TotalTlvBytes + m_ReceivedBytesNotConverted.Count + stillToRead + 4 >= CC_Block.MemoryInBytes)
						{
							stillToRead = 0;
						}
						break;
				}
				return stillToRead;
			}
		}

		/// <summary>
		/// Starts at 3 for type 2 and 0 for type 5, as set by Clear.
		/// </summary>
		public int NextBlockToRead
		{
			get
			{
				return m_LastBlockRead + 1;
			}

		}
		public int TotalTlvBytes
		{
			get
			{
				int tlvByteCnt = 0;
				foreach (var tlv in NfcTlvList)
				{
					tlvByteCnt += tlv.TotalByteLength;
				}
				return tlvByteCnt;
			}
		}
		public int TotalNumReadBytes
		{
			get
			{
				return this.TotalTlvBytes + m_ReceivedBytesNotConverted.Count;
			}
		}

        public int TotalExpectedByteLength
        {
            get
            {
                return TotalNumReadBytes + StillToRead;
            }
        }

		public List<NFC_TLV> NfcTlvList = new List<NFC_TLV>();
		/// <summary>
		/// Bytes received after the CC block that do not yet form a complete TLV.
		/// </summary>
		private List<byte> m_ReceivedBytesNotConverted = new List<byte>();
		private int m_NfcTagType;
		/// <summary>
		/// Index of the last block consumed. Type 2 advances it by bytes/4; every other type
		/// advances it by 1 per read.
		/// </summary>
		private int m_LastBlockRead;
		private int m_TagBlockLength = -1;

		public NfcTlvDecoder(int _nfcTagType)
		{
			m_NfcTagType = _nfcTagType;
			this.Clear();
		}

		/// <summary>
		/// Only types 2 and 5 reset the block counter; other types keep its current value.
		/// </summary>
		public void Clear()
		{
			this.CC_Block = null;
			this.m_ReceivedBytesNotConverted = new List<byte>();
			this.NfcTlvList.Clear();
			switch (m_NfcTagType)
			{
				case NfcTagTypes.TagType2:
					m_LastBlockRead = 2;
					break;
				case NfcTagTypes.TagType5:
					m_LastBlockRead = -1;
					break;
			}
		}



		public void AddReadSingleBlock(byte[] _byteArray)
		{
			SetBlockLength(_byteArray);
			this.AddReadBytes(_byteArray);
		}

		/// <summary>
		/// Records the block size: 4 for type 2, the size of this read for type 5.
		/// </summary>
		private void SetBlockLength(byte[] _byteArray)
		{
			switch (m_NfcTagType)
			{
				case NfcTagTypes.TagType2:
					m_TagBlockLength = 4;
					break;
				case NfcTagTypes.TagType5:
					m_TagBlockLength = _byteArray.Length;
					break;
			}
		}

		public void AddReadBytes(byte[] _byteArray)
		{
			var addByteList = new List<byte>();
			addByteList.AddRange(_byteArray);
			// The first call must carry at least 4 bytes. They are taken as the CC block and
			// removed before TLV parsing.
			if (this.CC_Block == null)
			{
				switch (m_NfcTagType)
				{
					case NfcTagTypes.TagType2:
						{
							this.CC_Block = new CCBlocks.CCblock_NfcType2(addByteList.GetRange(0, 4).ToArray());
							break;
						}
					case NfcTagTypes.TagType5:
						{
							this.CC_Block = new CCBlocks.CCblock_NfcType5(addByteList.GetRange(0, 4).ToArray());
							break;
						}
				}
				addByteList.RemoveRange(0, 4);
			}
			// Each call builds new MemoryControlTlv objects from the stored TLV bytes.
			var memControlTlvs = this.GetMemControlTLVs();
			if (memControlTlvs != null && memControlTlvs.Length > 0)
			{
				// now check if memory control TLVs fullfill
				int readByteAddr = -1;
				switch (m_NfcTagType)
				{
					case NfcTagTypes.TagType2:
						// The address comes from the block counter before it is advanced for this
						// read.
						readByteAddr = m_LastBlockRead * 4;
						break;
					case NfcTagTypes.TagType5:
						readByteAddr = m_LastBlockRead * _byteArray.Length;
						break;
				}
				foreach (var memControl in memControlTlvs)
				{
					if (memControl.GetIsCurrentDataInControlledBlock(readByteAddr))
					{
						memControl.AddControlledContentBytesAndRemoveFromSource(ref addByteList);
					}
				}
			}
			this.m_ReceivedBytesNotConverted.AddRange(addByteList.ToArray());
			NFC_TLV[] foundTlvs = null;
			// A parse exception is ignored, and the bytes stay buffered for the next read.
			try
			{
				foundTlvs = NFC_TLV.GetTlvList(this.m_ReceivedBytesNotConverted.ToArray());
			}
			catch
			{
			}
			if (foundTlvs != null)
			{
				foreach (var tlv in foundTlvs)
				{
					// Decoded TLVs are removed from the front of the buffer in order, so the bytes
					// of a partial TLV remain.
					m_ReceivedBytesNotConverted.RemoveRange(0, tlv.TotalByteLength);
				}
				NfcTlvList.AddRange(foundTlvs);
			}
			// For type 2, Clear sets 2; a 16-byte first read advances it by 4 to 6, so
			// NextBlockToRead becomes 7.
			switch (m_NfcTagType)
			{
				case NfcTagTypes.TagType2:
					m_LastBlockRead += _byteArray.Length / 4;
					break;
				case NfcTagTypes.TagType5:
					m_LastBlockRead += 1;
					break;
				default:
					m_LastBlockRead += 1;
					break;
			}
		}

		/// <summary>
		/// Collects type 0x02 TLVs as memory control TLVs; it returns an empty array, never null.
		/// </summary>
		private MemoryControlTlv[] GetMemControlTLVs()
		{
			var ret = new List<MemoryControlTlv>();
			for (int i = 0; i < NfcTlvList.Count; i++)
			{
				if (NfcTlvList[i].T == 0x02)
				{
					ret.Add(new MemoryControlTlv(NfcTlvList[i].ToByteArray()));
				}
			}
			return ret.ToArray();
		}

		public NdefMessageTlv[] GetNdefMessages()
		{
			var ndefMsgTlvs = new List<NdefMessageTlv>();
			for (int i = 0; i < NfcTlvList.Count; i++)
			{
				if (NfcTlvList[i].IsNdefMessageTLV)
				{
					ndefMsgTlvs.Add(new NdefMessageTlv(NfcTlvList[i].ToByteArray()));
				}
			}
			return ndefMsgTlvs.ToArray();
		}
		/// <summary>
		/// Returns null when no NDEF message TLV exists, whereas GetNdefMessages returns an empty
		/// array.
		/// </summary>
		public NdefMessageTlv.NDEF_Record[] GetNdefRecordsOfFirstNdefMessage()
		{
			for (int i = 0; i < NfcTlvList.Count; i++)
			{
				if (NfcTlvList[i].IsNdefMessageTLV)
				{
					var msg = new NdefMessageTlv(NfcTlvList[i].ToByteArray());
					return msg.GetRecords();
				}
			}
			return null;
		}

		/// <summary>
		/// Concatenates the TLV bytes in list order. After a TLV brings the length to one less than
		/// a memory control TLV's byte address, that TLV's controlled content bytes are inserted.
		/// </summary>
		public byte[] GetReadMemoryBytes()
		{
			var list = new List<byte>();
			var memLocks = this.GetMemControlTLVs();

			for (int i = 0; i < NfcTlvList.Count; i++)
			{
				list.AddRange(NfcTlvList[i].ToByteArray());
				if (memLocks != null)
				{
					foreach(var memLock in memLocks)
					{
						if ((list.Count + 1) == memLock.GetByteAddr())
						{ // memory control is added now -> add content bytes!!
							if (memLock.ControlledContentBytes.Count > 0)
							{
								list.AddRange(memLock.ControlledContentBytes.ToArray());
							}
						}
					}
				}
			}
			return list.ToArray();
		}
	}
	
}
