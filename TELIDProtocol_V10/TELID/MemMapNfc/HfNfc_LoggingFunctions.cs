/*
 * Builds and reads the payloads of the NFC logger's GET_MEASUREMENTS exchange.
 * GetRequestPayloadBytes makes the request for a given offset. The first NDEF record of the answer
 * is validated, and its header fields are read by the count and offset helpers.
 * GetMeasurementBytes strips the six header bytes from that payload.
 */
using System.Collections.Generic;
using caltatra.DevTools.DataStructures.NFC.TLV_Blocks;

namespace TELIDProtocol.TELID.MemMapNfc
{
    public class HfNfc_LoggingFunctions
    {
        public static int GetRawMeasurementsReadCount(NdefMessageTlv.NDEF_Record[] _ndefRecords)
        {
            if (_ndefRecords != null)
            {
                if (_ndefRecords.Length > 0)
                {
                    return GetRawMeasurementsReadCount(_ndefRecords[0].PayloadBytes);
                }
                else
                {
                    throw new System.ArgumentException("Not enough Records available!");
                }
            }
            else
            {
                throw new System.ArgumentNullException();
            }
        }

        /// <summary>
        /// Checks run in this order: not null, at least 2 bytes, response type GET_MEASUREMENTS,
        /// tag 0x01 at index 1, then at least 9 bytes. Each failed check throws an exception.
        /// </summary>
        public static int GetRawMeasurementsReadCount(byte[] _payloadBytes)
        {
            if (_payloadBytes != null)
            {
                if (_payloadBytes.Length < 2)
                {
                    throw new System.ArgumentException("Not enough bytes!");
                }
                else if (HfNfc_ResponseFunctions.GetResponseType(_payloadBytes) != HfNfc_ResponseType.GET_MEASUREMENTS)
                {
                    throw new System.ArgumentException("Format of data is wrong (first byte != 0x46)");
                }
                else if (_payloadBytes[1] != 0x01)
                {
                    throw new System.ArgumentException("Data wasn't written by Logger! (Tag != 0x01)");
                }
                else if (_payloadBytes.Length < 9)
                {
                    throw new System.ArgumentException("Not enough bytes!");
                }

                // The result is bytes 6-7 read little-endian plus byte 8. For example, bytes 6 to
                // 8 = 0x10, 0x01, 0x05 give 16 + 256 + 5 = 277.
                return _payloadBytes[6] + (_payloadBytes[7] * 256) + _payloadBytes[8];
            }
            else
            {
                throw new System.ArgumentNullException();
            }
        }

        /// <summary>
        /// Offset (number of measurements skipped) of the measurements in a GET_MEASUREMENTS answer: its bytes 6-7, before the count.
        /// </summary>
        public static int GetMeasurementsOffset(NdefMessageTlv.NDEF_Record[] _ndefRecords)
        {
            byte[] payload = _ndefRecords[0].PayloadBytes;
            // Called for its checks only; the result is discarded, and a malformed payload throws
            // here before indices 6 and 7 are read.
            GetRawMeasurementsReadCount(payload);
            return payload[6] + (payload[7] * 256);
        }

        public static byte[] GetMeasurementBytes(byte[] _payloadBytes)
        {
            List<byte> list = new List<byte>();
            list.AddRange(_payloadBytes);
            // RemoveRange throws ArgumentException when fewer than 6 bytes are passed.
            list.RemoveRange(0, 6);
            return list.ToArray();
        }

        public static byte[] GetRequestPayloadBytes(int _offset)
        {
            byte[] bytes = new byte[4];
            bytes[0] = 0x46;
            // Byte 1 stays 0. The offset goes little-endian into bytes 2-3 and any bits above 16
            // are dropped, so 300 gives 0x2C, 0x01 and 65536 gives 0x00, 0x00.
            bytes[2] = (byte)(_offset & 0xFF);
            bytes[3] = (byte)((_offset & 0xFF00) >> 8);
            return bytes;
        }
    }
}
