/*
 * Classifies NFC TELID payloads by their first byte, and checks whether the first NDEF record
 * carries the device's answer and whether that answer reports success. IsResponseResultOk builds
 * on IsResponseResult, which relies on GetResponseType.
 */
namespace TELIDProtocol.TELID.MemMapNfc
{
    public class HfNfc_ResponseFunctions
    {
        public static HfNfc_ResponseType GetResponseType(byte[] _payloadBytes)
        {
            // A null or empty payload, or any first byte not listed below, gives UNKNOWN instead
            // of throwing.
            if (_payloadBytes != null && _payloadBytes.Length > 0)
            {
                switch (_payloadBytes[0])
                {
                    case 0x02:
                        return HfNfc_ResponseType.GET_VERSION;
                    case 0x46:
                        return HfNfc_ResponseType.GET_MEASUREMENTS;
                    case 0x47:
                        return HfNfc_ResponseType.GET_SHOCK_EVENTS;
                    case 0x48:
                        return HfNfc_ResponseType.GET_CONFIG;
                    case 0x49:
                        return HfNfc_ResponseType.SET_CONFIG;
                    case 0x51:
                        return HfNfc_ResponseType.STOP_MEASURE;
                    case 0x52:
                        return HfNfc_ResponseType.SET_REMARKS;
                    case 0x53:
                        return HfNfc_ResponseType.SET_PWD;
                }
            }
            return HfNfc_ResponseType.UNKNOWN;
        }

        /// <summary>
        /// True when the first record holds the TELID's answer (tag byte 0x01), not the request still waiting (0x00).
        /// </summary>
        public static bool IsResponseResult(caltatra.DevTools.DataStructures.NFC.TLV_Blocks.NdefMessageTlv.NDEF_Record[] _ndefRecords)
        {
            // Byte 0 must be a known command, byte 1 is the tag and byte 2 the result. At least 3
            // bytes are required, so IsResponseResultOk can read byte 2 without its own bounds
            // check.
            return _ndefRecords != null && _ndefRecords.Length > 0 &&
                _ndefRecords[0].PayloadBytes != null && _ndefRecords[0].PayloadBytes.Length >= 3 &&
                GetResponseType(_ndefRecords[0].PayloadBytes) != HfNfc_ResponseType.UNKNOWN &&
                _ndefRecords[0].PayloadBytes[1] == 0x01;
        }

        /// <summary>
        /// True when the TELID's answer reports success (result byte 0x00).
        /// </summary>
        public static bool IsResponseResultOk(caltatra.DevTools.DataStructures.NFC.TLV_Blocks.NdefMessageTlv.NDEF_Record[] _ndefRecords)
        {
            return IsResponseResult(_ndefRecords) && _ndefRecords[0].PayloadBytes[2] == 0x00;
        }
    }
}
