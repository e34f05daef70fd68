/*
 * Three battery levels, coded as bytes 0x00 to 0x02.
 */
namespace TELIDProtocol
{
    public enum BatteryState
    {
        PERFECT = 0x00,
        OK = 0x01,
        EMTPY = 0x02
    }
}
