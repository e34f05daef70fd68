namespace TELIDProtocol.TELID
{
    public class TELIDnfcResponse
    {
        public static TELIDnfcResponseType GetResponseType(byte[] _payloadBytes)
        {
            if (_payloadBytes != null && _payloadBytes.Length > 0)
            {
                switch (_payloadBytes[0])
                {
                    case 0x02:
                        return TELIDnfcResponseType.GET_VERSION;
                    case 0x46:
                        return TELIDnfcResponseType.GET_MEASUREMENTS;
                    case 0x47:
                        return TELIDnfcResponseType.GET_SHOCK_EVENTS;
                    case 0x48:
                        return TELIDnfcResponseType.GET_CONFIG;
                    case 0x49:
                        return TELIDnfcResponseType.SET_CONFIG;
                    case 0x51:
                        return TELIDnfcResponseType.STOP_MEASURE;
                    case 0x52:
                        return TELIDnfcResponseType.SET_REMARKS;
                }
            }
            return TELIDnfcResponseType.UNKNOWN;
        }
    }
}
