using System;

namespace caltatra.DevTools.DataStructures.NFC.TLV_Blocks
{
    /// <summary>
    /// Represents a Lock Control TLV record as per the NFC specification
    /// </summary>
    public class LockControlTlv
    {
        #region Declarations e.t.c.

        /// <summary>
        /// Raw value bytes are kept as read so ToByteArray returns them unchanged. The public
        /// properties decode them on each access.
        /// </summary>
        private byte Position;
        private byte Size;
        private byte PageControl;

        /// <summary>
        /// The page number to start read-only access
        /// </summary>
        public int PageAddress { get { return ((Position & 0xF0) >> 4); } }

        /// <summary>
        /// The byte location within the page to start read-only access
        /// </summary>
        public int ByteOffset { get { return (Position & 0x0F); } }

        /// <summary>
        /// The number of bits beginning at the POSITION byte and bit to be locked
        /// </summary>
        public int NumberOfBits // SIZE 0000 0000 -> 0: 256bits
        {
            get
            {
                // A byte cannot hold 256, so a SIZE of zero stands for 256 bits. Values 1 to 255
                // are taken as they are.
                if (Size == 0) { return 256; }
                return Size;
            }
        }

        /// <summary>
        /// The number of bytes per page
        /// </summary>
        public int BytesPerPage { get { return (PageControl & 0x0F); } }

        /// <summary>
        /// The number of bytes locked by a lock bit
        /// </summary>
        public int BytesLockedPerLockBit { get { return ((PageControl & 0xF0) >> 4); } }
        #endregion

        #region Constructors

        /// <summary>
        /// Standard constructor
        /// </summary>
        /// <param name="_lockControlTlvBytes">Lock Control TLV bytes</param>
        public LockControlTlv(byte[] _lockControlTlvBytes)
        {
            // The array must be exactly tag, length and three value bytes. A null array throws
            // NullReferenceException here rather than ArgumentException.
            if (_lockControlTlvBytes.Length != 5)
            {
                throw new ArgumentException("Not enough bytes to contain a Lock Control TLV");
            }

            if (_lockControlTlvBytes[0] != 0x01)
            {
                throw new ArgumentException("Bytes do not represent a Lock Control TLV");
            }

            if (_lockControlTlvBytes[1] != 3)
            {
                throw new ArgumentException("Bytes do not represent a Lock Control TLV (Wrong L value)");
            }

            Position = _lockControlTlvBytes[2];
            Size = _lockControlTlvBytes[3];
            PageControl = _lockControlTlvBytes[4];
        }
        #endregion

        #region Methods

        /// <summary>
        /// Gets the absolute byte address (in bytes) of the memory to start applying the READ-ONLY Lock.
        /// </summary>
        /// <returns></returns>
        public int GetByteAddr()
        {
            // BytesPerPage is used as an exponent, so a page holds 2^BytesPerPage bytes. Example:
            // Position 0x3A with PageControl 0x04 gives 3 * 16 + 10 = 58.
            return (int)(PageAddress * Math.Pow(2, BytesPerPage)) + ByteOffset;
        }

        /// <summary>
        /// Gets how many bytes are locked per 1 lock bit
        /// </summary>
        /// <returns></returns>
        public int GetNumBytesLockedPerLockBit()
        {
            // An upper nibble of 4 gives 2^4 = 16 bytes per lock bit.
            return (int)(Math.Pow(2, BytesLockedPerLockBit));
        }

        /// <summary>
        /// Converts the read-only lock this Lock Control TLV stores to a byte array
        /// </summary>
        /// <returns></returns>
        public byte[] ToByteArray()
        {
            // The tag and length match what the constructor requires, so the result can be passed
            // back in.
            return new byte[] { 0x01, 0x03, Position, Size, PageControl };
        }

        #endregion
    }
}
