/*
 * Builds the iID2000 read-ID and auto-off commands through get2000Command; the Bluetooth flag
 * appends the 0x22 trailer.
 */
using System;
using caltatra.DevTools.Communication.InterfaceControl.CommandInfo;

namespace caltatra.DevTools.Communication.Protocols.iID2000
{
    public class CMDs
    {
        public static byte[] Reader_ReadReaderID(Boolean isBtCommand)
        {
            return ProtocolCommands.get2000Command(0x99, null, isBtCommand);
        }
        public static byte[] Reader_SetAutoOff(byte _value, Boolean isBtCommand)
        {
            return ProtocolCommands.get2000Command(0xa5, new byte[] { _value }, isBtCommand);
        }
    }
}
