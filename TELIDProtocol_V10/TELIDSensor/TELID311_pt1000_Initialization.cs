/*
 * Unpacks three floats at byte offsets 0, 4 and 8 into Vo, Rx and Off, which the pt1000 parameters
 * use for raw-value encoding.
 */
using System;

namespace TELIDProtocol.TELIDSensor
{
    public class TELID311_pt1000_Initialization
    {
        public float Vo;
        public float Rx;
        public float Off;

        public TELID311_pt1000_Initialization(byte[] _dataBytes)
        {
            this.Vo = BitConverter.ToSingle(_dataBytes, 0);
            this.Rx = BitConverter.ToSingle(_dataBytes, 4);
            this.Off = BitConverter.ToSingle(_dataBytes, 8);
        }
    }
}
