/*
 * Single-byte command codes of the iID 2000 protocol, covering test, sleep, LED, auto-off and
 * reader-ID requests.
 */
namespace caltatra.DevTools.Communication.Protocols.iID2000
{
    /// <summary>
    /// Available commands for iID® 2000 protocol.
    /// </summary>
    public struct CMDbytes
    {
        public const byte Reader_SendTest = 0x8B;
        public const byte Reader_SleepOn = 0x8A;
        public const byte Reader_LedControl = 0xA6;
        public const byte Reader_SetAutoOff = 0xA5;
        public const byte Reader_ReadReaderID = 0x99;
    }
}
