using System;

namespace caltatra.DevTools.DataStructures.NFC.CCBlocks
{
    /// <summary>
    /// Capability container of an NFC Forum tag: magic number, version and access, memory size, features.
    /// </summary>
    public abstract class CCBlock_Base
    {
        #region Fields
        protected const byte MagicNumber = 0xE1;

        public byte[] CCBytes;
        /// <summary>
        /// Bytes of the data area (the CC's size field times 8).
        /// </summary>
        public int MemoryInBytes;
        public bool IsWriteDisabled;
        #endregion

        protected CCBlock_Base(byte[] _ccBytes)
        {
            // Only the first 4 bytes are copied. Longer input is allowed so type 5 can read its
            // 8-byte form.
            if (_ccBytes == null || _ccBytes.Length < 4) { throw new ArgumentException("4 CC bytes expected"); }
            CCBytes = new byte[4];
            Array.Copy(_ccBytes, CCBytes, 4);
            // Byte 2 is the size in units of 8, at most 255 * 8 = 2040. Example: 0x6D -> 872
            // bytes.
            MemoryInBytes = CCBytes[2] * 8;
        }
    }

    /// <summary>
    /// CC of a type 2 tag (block 3): E1, version 1.x, size/8, access (0x00 read and write, 0x0F read only).
    /// </summary>
    public class CCblock_NfcType2 : CCBlock_Base
    {
        public CCblock_NfcType2(byte[] _ccBytes) : base(_ccBytes)
        {
            // The version must be 1.x: the high nibble must be 1, the minor nibble is free.
            if (CCBytes[0] != MagicNumber || (CCBytes[1] & 0xF0) != 0x10)
            {
                throw new ArgumentException("No NDEF capability container");
            }
            // Any non-zero low nibble of the access byte counts as write-disabled. The read-access
            // nibble is not checked.
            IsWriteDisabled = (CCBytes[3] & 0x0F) != 0x00;
        }

        public static byte[] GetDefaultCcBlockBytes(int _memorySizeBytes)
        {
            // The size is cut to a multiple of 8 and taken modulo 256 after dividing: 888 -> 0x6F,
            // but 2048 -> 0x00.
            return new byte[] { MagicNumber, 0x10, (byte)(_memorySizeBytes / 8), 0x00 };
        }
    }

    /// <summary>
    /// CC of a type 5 tag (block 0): E1, version 1.x with read/write access bits, size/8, features. A tag over 2040 bytes
    /// has the 8-byte form (blocks 0 and 1): size byte 00, then two bytes RFU and size/8 in the last two bytes, MSB first.
    /// </summary>
    public class CCblock_NfcType5 : CCBlock_Base
    {
        public CCblock_NfcType5(byte[] _ccBytes) : base(_ccBytes)
        {
            // Magic E1 or E2. Bits 7-6 of byte 1 must be 01, version 1.
            if ((CCBytes[0] != MagicNumber && CCBytes[0] != 0xE2) || (CCBytes[1] & 0xC0) != 0x40)
            {
                throw new ArgumentException("No NDEF capability container");
            }
            // The lowest two bits of byte 1 are write access; any non-zero value disables writing.
            IsWriteDisabled = (CCBytes[1] & 0x03) != 0x00;
            // Size byte 00 marks the 8-byte form. With only 4 bytes given, MemoryInBytes stays 0.
            if (CCBytes[2] == 0x00 && _ccBytes.Length >= 8)
            {
                CCBytes = new byte[8];
                Array.Copy(_ccBytes, CCBytes, 8);
                // Example: bytes 6 and 7 = 01 00 -> 256 * 8 = 2048 bytes.
                MemoryInBytes = ((CCBytes[6] << 8) | CCBytes[7]) * 8;
            }
        }

        /// <param name="_referenceIC">IC reference of the tag (GetSystemInfo); not needed for the CC written here</param>
        public static byte[] GetDefaultCcBlockBytes(int _memorySizeBytes, byte _referenceIC)
        {
            // 2040 bytes -> 0xFF still fits the 4-byte form. 2048 -> 256 needs the 8-byte form
            // ending in 01 00.
            int size8 = _memorySizeBytes / 8;
            if (size8 <= 0xFF)
            {
                return new byte[] { MagicNumber, 0x40, (byte)size8, 0x00 };
            }
            return new byte[] { MagicNumber, 0x40, 0x00, 0x00, 0x00, 0x00, (byte)(size8 >> 8), (byte)size8 };
        }
    }
}
