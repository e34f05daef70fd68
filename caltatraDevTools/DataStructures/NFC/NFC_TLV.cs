using System;
using System.Collections.Generic;
using System.Linq;
using caltatra.DevTools.DataStructures.NFC.TLV_Blocks;

namespace caltatra.DevTools.DataStructures.NFC
{
    /// <summary>
    /// Represents a TLV (Tag, Length, Value) record as per the NFC specification
    /// </summary>
    public class NFC_TLV
    {
        #region Declarations and Constructors

        /// <summary>
        /// Tag "T" (NULL TLV)
        /// </summary>
        public const byte T_NullTLV = 0x00;

        /// <summary>
        /// Tag "T" (Lock Control TLV)
        /// </summary>
        public const byte T_LockControlTLV = 0x01;

        /// <summary>
        /// Tag "T" (Memory Control TLV)
        /// </summary>
        public const byte T_MemoryControlTLV = 0x02;

        /// <summary>
        /// Tag "T" (NDEF Message TLV)
        /// </summary>
        public const byte T_NdefMessageTLV = 0x03;

        /// <summary>
        /// Tag "T" (NDEF File Control TLV)
        /// </summary>
        public const byte T_NdefFileControlTLV = 0x04;

        /// <summary>
        /// Tag "T" (Proprietary File Control TLV)
        /// </summary>
        public const byte T_ProprietaryFileControlTLV = 0x05;

        /// <summary>
        /// Tag "T" (Proprietary TLV)
        /// </summary>
        public const byte T_ProprietaryTLV = 0xFD;

        /// <summary>
        /// Tag "T" (Terminator TLV)
        /// </summary>
        public const byte T_TerminatorTLV = 0xFE;

        /// <summary>
        /// Tag "T"
        /// </summary>
        public byte T;
        /// <summary>
        /// Length "L"
        /// </summary>
        public int L;
        /// <summary>
        /// Value "V"
        /// </summary>
        public byte[] V;

        /// <summary>
        /// Standard Constructor
        /// </summary>
        /// <param name="_t">"T"</param>
        /// <param name="_v">"V"</param>
        public NFC_TLV(byte _t, byte[] _v)
        {
            T = _t;
            // Null _v throws. L always matches V here, even for NULL and Terminator tags, whose
            // ToByteArray writes only T.
            L = _v.Length;
            V = _v;
        }

        /// <summary>
        /// Convenience constructor which allows the easy conversion of LockControlTlv objects to a general NFC_TLV object
        /// </summary>
        /// <param name="_lockControlTlv">The TLV to convert</param>
        public NFC_TLV(LockControlTlv _lockControlTlv)
            : this(_lockControlTlv.ToByteArray())
        { }

        /// <summary>
        /// Convenience constructor which allows the easy conversion of MemoryControlTlv objects to  general NFC_TLV object
        /// </summary>
        /// <param name="_memControlTlv">The TLV to convert</param>
        public NFC_TLV(MemoryControlTlv _memControlTlv)
            : this(_memControlTlv.ToByteArray())
        { }

        /// <summary>
        /// Convenience constructor which allows the easy conversion of NdefMessageTlv objects to  general NFC_TLV object
        /// </summary>
        /// <param name="_ndefMessageTlv">The TLV to convert</param>
        public NFC_TLV(NdefMessageTlv _ndefMessageTlv)
            : this(_ndefMessageTlv.ToByteArray())
        { }

        /// <summary>
        /// Convenience constructor which allows the easy conversion of NullTlv objects to  general NFC_TLV object
        /// </summary>
        /// <param name="_nullTlv">The TLV to convert</param>
        public NFC_TLV(NullTlv _nullTlv)
            : this(_nullTlv.ToByteArray())
        { }

        /// <summary>
        /// Convenience constructor which allows the easy conversion of TerminatorTlv objects to  general NFC_TLV object
        /// </summary>
        /// <param name="_terminatorTlv">The TLV to convert</param>
        public NFC_TLV(TerminatorTlv _terminatorTlv)
            : this(_terminatorTlv.ToByteArray())
        { }
        #endregion

        /// <summary>
        /// Convenience constructor which converts a byte array to a NFC_TLV object
        /// </summary>
        /// <param name="_tlvBytes">The byte array to convert. The bytes at the start of the array will be used to interpret
        /// the TLV</param>
        public NFC_TLV(byte[] _tlvBytes)
        {
            if (_tlvBytes == null)
            {
                throw new ArgumentNullException("_tlvBytes parameter cannot be null");
            }

            if (_tlvBytes.Length < 1)
            {
                throw new ArgumentException("Min length of _tlvBytes is 1");
            }

            T = _tlvBytes[0];

            // A single byte leaves L at 0. Only NULL and Terminator then pass; the other tags fail
            // the length check below.
            if (_tlvBytes.Length > 1)
            {
                // An L byte of 0xFF flags the three-byte form: FF, then the length MSB first.
                // Example: 03 FF 01 2C -> L = 300, with the value from index 4.
                if (_tlvBytes[1] < 0xFF)
                {
                    L = _tlvBytes[1];
                }
                else
                {
                    if (_tlvBytes.Length < 4)
                    {
                        throw new ArgumentException("Not enough bytes for TLV!");
                    }
                    L = _tlvBytes[2] * 256 + _tlvBytes[3];
                }
            }

            switch (T)
            {
                #region 0x00/0xFE: 1 byte (NULL/Terminator TLV)
                case T_NullTLV:
                case T_TerminatorTLV:
                    {
                        // These tags have no L or V. A byte read above as L belongs to the next
                        // TLV and is discarded.
                        L = 0;
                        V = new byte[0];
                        break;
                    }
                #endregion

                #region 0x01/0x02/0x03/0xFD: X bytes
                case T_LockControlTLV:
                case T_MemoryControlTLV:
                case T_NdefMessageTLV:
                case T_ProprietaryTLV:
                    {
                        if (L < 0xFF)
                        {
                            if (_tlvBytes.Length < L + 2)
                            {
                                throw new ArgumentException("Not enough bytes");
                            }
                        }
                        else
                        {
                            if (_tlvBytes.Length < L + 4)
                            {
                                throw new ArgumentException("Not enough bytes");
                            }
                        }
                        // Bytes after this TLV are ignored, so the array may hold the following
                        // TLVs.
                        V = new byte[L];
                        for (int i = 0; i < V.Length; i++)
                        {
                            if (L < 0xFF)
                            {
                                V[i] = _tlvBytes[i + 2];
                            }
                            else
                            {
                                V[i] = _tlvBytes[i + 4];
                            }
                        }
                        break;
                    }
                #endregion

                #region 0x04/0x05: 8 bytes
                case T_NdefFileControlTLV:
                case T_ProprietaryFileControlTLV:
                    {
                        // File control TLVs are always taken as 6 value bytes, whatever the L byte
                        // says, so TotalByteLength is 8.
                        L = 6;
                        if (_tlvBytes.Length < L + 2)
                        {
                            throw new ArgumentException("Not enough bytes");
                        }
                        V = new byte[L];
                        for (int i = 0; i < V.Length; i++)
                        {
                            if (L < 0xFF)
                            {
                                V[i] = _tlvBytes[i + 2];
                            }
                        }
                        break;
                    }
                #endregion

                // Unknown tags throw, which ends GetTlvList at that point.
                default: throw new ArgumentException("T value not supported");
            }
        }

        #region Properties

        /// <summary>
        /// Gets the total byte length of the TLV including the T L and V bytes
        /// </summary>
        public int TotalByteLength
        {
            get
            {
                switch (T)
                {
                    case T_NullTLV:
                    case T_TerminatorTLV:
                        {
                            return 1;
                        }

                    case T_LockControlTLV:
                    case T_MemoryControlTLV:
                    case T_NdefMessageTLV:
                    case T_NdefFileControlTLV:
                    case T_ProprietaryFileControlTLV:
                    case T_ProprietaryTLV:
                        {
                            // Uses the same boundary as ToByteArray. L = 254 -> 256 bytes; L = 300
                            // -> 304 bytes (FF plus two length bytes).
                            if (L <= 0xFE)
                            {
                                return 2 + L;
                            }
                            else
                            {
                                return 4 + L;
                            }
                        }
                    default: return -1;
                }
            }
        }

        /// <summary>
        /// Returns true, if this is a NULL TLV, otherwise false
        /// </summary>
        public bool IsNullTLV { get { return T == T_NullTLV; } }

        /// <summary>
        /// Returns true, if this is a Terminator TLV, otherwise false
        /// </summary>
        public bool IsTerminatorTLV { get { return T == T_TerminatorTLV; } }

        /// <summary>
        /// Returns true, if this is a Lock Control TLV, otherwise false
        /// </summary>
        public bool IsLockControlTLV { get { return T == T_LockControlTLV; } }

        /// <summary>
        /// Returns true, if this is a Memory Control TLV, otherwise false
        /// </summary>
        public bool IsMemoryControlTLV { get { return T == T_MemoryControlTLV; } }

        /// <summary>
        /// Returns true, if this is a NDEF Message TLV, otherwise false
        /// </summary>
        public bool IsNdefMessageTLV { get { return T == T_NdefMessageTLV; } }

        /// <summary>
        /// Returns true, if this is a Proprietary TLV, otherwise false
        /// </summary>
        public bool IsProprietaryTLV { get { return T == T_ProprietaryTLV; } }

        /// <summary>
        /// Returns true, if this is a NDEF File Control TLV, otherwise false
        /// </summary>
        public bool IsNdefFileControlTLV { get { return T == T_NdefFileControlTLV; } }

        /// <summary>
        /// Returns true, if this is a Proprietary File Control TLV, otherwise false
        /// </summary>
        public bool IsProprietaryFileControlTLV { get { return T == T_ProprietaryFileControlTLV; } }
        #endregion

        #region Methods

        /// <summary>
        /// Returns the raw bytes in this TLV object (for example, a byte set such
        /// as "0x01 0x03 0x10 0x70 0x33"). This will be the actual TLV (T,L,V)
        /// bytes which are used for communicating with a physical tag.
        /// </summary>
        /// <returns></returns>
        public byte[] ToByteArray()
        {
            List<byte> output = new List<byte>();
            output.Add(T);

            switch (T)
            {
                case T_NullTLV:
                case T_TerminatorTLV:
                    {
                        return output.ToArray();
                    }

                default:
                    {
                        // 0xFF cannot be a one-byte length because it flags the three-byte form.
                        if (L < 0xFF) // 0-254
                        {
                            output.Add((byte)L);
                        }
                        else // 255+ (0xFF+)
                        {
                            output.Add(0xFF);
                            // MSB first: 300 -> FF 01 2C. Bits above 0xFFFF are lost.
                            output.Add((byte)((L & 0xFF00) >> 8));
                            output.Add((byte)(L & 0xFF));
                        }
                        // V is written as is; L is not checked against V's length.
                        output.AddRange(V);
                        return output.ToArray();
                    }
            }
        }

        /// <summary>
        /// Gets the total byte length of a TLV from a byte array, including the T L and V bytes
        /// </summary>
        /// <param name="_byteArray">The byte array containing the TLV to get the total byte length from</param>
        /// <returns>If the TLV is of unknown type, it will return -1</returns>
        public static int GetTlvTotalLength(byte[] _byteArray)
        {
            if (_byteArray == null)
            {
                throw new ArgumentNullException();
            }

            // An empty array is treated like an unknown tag.
            if (_byteArray.Length == 0)
            {
                return -1;
            }

            switch (_byteArray[0])
            {
                case T_NullTLV:
                case T_TerminatorTLV:
                    {
                        return 1;
                    }

                case T_LockControlTLV:
                case T_MemoryControlTLV:
                case T_NdefMessageTLV:
                case T_NdefFileControlTLV:
                case T_ProprietaryFileControlTLV:
                case T_ProprietaryTLV:
                    {
                        if (_byteArray.Length > 1)
                        {
                            if (_byteArray[1] < 0xFF)
                            {
                                // Example: 03 10 -> 18 bytes.
                                return 2 + _byteArray[1];
                            }
                            else
                            {
                                // Long form with the length bytes missing: only the 4 header bytes
                                // are counted.
                                if (_byteArray.Length < 4)
                                {
                                    return 4;
                                }
                                // Example: 03 FF 01 2C -> 304 bytes.
                                return 4 + _byteArray[2] * 256 + _byteArray[3];
                            }
                        }
                        // Only the T byte is present, so the length is unknown; the long header
                        // size is returned.
                        return 4;
                    }
                default: return -1;
            }
        }

        /// <summary>
        /// Convenience method to convert a byte array containing multiple valid TLV records, into an organised NFC_TLV array.
        /// The bytes must be sequential TLV bytes to be converted correctly.
        /// </summary>
        /// <param name="_byteArray">Sequential TLV bytes</param>
        /// <returns></returns>
        public static NFC_TLV[] GetTlvList(byte[] _byteArray)
        {
            if (_byteArray == null)
            {
                throw new ArgumentNullException();
            }

            List<NFC_TLV> output = new List<NFC_TLV>();
            List<byte> remainingBytes = new List<byte>();
            // Working copy, so the caller's array is never changed.
            remainingBytes.AddRange(_byteArray);

            while (remainingBytes.Count > 0)
            {
                try
                {
                    // Each pass parses from the start of what is left and copies the whole
                    // remainder.
                    output.Add(new NFC_TLV(remainingBytes.ToArray()));

                    // Stop at terminator TLV
                    if (output[output.Count - 1].T == NFC_TLV.T_TerminatorTLV)
                    {
                        // Stop at the terminator TLV
                        break;
                    }

                    // Removes exactly the bytes just parsed: 1 for NULL, 8 for file control, 2 + L
                    // or 4 + L otherwise.
                    remainingBytes.RemoveRange(0, output[output.Count - 1].TotalByteLength);
                }
                catch
                {
                    // Reading has failed for some reason (incorrect format?)
                    // So clear the remaining bytes and end the loop
                    remainingBytes.Clear();
                }
            }

            // On a parse error the TLVs read before it are still returned; the rest is dropped.
            return output.ToArray();
        }

        /// <summary>
        /// Gets the NDEF Messages TLVs from the byte array. If no NDEF messages are found, an empty array is returned
        /// </summary>
        /// <param name="_byteArray">Byte array containing stream of TLV records</param>
        /// <returns></returns>
        public static NdefMessageTlv[] GetNdefMessages(byte[] _byteArray)
        {
            // Reading stops at the first Terminator TLV, so NDEF TLVs after it are not found.
            NFC_TLV[] tlvs = GetTlvList(_byteArray);
            List<NdefMessageTlv> output = new List<NdefMessageTlv>();
            for (int i = 0; i < tlvs.Length; i++)
            {
                if (tlvs[i].IsNdefMessageTLV)
                {
                    // Each NDEF TLV is passed on as its serialized bytes.
                    output.Add(new NdefMessageTlv(tlvs[i].ToByteArray()));
                }
            }
            return output.ToArray();
        }

        /// <summary>
        /// Finds from the byte array, whether the first TLV record bytes start a NFC NDEF TLV record or not
        /// </summary>
        /// <param name="_firstTlvBytes">Byte array to check</param>
        /// <returns>True, if a NDEF TLV is see, otherwise false</returns>
        public static bool IsNdefMessageTLVStart(byte[] _firstTlvBytes)
        {
            try
            {
                return NdefMessageTlv.GetNdefMessageDataLength(_firstTlvBytes) >= 0;
            }
            catch
            {
                // AArgumentException will be thrown if T is incorrect, or L is a negative number
                // ArgumentNullException will be thrown if the array is null
            }
            // Reached only when the check threw. Every exception type ends here as false, not only
            // the two named above.
            return false;
        }
        #endregion
    }
}
