using System;
using System.Collections.Generic;
using System.Linq;

namespace caltatra.DevTools.DataStructures.NFC.TLV_Blocks
{
    /// <summary>
    /// Represents a Memory Control TLV record as per the NFC specification
    /// </summary>
    public class MemoryControlTlv
    {
        #region Declarations etc.

        /// <summary>
        /// Raw value bytes are kept unchanged so ToByteArray reproduces the input.
        /// </summary>
        private byte Position;
        private byte Size;
        private byte PartialPageControl;

        /// <summary>
        /// The page number up to which read-only memory space is reserved.
        /// </summary>
        public int PageAddress { get { return ((Position & 0xF0) >> 4); } }

        /// <summary>
        /// The byte location within the page up to which read-only
        /// memory space is reserved.
        /// </summary>
        public int ByteOffset { get { return (Position & 0x0F); } }

        /// <summary>
        /// The number of bytes reserved
        /// </summary>
        public int NumberOfBytes
        {
            get
            {
                // Zero stands for 256, the one count a byte cannot hold directly.
                if (Size == 0)
                {
                    return 256;
                }
                return Size;
            }
        }

        /// <summary>
        /// The number of bytes per page (2^bytesPerPage)
        /// </summary>
        public int BytesPerPage { get { return (PartialPageControl & 0x0F); } }

        /// <summary>
        /// This list contains all of the bytes to write to the reserved space which this TLV declares, held in memory until its total data length is equal to NumberOfBytes
        /// </summary>
        public List<byte> ControlledContentBytes = new List<byte>();
        #endregion

        #region Constructors

        /// <summary>
        /// Standard contructor
        /// </summary>
        /// <param name="_memControlTlvBytes"></param>
        public MemoryControlTlv(byte[] _memControlTlvBytes)
        {
            // The array must be exactly tag, length and three value bytes. Any other length is
            // rejected, longer arrays included.
            if (_memControlTlvBytes.Length != 5)
            {
                throw new ArgumentException("Not enough bytes to contain a Memory Control TLV");
            }

            if (_memControlTlvBytes[0] != 0x02)
            {
                throw new ArgumentException("Bytes do not represent a Memory Control TLV");
            }

            if (_memControlTlvBytes[1] != 3)
            {
                throw new ArgumentException("Bytes do not represent a Memory Control TLV (Wrong L value)");
            }

            Position = _memControlTlvBytes[2];
            Size = _memControlTlvBytes[3];
            PartialPageControl = _memControlTlvBytes[4];
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the absolute byte address (in bytes) which READ-ONLY space has been reserved for.
        /// </summary>
        /// <returns></returns>
        public int GetByteAddr()
        {
            // This uses the same layout as the Lock Control TLV. Position 0x3A with a lower nibble
            // of 4 gives 3 * 16 + 10 = 58.
            return (int)(PageAddress * Math.Pow(2, BytesPerPage)) + ByteOffset;
        }

        /// <summary>
        /// Converts the read-only space reservation record this Memory Control TLV stores to a byte array
        /// </summary>
        /// <returns></returns>
        public byte[] ToByteArray()
        {
            return new byte[] { 0x02, 0x03, Position, Size, PartialPageControl };
        }

        /// <summary>
        /// Used for determining whether or not a byte the NFC reader is reading, belongs to this Memory Control TLV in terms of reserving READ-ONLY space or not
        /// </summary>
        /// <param name="_readByteAddrFrom0">Current byte which is being read (Starts from byte 0)</param>
        /// <returns></returns>
        public bool GetIsCurrentDataInControlledBlock(int _readByteAddrFrom0)
        {
            // This is true only inside the half-open range from GetByteAddr() to GetByteAddr() +
            // NumberOfBytes, and only while the list is not yet full. Example: address 58 with 4
            // bytes covers 58 to 61. Once four bytes are held, 59 also returns false.
            if (_readByteAddrFrom0 >= GetByteAddr() && _readByteAddrFrom0 < GetByteAddr() + NumberOfBytes && ControlledContentBytes.Count < NumberOfBytes)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Will ensure equal to or no more than NumberOfBytes will be stored in the ControlledContentBytes List.
        /// The bytes added to the ControlledContentBytes List will be removed from the source list
        /// </summary>
        /// <param name="_readBytes">Source list of bytes to add and remove from</param>
        public void AddControlledContentBytesAndRemoveFromSource(ref List<byte> _readBytes)
        {
            // Bytes are taken from the front of the source in order. If the source runs out first,
            // the list stays partly filled and a later call continues filling it.
            while (ControlledContentBytes.Count < NumberOfBytes)
            {
                if (_readBytes.Count <= 0)
                {
                    break;
                }
                else
                {
                    // Index 0 must be read before it is removed. Swapping these two lines would
                    // lose that byte.
                    ControlledContentBytes.Add(_readBytes[0]);
                    _readBytes.RemoveAt(0);
                }
            }
        }
        #endregion
    }
}
