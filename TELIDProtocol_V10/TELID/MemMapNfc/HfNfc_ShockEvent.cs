/*
 * Parses a shock-event response payload from an NFC logger into an event count, a last timestamp
 * and per-event headers, and builds the matching request payload. The constructor checks the
 * response type, the logger tag in byte 1 and a minimum length, then stores the array. Every
 * property reads from that array on demand. GetEvents turns each record into a TELIDHeader that
 * carries one value.
 */
using System;
using System.Collections.Generic;
using TELIDProtocol.TELID.DataStructures;
using TELIDProtocol.TELID.Helpers;

namespace TELIDProtocol.TELID.MemMapNfc
{
    public class HfNfc_ShockEvent
    {
        private readonly byte[] m_NdefPayloadBytes;

        public HfNfc_ShockEvent(byte[] _payloadBytes)
        {
            // The length check comes first so that reading byte 1 below cannot go out of range.
            if (_payloadBytes.Length < 2) { throw new ArgumentException("Not enough bytes!"); }
            if (HfNfc_ResponseFunctions.GetResponseType(_payloadBytes) != HfNfc_ResponseType.GET_SHOCK_EVENTS) { throw new ArgumentException("Format of data is wrong (first byte != 0x48)"); }
            if (_payloadBytes[1] != 0x01) { throw new ArgumentException("Data wasn't written by Logger! (Tag != 0x01)"); }
            if (_payloadBytes.Length < 8) { throw new ArgumentException("Not enough bytes!"); }
            m_NdefPayloadBytes = _payloadBytes;
        }

        /// <summary>
        /// Little-endian 32-bit count from bytes 2..5. For example, bytes 03 01 00 00 give 3 + 256
        /// = 259.
        /// </summary>
        public int NumberShockEvents { get { return
                    m_NdefPayloadBytes[2] +
                    m_NdefPayloadBytes[3] * 256 +
                    m_NdefPayloadBytes[4] * 65536 +
                    m_NdefPayloadBytes[5] * 16777216;
            } }

        public DateTime LastTimestamp
        {
            get
            {
                return TimeConvert.GetDateTimeFromUnixEpochSeconds(new byte[] { m_NdefPayloadBytes[6], m_NdefPayloadBytes[7], m_NdefPayloadBytes[8], m_NdefPayloadBytes[9] }, true);
            }
        }

        public TELIDHeader[] GetEvents(int _readerId) {
            // Each event occupies 8 bytes from index 10; its value byte is at offset 4.
            int availableEvents = m_NdefPayloadBytes.Length >= 15 ? (m_NdefPayloadBytes.Length - 15) / 8 + 1 : 0;
            // The count is clamped to what the array really holds. Max(0, …) turns a negative
            // count, which occurs when byte 5 is 128 or more, into zero events.
            int eventCount = Math.Max(0, Math.Min(this.NumberShockEvents, availableEvents));
            TELIDHeader[] returnVal = new TELIDHeader[eventCount];
            // For example, a 23-byte payload gives (23 - 15) / 8 + 1 = 2 events, at indices 10 and
            // 18, with the last value byte at 22.
            int currentIndex = 10;

            for (int i = 0; i < returnVal.Length; i++)
            {
                returnVal[i] = new TELIDHeader(0, /* SN */ 0x00, 
                    TimeConvert.GetDateTimeFromUnixEpochSeconds(new byte[] { m_NdefPayloadBytes[currentIndex],
                        m_NdefPayloadBytes[currentIndex + 1],
                        m_NdefPayloadBytes[currentIndex + 2],
                        m_NdefPayloadBytes[currentIndex + 3] }, true)
                    , /* Length */ (byte)8, /* Start flag */ (byte)0xA0,
                    /* logged values in header */ 1, /* headerCounter */ (uint)1, /* sampleFlag */ 0, /* TPLength */ 0,
                    /* readerId */ (uint)_readerId, /* measCounter */0u, /* values */ null);

                // Whether or not the constructor created a list, each header ends up with exactly
                // one value.
                if (returnVal[i].LoggedValues != null)
                {
                    returnVal[i].LoggedValues.Clear();
                }
                else
                {
                    returnVal[i].LoggedValues = new List<TELIDValue>();
                }
                // The value index is the event's position, and its time is the event's own
                // timestamp.
                returnVal[i].LoggedValues.Add(new TELIDValue((uint)i, returnVal[i].Time, new Value[] { new Value(m_NdefPayloadBytes[currentIndex + 4], "")}));

                currentIndex += 8;
            }

            return returnVal;
        }

        public static byte[] Get_GetShockEventsPayloadBytes()
        {
            var returnVal = new List<Byte> {
                    0x47, /* GET_SHOCK_EVENTS */
                    0x00 /* First block */};
            return returnVal.ToArray();
        }
    }
}
