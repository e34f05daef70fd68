/*
 * Exception carrying a message plus a block address, its data bytes and a
 * TELID311CalibrationDataset, exposed as read-only properties set once in the constructor.
 */
using System;
using TELIDProtocol.TELID;

namespace TELIDProtocol.Helpers
{
    public class InvalidCalibrationException : Exception
    {

        public int BlockAddress { get; }
        public byte[] DataBytes { get; }
        public TELID311CalibrationDataset Dataset { get; }

        public InvalidCalibrationException(string message, int _blockAddr, byte[] _dataBytes, TELID311CalibrationDataset _calib) : base(message)
        {
            this.BlockAddress = _blockAddr;
            this.DataBytes = _dataBytes;
            this.Dataset = _calib;
        }
    }
}
