using System;
using System.Collections.Generic;
using System.Text;

namespace caltatra.DevTools.DataStructures.NFC.TLV_Blocks
{
    /// <summary>
    /// NDEF message TLV (T = 0x03) and the NDEF records it holds (NFC Forum NDEF 1.0).
    /// </summary>
    public class NdefMessageTlv
    {
        #region Fields
        private readonly List<NDEF_Record> m_records = new List<NDEF_Record>();
        #endregion

        #region Constructors
        /// <summary>
        /// An empty NDEF message.
        /// </summary>
        public NdefMessageTlv()
        { }

        /// <summary>
        /// From the TLV bytes 03 L V (L in one byte, or FF and two bytes).
        /// </summary>
        public NdefMessageTlv(byte[] _tlvBytes)
        {
            int length = GetNdefMessageDataLength(_tlvBytes);
            // The value starts after "03 L" (offset 2) or after "03 FF Lh Ll" (offset 4). For
            // example, 03 FF 01 2C gives length 300 and offset 4.
            int offset = _tlvBytes[1] < 0xFF ? 2 : 4;
            if (_tlvBytes.Length < offset + length) { throw new ArgumentException("Not enough bytes for the NDEF message"); }

            int end = offset + length;
            // Records are read one after another until the declared length is used up. Each record
            // only sees the bytes up to the end of the value, and a length of 0 gives an empty
            // message.
            while (offset < end)
            {
                byte[] rest = new byte[end - offset];
                Array.Copy(_tlvBytes, offset, rest, 0, rest.Length);
                NDEF_Record record = new NDEF_Record(rest);
                m_records.Add(record);
                // ByteLength is at least 3 for a read record (header, type length and payload
                // length), so the offset always moves forward.
                offset += record.ByteLength;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns a new array: adding to or removing from it does not change the message, but the
        /// records in it are shared.
        /// </summary>
        public NDEF_Record[] GetRecords()
        {
            return m_records.ToArray();
        }

        /// <summary>
        /// Records are written in the order they were added.
        /// </summary>
        public void AddRecord(NDEF_Record _record)
        {
            m_records.Add(_record);
        }

        /// <summary>
        /// The whole TLV: 03, length, the records (first with MB, last with ME).
        /// </summary>
        public byte[] ToByteArray()
        {
            List<byte> value = new List<byte>();
            for (int i = 0; i < m_records.Count; i++)
            {
                // MB and ME come from the position in the list, not from the bytes that were read.
                // A single record gets both.
                value.AddRange(m_records[i].ToByteArray(i == 0, i == m_records.Count - 1));
            }

            List<byte> tlv = new List<byte> { NFC_TLV.T_NdefMessageTLV };
            // Lengths up to 254 take one byte. 255 or more take FF and two big-endian bytes, e.g.
            // 300 gives FF 01 2C.
            if (value.Count < 0xFF)
            {
                tlv.Add((byte)value.Count);
            }
            else
            {
                tlv.Add(0xFF);
                tlv.Add((byte)(value.Count >> 8));
                tlv.Add((byte)value.Count);
            }
            tlv.AddRange(value);
            return tlv.ToArray();
        }

        /// <summary>
        /// The length L of an NDEF message TLV from its first bytes.
        /// </summary>
        /// <exception cref="ArgumentNullException">no bytes</exception>
        /// <exception cref="ArgumentException">no NDEF message TLV, or not enough bytes for its length</exception>
        public static int GetNdefMessageDataLength(byte[] _firstTlvBytes)
        {
            if (_firstTlvBytes == null) { throw new ArgumentNullException("_firstTlvBytes"); }
            if (_firstTlvBytes.Length < 2 || _firstTlvBytes[0] != NFC_TLV.T_NdefMessageTLV) { throw new ArgumentException("No NDEF message TLV"); }
            // 0xFF marks the three-byte length form; any smaller value is the length itself.
            if (_firstTlvBytes[1] < 0xFF) { return _firstTlvBytes[1]; }
            if (_firstTlvBytes.Length < 4) { throw new ArgumentException("Not enough bytes for the TLV length"); }
            // Big-endian, e.g. 01 2C gives 1 * 256 + 44 = 300.
            return _firstTlvBytes[2] * 256 + _firstTlvBytes[3];
        }
        #endregion

        /// <summary>
        /// One NDEF record: header (MB ME CF SR IL TNF), type length, payload length (1 or 4 bytes), [ID length], type, [ID], payload.
        /// </summary>
        public class NDEF_Record
        {
            #region Fields
            /// <summary>
            /// Header bit masks; MB (0x80) and ME (0x40) are written as literals when the record is
            /// written.
            /// </summary>
            private const byte FLAG_SR = 0x10;
            private const byte FLAG_IL = 0x08;
            private const byte TNF_EXTERNAL = 0x04;

            /// <summary>
            /// Type name format (0x01 well known, 0x02 media, 0x03 URI, 0x04 external, ...).
            /// </summary>
            public byte Tnf;
            public byte[] TypeBytes;
            public byte[] IdBytes;
            public byte[] PayloadBytes;
            /// <summary>
            /// Bytes the record took in the message it was read from.
            /// </summary>
            internal readonly int ByteLength;
            #endregion

            #region Constructors
            /// <summary>
            /// ByteLength stays 0 for records built here; it is only set when a record is read.
            /// </summary>
            private NDEF_Record(byte _tnf, byte[] _type, byte[] _id, byte[] _payload)
            {
                Tnf = _tnf;
                TypeBytes = _type;
                IdBytes = _id;
                PayloadBytes = _payload;
            }

            /// <summary>
            /// Reads the record at the start of the bytes.
            /// </summary>
            public NDEF_Record(byte[] _recordBytes)
            {
                if (_recordBytes == null || _recordBytes.Length < 3) { throw new ArgumentException("Not enough bytes for an NDEF record"); }

                byte header = _recordBytes[0];
                // Only the low three bits are kept as TNF; MB, ME and CF are not stored.
                Tnf = (byte)(header & 0x07);
                int typeLength = _recordBytes[1];
                int index = 2;
                int payloadLength;
                if ((header & FLAG_SR) != 0)
                {
                    // Short record: a one-byte payload length, so at most 255.
                    payloadLength = _recordBytes[index++];
                }
                else
                {
                    if (_recordBytes.Length < index + 4) { throw new ArgumentException("Not enough bytes for an NDEF record"); }
                    // Four-byte big-endian payload length. Values from 0x80000000 up come out
                    // negative and are rejected below.
                    payloadLength = _recordBytes[index] << 24 | _recordBytes[index + 1] << 16 | _recordBytes[index + 2] << 8 | _recordBytes[index + 3];
                    index += 4;
                }
                int idLength = 0;
                if ((header & FLAG_IL) != 0)
                {
                    if (_recordBytes.Length <= index) { throw new ArgumentException("Not enough bytes for an NDEF record"); }
                    idLength = _recordBytes[index++];
                }
                // All lengths are checked before copying, so Take below works on a record already
                // known to fit.
                if (payloadLength < 0 || _recordBytes.Length < index + typeLength + idLength + payloadLength)
                {
                    throw new ArgumentException("Not enough bytes for an NDEF record");
                }

                // The order on the wire is type, then ID, then payload.
                TypeBytes = Take(_recordBytes, ref index, typeLength);
                IdBytes = Take(_recordBytes, ref index, idLength);
                PayloadBytes = Take(_recordBytes, ref index, payloadLength);
                ByteLength = index;
            }
            #endregion

            #region Methods
            public string GetPayloadString()
            {
                // A null payload reads as an empty string.
                return Encoding.UTF8.GetString(PayloadBytes ?? new byte[0]);
            }

            public string GetTypeString()
            {
                return Encoding.ASCII.GetString(TypeBytes ?? new byte[0]);
            }

            /// <summary>
            /// A record of the NFC Forum external type (TNF 4), e.g. "caltatra.de:25SQCMICSN".
            /// </summary>
            public static NDEF_Record GetExternalTypeRecord(string _type, byte[] _payload)
            {
                // External records carry no ID, so IL stays clear when the record is written. The
                // type is encoded as ASCII.
                return new NDEF_Record(TNF_EXTERNAL, Encoding.ASCII.GetBytes(_type), new byte[0], _payload ?? new byte[0]);
            }

            /// <summary>
            /// The record's bytes, short form where the payload fits in it.
            /// </summary>
            internal byte[] ToByteArray(bool _messageBegin, bool _messageEnd)
            {
                List<byte> bytes = new List<byte>();
                // Payloads up to 255 bytes use the short form (e.g. 200 bytes gives SR and length
                // C8). 256 or more take four bytes.
                bool shortRecord = PayloadBytes.Length < 0x100;
                // An empty ID is written as no ID at all: IL is clear and there is no ID length
                // byte.
                bool hasId = IdBytes != null && IdBytes.Length > 0;
                // Tnf is ORed in as it stands, so it has to fit in the low three bits to leave the
                // flags intact.
                bytes.Add((byte)((_messageBegin ? 0x80 : 0) | (_messageEnd ? 0x40 : 0) | (shortRecord ? FLAG_SR : 0) | (hasId ? FLAG_IL : 0) | Tnf));
                bytes.Add((byte)TypeBytes.Length);
                if (shortRecord)
                {
                    bytes.Add((byte)PayloadBytes.Length);
                }
                else
                {
                    bytes.Add((byte)(PayloadBytes.Length >> 24));
                    bytes.Add((byte)(PayloadBytes.Length >> 16));
                    bytes.Add((byte)(PayloadBytes.Length >> 8));
                    bytes.Add((byte)PayloadBytes.Length);
                }
                if (hasId) { bytes.Add((byte)IdBytes.Length); }
                bytes.AddRange(TypeBytes);
                if (hasId) { bytes.AddRange(IdBytes); }
                bytes.AddRange(PayloadBytes);
                return bytes.ToArray();
            }

            /// <summary>
            /// Moves the index past the bytes taken; a count of 0 gives an empty array.
            /// </summary>
            private static byte[] Take(byte[] _source, ref int _index, int _count)
            {
                byte[] part = new byte[_count];
                Array.Copy(_source, _index, part, 0, _count);
                _index += _count;
                return part;
            }
            #endregion
        }
    }

    /// <summary>
    /// NULL TLV: one byte 0x00, padding.
    /// </summary>
    public class NullTlv
    {
        public byte[] ToByteArray()
        {
            return new byte[] { NFC_TLV.T_NullTLV };
        }
    }

    /// <summary>
    /// Terminator TLV: one byte 0xFE, the end of the TLVs.
    /// </summary>
    public class TerminatorTlv
    {
        public byte[] ToByteArray()
        {
            return new byte[] { NFC_TLV.T_TerminatorTLV };
        }
    }
}
