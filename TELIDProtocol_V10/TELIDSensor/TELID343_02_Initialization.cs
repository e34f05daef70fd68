/*
 * Decodes a 16-byte initialisation block into a gain, an offset and a manufacturer text. Bytes 0–3
 * and 4–7 are each reversed and read as a float, and bytes 8 onward become ASCII text. A block
 * whose hex text matches the all-zero string gets gain 1 and offset 0 instead.
 */
using System;
using System.Collections.Generic;
using caltatra.DevTools.Converter;

namespace TELIDProtocol.TELIDSensor
{
    /// <summary>
    /// Initialisation of the T343 and T343_NP
    /// </summary>
    public class TELID343_02_Initialization
    {
        /// <summary>
        /// Amplification of the values
        /// </summary>
        public float Amplification;
        /// <summary>
        /// Offset of the values
        /// </summary>
        public float Offset;
        /// <summary>
        /// Manufacturer string from the sensor
        /// </summary>
        public string MnrString;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_dataBytes">Datablock</param>
        public TELID343_02_Initialization(byte[] _dataBytes)
        {
            // In the all-zero case MnrString is never assigned and stays null, so readers of it
            // must allow for that.
            if (HEXString.FromByteArray(_dataBytes).CompareTo("00000000000000000000000000000000") == 0)
            {
                Amplification = 1;
                Offset = 0;
            }
            else
            {
                List<byte> bytesA = new List<byte>();
                bytesA.AddRange(_dataBytes);
                // RemoveRange throws unless the block has at least 16 bytes. With exactly 16
                // bytes, only bytes 0–3 remain; reversing them turns big-endian bytes into the
                // order BitConverter reads on a little-endian host.
                bytesA.RemoveRange(4, 12);
                bytesA.Reverse();
                Amplification = BitConverter.ToSingle(bytesA.ToArray(), 0);

                List<byte> bytesO = new List<byte>();
                bytesO.AddRange(_dataBytes);
                // Removing bytes 0–3 and then the eight bytes after the next four leaves the
                // original bytes 4–7.
                bytesO.RemoveRange(0, 4);
                bytesO.RemoveRange(4, 8);
                bytesO.Reverse();
                Offset = BitConverter.ToSingle(bytesO.ToArray(), 0);

                List<byte> bytesM = new List<byte>();
                bytesM.AddRange(_dataBytes);
                bytesM.RemoveRange(0, 8);
                MnrString = ASCII.FromByteArray(bytesM.ToArray());
                // Trailing NUL padding is trimmed so a short name carries no zero characters.
                MnrString = MnrString.TrimEnd('\0');
            }
        }
    }
}
