/*
 * Byte constants naming the iIDv4 command groups; each sits in the high nibble, from 0x10 up to
 * 0xF0.
 */
namespace caltatra.DevTools.Communication.Protocols.iIDv4
{
    public struct CMDGroups
    {
        public const byte Reader = 0x10;
        public const byte UHF = 0x30;
        public const byte HF = 0x50;
        public const byte LEGIC = 0x70;
        public const byte BEEtelli = 0xC0;
        public const byte SCRIPT = 0xD0;
        public const byte NTAG = 0xE0;
        public const byte SERVICE = 0xF0;
    }
}
