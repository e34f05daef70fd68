/*
 * Extracts the firmware version from a GET_VERSION answer (command 0x02, tag 0x01, at least 12
 * bytes), throwing ArgumentException when any check fails.
 */
namespace TELIDProtocol.TELID
{
    public class TELIDnfcFwVersion
    {
        public static string GetFwVersion(byte[] _payloadBytes)
        {
            string strRetVal;
            if (_payloadBytes.Length < 2)
                throw new System.ArgumentException("Not enough bytes!");
            if (TELIDnfcResponse.GetResponseType(_payloadBytes) != TELIDnfcResponseType.GET_VERSION)
                throw new System.ArgumentException("Format of data is wrong (first byte != 0x02)");
            if (_payloadBytes[1] != 0x01)
                throw new System.ArgumentException("Data wasn't written by Logger! (Tag != 0x01)");
            if (_payloadBytes.Length < 12)
                throw new System.ArgumentException("Not enough bytes!");
            int intTemp1 = _payloadBytes[8] + (_payloadBytes[9] * 256);
            int intTemp2 = _payloadBytes[10] + (_payloadBytes[11] * 256);
            // Reads two little-endian 16-bit words at bytes 8-9 and 10-11, each printed as at
            // least two hex digits. For example, bytes 05 00 02 00 give 05.02.
            strRetVal = string.Format("{0:X2}.{1:X2}", intTemp1, intTemp2);
            return strRetVal;
        }
    }
}
