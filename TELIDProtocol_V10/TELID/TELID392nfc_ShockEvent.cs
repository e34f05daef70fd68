/*
 * Parses a GET_SHOCK_EVENTS answer (command 0x47, tag 0x01) read from an NFC TELID, and turns each
 * recorded shock into a TELIDHeader holding one value. The constructor checks the header bytes and
 * keeps the payload, and the properties and GetEvents read from it on demand.
 * Get_GetShockEventsPayloadBytes builds the matching two-byte request.
 */
using System.Collections.Generic;
using TELIDProtocol.TELID.DataStructures;
using TELIDProtocol.TELID.Helpers;

namespace TELIDProtocol.TELID
{
    #region Device
    public class TELID392nfc_ShockEvent
    {
        #region Fields
        private byte[] m_NdefPayloadBytes;
        #endregion
        #region Properties
        /// <summary>
        /// Bytes 2 to 5 as a little-endian 32-bit count. A top byte of 0x80 or more makes the int
        /// negative, which GetEvents rejects.
        /// </summary>
        public int NumberShockEvents
        {
            get
            {
                return m_NdefPayloadBytes[2] + m_NdefPayloadBytes[3] * 256 + m_NdefPayloadBytes[4] * 65536 + m_NdefPayloadBytes[5] * 16777216;
            }
        }
        /// <summary>
        /// Bytes 6 to 9, converted by TimeConvert from Unix epoch seconds.
        /// </summary>
        public System.DateTime LastTimestamp
        {
            get
            {
                byte[] bytesSTime = new byte[4];
                bytesSTime[0] = m_NdefPayloadBytes[6];
                bytesSTime[1] = m_NdefPayloadBytes[7];
                bytesSTime[2] = m_NdefPayloadBytes[8];
                bytesSTime[3] = m_NdefPayloadBytes[9];
                return TimeConvert.GetDateTimeFromUnixEpochSeconds(bytesSTime, true);
            }
        }
        #endregion

        #region Constructor
        public TELID392nfc_ShockEvent(byte[] _payloadBytes)
        {
            if (_payloadBytes.Length < 2)
                throw new System.ArgumentException("Not enough bytes!");

            if (TELIDnfcResponse.GetResponseType(_payloadBytes) != TELIDnfcResponseType.GET_SHOCK_EVENTS)
                throw new System.ArgumentException("Format of data is wrong (first byte != 0x47)");
            if (_payloadBytes[1] != 0x01)
                throw new System.ArgumentException("Data wasn't written by Logger! (Tag != 0x01)");
            if (_payloadBytes.Length < 8)
                throw new System.ArgumentException("Not enough bytes!");

            m_NdefPayloadBytes = _payloadBytes;
        }
        #endregion

        #region Functions to Read Data
        // reads the data about last shock events from the telid
        public TELIDHeader[] GetEvents(int _readerId)
        {
            // Each event takes 8 bytes from offset 10, and the last byte read is its byte 4. So n
            // events need 10 + (n-1)*8 + 5 bytes, which is 23 for 2 events. The sum is computed in
            // long so a large count can't wrap to a small value. Zero events need no extra bytes
            // and give an empty array.
            int numEvents = NumberShockEvents;
            if (numEvents < 0 ||
                (numEvents > 0 && 10L + (numEvents - 1) * 8L + 5 > m_NdefPayloadBytes.Length))
                throw new System.ArgumentException("Not enough bytes!");
            TELIDHeader[] returnEventHeaders = new TELIDHeader[numEvents];
            int offset = 10;
            for (int i = 0; i < returnEventHeaders.Length; i++)
            {
                returnEventHeaders[i] = new TELIDHeader();
                {
                    byte[] bytesSTime = new byte[4];
                    bytesSTime[0] = m_NdefPayloadBytes[offset + 0];
                    bytesSTime[1] = m_NdefPayloadBytes[offset + 1];
                    bytesSTime[2] = m_NdefPayloadBytes[offset + 2];
                    bytesSTime[3] = m_NdefPayloadBytes[offset + 3];
                    returnEventHeaders[i].Time =
                        TimeConvert.GetDateTimeFromUnixEpochSeconds(bytesSTime, true);
                }
                // Fixed header values for a shock event: size 8 matches the record stride, with
                // one measurement and one value per dataset. Status and battery are set to zero,
                // since they are not read from the payload.
                returnEventHeaders[i].DataSize = 8;
                returnEventHeaders[i].DataFormat = 0xa0;
                returnEventHeaders[i].MeasurementsProDataset = 1;
                returnEventHeaders[i].DataProEvent = 1;
                returnEventHeaders[i].ReaderID = (uint)_readerId;
                returnEventHeaders[i].Status = 0;
                returnEventHeaders[i].BatteryStatus = 0;

                // Handles both a null list and one already created by the TELIDHeader constructor,
                // so each header ends up with exactly one value.
                if (returnEventHeaders[i].LoggedValues != null)
                {
                    returnEventHeaders[i].LoggedValues.Clear();
                }
                else
                {
                    returnEventHeaders[i].LoggedValues = new System.Collections.Generic.List<TELIDValue>();
                }
                // The value is byte 4 of the record with an empty unit string, indexed by event
                // position i. Bytes 5 to 7 of each record are skipped.
                returnEventHeaders[i].LoggedValues.Add(new TELIDValue((uint)i, returnEventHeaders[i].Time,
                    new TELIDProtocol.TELID.DataStructures.Value[] { new TELIDProtocol.TELID.DataStructures.Value(m_NdefPayloadBytes[offset + 4], "") }));
                offset += 8;  
            }
            return returnEventHeaders;
        }
        #endregion

        #region NDEF
        /// <summary>
        /// The request is only command 0x47 followed by request tag 0x00.
        /// </summary>
        public static byte[] Get_GetShockEventsPayloadBytes()
        {
            List<byte> retList = new List<byte>();
            retList.Add(0x47);
            retList.Add(0x00);
            return retList.ToArray();
        }
        #endregion
    }
    #endregion
}
