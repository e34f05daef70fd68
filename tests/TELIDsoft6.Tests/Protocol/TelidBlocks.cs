using System;
using System.Collections.Generic;
using caltatra.DevTools.Converter;
using caltatra.DevTools.DataStructures.NFC.TLV_Blocks;

namespace TELIDsoft6.Tests.Protocol
{
    /// <summary>
    /// Hand-made TELID memory blocks, as a reader reads them.
    /// </summary>
    internal static class TelidBlocks
    {
        /// <summary>
        /// Tests compare decoded start times with this value exactly. NfcStatus also turns it into
        /// Unix seconds.
        /// </summary>
        public static readonly DateTime Start = new DateTime(2026, 3, 14, 9, 26, 0, DateTimeKind.Utc);

        /// <summary>
        /// A 128-byte block: the block number in the first two bytes, then the block ID.
        /// </summary>
        public static byte[] Block128(int _number, byte _id)
        {
            byte[] block = new byte[128];
            // Block number big-endian: 0x10 gives 00 10.
            block[0] = (byte)(_number >> 8);
            block[1] = (byte)_number;
            block[2] = _id;
            return block;
        }

        public static void Put(byte[] _block, int _index, params byte[] _bytes)
        {
            Array.Copy(_bytes, 0, _block, _index, _bytes.Length);
        }

        /// <summary>
        /// TELID v2 status block 5: running, started at <see cref="Start"/>, the given datasets and log bytes.
        /// </summary>
        public static byte[] V2Status(int _datasets, int _byteCounter)
        {
            byte[] block = Block128(5, 5);
            Put(block, 3, BCD.DateTimeToArray(Start, true));
            block[15] = 0x01;
            // Dataset count as 3 bytes big-endian. Only the low byte is filled, so counts above
            // 255 wrap.
            Put(block, 106, 0, 0, (byte)_datasets);
            // Byte counter as 3 bytes big-endian: 300 gives 00 01 2C.
            Put(block, 109, 0, (byte)(_byteCounter >> 8), (byte)_byteCounter);
            return block;
        }

        /// <summary>
        /// TELID312 sensor block 6: limits 2 °C and 8 °C, sample time 5 min.
        /// </summary>
        public static byte[] T312Sensor()
        {
            byte[] block = Block128(6, 6);
            Put(block, 16, 0x02, 0x00, 0x08, 0x00);
            Put(block, 27, BCD.TimeSpanToArray(TimeSpan.FromMinutes(5)));
            return block;
        }

        /// <summary>
        /// The NDEF records of a TELID312.nfc's status: version 02, remark "cold chain", started at <see cref="Start"/>,
        /// 60 s sample time, limits 2.0 and 25.0 °C, the given number of datasets.
        /// </summary>
        public static NdefMessageTlv.NDEF_Record[] NfcStatus(int _datasets)
        {
            // Byte 10 (0x02) is the firmware version that TelidInfoTests changes to 0x01.
            byte[] version = { 0x02, 0x01, 0, 0, 0, 0, 0, 0, 0x01, 0x00, 0x02, 0x00 };
            byte[] config = new byte[36];
            config[0] = 0x48;
            config[1] = 0x01;
            // Start as Unix seconds, a 4-byte uint in BitConverter order.
            Put(config, 14, BitConverter.GetBytes((uint)(Start - DateTime.UnixEpoch).TotalSeconds));
            Put(config, 22, 60, 0);
            // 20 and 250, two bytes each, are 2.0 and 25.0 °C in tenths.
            Put(config, 26, 20, 0, 250, 0);
            // Only the low byte is set, so dataset counts above 255 wrap.
            Put(config, 30, (byte)_datasets, 0);
            return new[]
            {
                NdefMessageTlv.NDEF_Record.GetExternalTypeRecord("caltatra.de:25SQCMICSN", version),
                NdefMessageTlv.NDEF_Record.GetExternalTypeRecord("caltatra.de:25SQCMICSN", ASCII.ToByteArray("cold chain")),
                NdefMessageTlv.NDEF_Record.GetExternalTypeRecord("caltatra.de:25SQCMICSN", config)
            };
        }

        /// <summary>
        /// A v2 log of one dataset: header version 0 (21 bytes), format 8 (12-bit temperature), then the raw values.
        /// </summary>
        public static byte[] V2Log(params ushort[] _raw)
        {
            List<byte> log = new List<byte> { 0x00 };
            log.AddRange(BCD.DateTimeToArray(Start, true));
            log.AddRange(new byte[] { 16, 8, 1, 0, 0, (byte)_raw.Length, 0, 0, 0, 0, 0, 0, 0 });
            // Raw values big-endian.
            foreach (ushort raw in _raw) { log.Add((byte)(raw >> 8)); log.Add((byte)raw); }

            byte[] block = Block128(0x10, 0);
            // Placed after the 2-byte block number, so header byte 0x00 overwrites the ID at index
            // 2.
            log.CopyTo(block, 2);
            return block;
        }
    }
}
