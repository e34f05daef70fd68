/*
 * Exercises the NFC and UHF data structures with hand-built byte images. A type 5 memory image is
 * fed to NfcTlvDecoder one 4-byte block at a time, always the block the decoder asks for next, and
 * the decoded CC, TLV list and NDEF records are checked. Other tests build NDEF messages and
 * records directly and check their byte form. The last tests encode ISO 15459 UIDs as 6-bit UHF
 * UII data, which UHF_TagUII must decode.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using caltatra.DevTools.DataStructures;
using caltatra.DevTools.DataStructures.ISO15459;
using caltatra.DevTools.DataStructures.NFC;
using caltatra.DevTools.DataStructures.NFC.TLV_Blocks;
using Xunit;

namespace TELIDsoft6.Tests.DevTools
{
    public class TagDataTests
    {
        /// <summary>
        /// NFC type 5 memory: CC (64 bytes), a lock control TLV, an NDEF message TLV with two records, the terminator.
        /// </summary>
        internal static byte[] Type5Memory()
        {
            // The third CC byte, 0x08, times 8 gives the 64 bytes asserted below.
            List<byte> memory = new List<byte> { 0xE1, 0x40, 0x08, 0x00 };
            memory.AddRange(new byte[] { 0x01, 0x03, 0xA0, 0x10, 0x44 });
            // NDEF TLV length 0x10 = 16: the first record is 4 header bytes plus 3 payload bytes,
            // and the second is 3 header bytes, a 4-byte type and 2 payload bytes.
            memory.AddRange(new byte[] { 0x03, 0x10 });
            // Header 0x91 sets message begin, short record and TNF 1; the second record's 0x54
            // sets message end, short record and TNF 4, which is checked through Tnf.
            memory.AddRange(new byte[] { 0x91, 0x01, 0x03, (byte)'U' }.Concat(Encoding.ASCII.GetBytes("abc")));
            memory.AddRange(new byte[] { 0x54, 0x04, 0x02 }.Concat(Encoding.ASCII.GetBytes("ca:x")).Concat(new byte[] { 0x01, 0x02 }));
            memory.Add(0xFE);
            // The image is 28 bytes already, so no padding is added here.
            while (memory.Count % 4 != 0) { memory.Add(0x00); }
            return memory.ToArray();
        }

        private static NfcTlvDecoder DecodeByBlocks(byte[] _memory)
        {
            NfcTlvDecoder decoder = new NfcTlvDecoder(NfcTagTypes.TagType5);
            // Reads follow the order the decoder chooses; a block past the array end becomes a
            // short or empty array, since Skip and Take stop at the end.
            while (decoder.StillToRead > 0)
            {
                int block = decoder.NextBlockToRead;
                decoder.AddReadSingleBlock(_memory.Skip(block * 4).Take(4).ToArray());
            }
            return decoder;
        }

        [Fact]
        public void Decoder_Type5Memory_GivesTheRecords()
        {
            NfcTlvDecoder decoder = DecodeByBlocks(Type5Memory());

            Assert.Equal(64, decoder.CC_Block.MemoryInBytes);
            Assert.False(decoder.CC_Block.IsWriteDisabled);
            // The lock control TLV, the NDEF message TLV and the terminator, in memory order.
            Assert.Equal(new byte[] { 0x01, 0x03, 0xFE }, decoder.NfcTlvList.Select(t => t.T).ToArray());

            NdefMessageTlv.NDEF_Record[] records = decoder.GetNdefRecordsOfFirstNdefMessage();
            Assert.Equal(2, records.Length);
            Assert.Equal("U", records[0].GetTypeString());
            Assert.Equal("abc", records[0].GetPayloadString());
            Assert.Equal(0x04, records[1].Tnf);
            Assert.Equal("ca:x", records[1].GetTypeString());
            Assert.Equal(new byte[] { 0x01, 0x02 }, records[1].PayloadBytes);
        }

        [Fact]
        public void Decoder_NullTlvPadding_IsSkipped()
        {
            byte[] memory = Type5Memory();
            // Four NULL TLV bytes go between the CC and the lock control TLV, and the image grows
            // to 32 bytes, still whole blocks.
            List<byte> padded = memory.Take(4).ToList();
            padded.AddRange(new byte[] { 0x00, 0x00, 0x00, 0x00 });
            padded.AddRange(memory.Skip(4));

            NfcTlvDecoder decoder = DecodeByBlocks(padded.ToArray());

            Assert.Equal(2, decoder.GetNdefRecordsOfFirstNdefMessage().Length);
        }

        [Fact]
        public void Decoder_EndOfMemoryBeforeTerminator_Stops()
        {
            // 16 bytes of memory, filled by one NDEF message and no terminator
            List<byte> memory = new List<byte> { 0xE1, 0x40, 0x02, 0x00, 0x03, 0x08, 0xD1, 0x01, 0x04, (byte)'T' };
            memory.AddRange(Encoding.ASCII.GetBytes("full"));
            // These 40 zero bytes would read as NULL TLVs if the decoder went on past the memory
            // size that the CC gives.
            memory.AddRange(new byte[40]);

            NfcTlvDecoder decoder = DecodeByBlocks(memory.ToArray());

            Assert.Equal("full", decoder.GetNdefRecordsOfFirstNdefMessage()[0].GetPayloadString());
            // Block 5 is the first after the CC and four 4-byte data blocks, so the decoder must
            // stop at the CC's memory end instead of walking into the zero bytes.
            Assert.True(decoder.NextBlockToRead <= 5);
        }

        [Fact]
        public void NdefMessage_LongTlvLength_AndLongRecord_RoundTrip()
        {
            NdefMessageTlv message = new NdefMessageTlv();
            // A 300-byte payload does not fit the one-byte short-record length, so this record
            // needs the four-byte payload length.
            message.AddRecord(NdefMessageTlv.NDEF_Record.GetExternalTypeRecord("caltatra.de:25SQCMICSN", Enumerable.Range(0, 300).Select(i => (byte)i).ToArray()));
            message.AddRecord(NdefMessageTlv.NDEF_Record.GetExternalTypeRecord("caltatra.de:25SQCMICSN", new byte[] { 0x42 }));

            byte[] tlv = message.ToByteArray();

            // The message is then longer than 254 bytes, so the TLV length takes the three-byte
            // form, 0xFF plus two length bytes; that is why the data length is the TLV length
            // minus 4 and the first record header sits at index 4.
            Assert.Equal(new byte[] { 0x03, 0xFF }, tlv.Take(2).ToArray());
            Assert.Equal(tlv.Length - 4, NdefMessageTlv.GetNdefMessageDataLength(tlv));
            Assert.Equal(0x84, tlv[4]);   // MB, long record, external type
            // GetNdefMessages parses a TLV stream, so a terminator byte is appended to end it.
            NdefMessageTlv back = NFC_TLV.GetNdefMessages(tlv.Concat(new byte[] { 0xFE }).ToArray()).Single();
            Assert.Equal(300, back.GetRecords()[0].PayloadBytes.Length);
            Assert.Equal(new byte[] { 0x42 }, back.GetRecords()[1].PayloadBytes);
            // An empty message still gives an NDEF TLV with length 0.
            Assert.Equal(new byte[] { 0x03, 0x00 }, new NdefMessageTlv().ToByteArray());
            // A lock control TLV (type 0x01) is not an NDEF message and is refused.
            Assert.Throws<System.ArgumentException>(() => NdefMessageTlv.GetNdefMessageDataLength(new byte[] { 0x01, 0x03 }));
        }

        [Fact]
        public void NdefRecord_WithId()
        {
            // Header 0xD9 sets message begin, message end, short record, ID length present and TNF
            // 1; then come type length 1, payload length 2 and ID length 3, followed by the type,
            // the ID and the payload in that order.
            byte[] bytes = { 0xD9, 0x01, 0x02, 0x03, (byte)'T', (byte)'i', (byte)'d', (byte)'1', (byte)'o', (byte)'k' };

            NdefMessageTlv.NDEF_Record record = new NdefMessageTlv.NDEF_Record(bytes);

            Assert.Equal("id1", Encoding.ASCII.GetString(record.IdBytes));
            Assert.Equal("ok", record.GetPayloadString());
        }

        /// <summary>
        /// A UHF tag's PC word and UII holding the UID in 6-bit code.
        /// </summary>
        internal static byte[] UhfTagData(string _uid)
        {
            List<bool> bits = new List<bool>();
            foreach (char c in _uid + " ")
            {
                // Each character keeps its low 6 bits, most significant bit first; the space
                // appended to the UID adds one more 6-bit code, 0x20.
                for (int i = 5; i >= 0; i--) { bits.Add(((c & 0x3F) >> i & 1) != 0); }
            }
            // Example: a 20-character UID plus the space is 126 bits, padded to 128 bits or 8
            // words.
            while (bits.Count % 16 != 0) { bits.Add(false); }
            // The first PC byte holds the word count shifted left by 3, so 8 words give 0x41.
            List<byte> data = new List<byte> { (byte)((bits.Count / 16) << 3 | 0x01), 0xA1 };
            for (int i = 0; i < bits.Count; i += 8)
            {
                // Packs eight bits into one byte, with the first bit going into 0x80.
                data.Add((byte)Enumerable.Range(0, 8).Sum(b => bits[i + b] ? 0x80 >> b : 0));
            }
            return data.ToArray();
        }

        [Fact]
        public void UhfUii_DecodesIntoIso15459Parts()
        {
            UHF_TagUII tag = new UHF_TagUII(UhfTagData("25SQCMICSM1A0000BEEF"));

            Assert.True(tag.IsUID);
            Assert.True(tag.IsLorrevexUID);
            UID_QCMICS uid = tag.Get_UID_QCMICS();
            // The characters after "25SQCMICS" split into product group, code and version,
            // followed by the 8-character serial number.
            Assert.Equal('M', uid.ProductGroup);
            Assert.Equal('1', uid.ProductCode);
            Assert.Equal('A', uid.ProductVersion);
            Assert.Equal("0000BEEF", uid.SerNum);
            Assert.Equal("25SQCMICSM1A0000BEEF", tag.GetDefaultTextRepresentation());
        }

        [Fact]
        public void Uid_OfAnotherAgencyOrCompany_IsNoTelid()
        {
            // Other characters after "25S" fail IsQC_UID, and a "25SQC" UID without "MICS" fails
            // IsLorrevexUID.
            Assert.False(new UHF_TagUII(UhfTagData("25SUNABC123")).IsQC_UID);
            Assert.False(new UHF_TagUII(UhfTagData("25SQCOTHER12")).IsLorrevexUID);
            // Nine characters hold no product or serial part, so the constructor throws.
            Assert.Throws<System.ArgumentException>(() => new UID_QCMICS("25SQCMICS"));
        }
    }
}
