/*
 * Static helpers for multi-block reads made of 128-byte blocks, each starting with a 2-byte
 * big-endian block number. CheckBlock and CheckBlocks verify those numbers, RemoveFirstBytesBlock
 * strips them to leave the payload, and GetInstanceHfv2 picks the parameter class for a tag type
 * and builds it from the read data. Passing true for _CRCEnable makes both checks return false
 * without looking at the data.
 */
using System;
using System.Collections.Generic;
using TELIDProtocol.Helpers;
using TELIDProtocol.TELIDSensor;
using caltatra.DevTools;
using System.Linq;

namespace TELIDProtocol.TELID.MemMapHf001v2
{
    public class Hf001v2_BlockFunctions
    {
        /// <summary>
        /// The high byte of the block number is expected at [0] and the low byte at [1]; for
        /// example, block 261 must start with 0x01, 0x05.
        /// </summary>
        public static bool CheckBlock(int _blockNum, bool _CRCEnable, byte[] _blockData)
        {
            if (_CRCEnable)
            {
                Tracer.WriteLine("TELID CheckBlock: Wrong CRC");
                return false;
            }

            if (_blockData.Length < 2)
            {
                Tracer.WriteLine("TELID wrong blockdata length");
                return false;
            }

            if (_blockData[0] != (_blockNum & 0xFF00) >> 8)
            {
                Tracer.WriteLine("TELID CheckBlock: Wrong blockNum");
                return false;
            }

            if (_blockData[1] != (_blockNum & 0xFF))
            {
                Tracer.WriteLine("TELID CheckBlock: Wrong blockNum");
                return false;
            }

            return true;

        }



        public static bool CheckBlocks(int _blockStartNum, bool _CRCEnable, byte[] _blockData)
        {
            List<byte> _data = new List<byte>();
            _data.AddRange(_blockData);

            List<byte[]> _blocks = new List<byte[]>();

            // Integer division happens before Ceiling, so a trailing partial block is dropped: 300
            // bytes give 2 blocks, and fewer than 128 bytes give 0 blocks, which passes the check
            // below.
            int _blockCount = Convert.ToInt16(Math.Ceiling((double)(_blockData.Length / 128)));
            for (int i = 0; i < _blockCount; i++)
            {
                _blocks.Add(_data.GetRange(i * 128, 128).ToArray());
            }

            if (_CRCEnable)
            {
                Tracer.WriteLine("TELID CheckBlocks: Wrong CRC");
                return false;
            }

            // The blocks must be numbered consecutively from _blockStartNum; for example, a start
            // of 5 with three blocks expects 5, 6 and 7.
            for (int i = _blockStartNum; i < _blockStartNum + _blocks.Count; i++)
            {
                if (_blocks[i - _blockStartNum][0] != (i & 0xFF00) >> 8)
                {
                    Tracer.WriteLine("TELID CheckBlocks: Wrong blockNum");
                    return false;
                }
                if (_blocks[i - _blockStartNum][1] != (i & 0xFF))
                {
                    Tracer.WriteLine("TELID CheckBlocks: Wrong blockNum");
                    return false;
                }

            }

            return true;
        }



        public static byte[] RemoveFirstBytesBlock(byte[] _dataIn)
        {

            // The same truncating count is used here, so bytes after the last full block,
            // including their first two, stay in the output.
            short _blockCount = Convert.ToInt16(Math.Ceiling((double)(_dataIn.Length / 128)));

            List<int> _bytesToRemove = new List<int>();

            // Indices are collected from the last block to the first, and within each block 1
            // comes before 0, so each RemoveAt leaves the positions still to be removed unshifted.
            // For example, 256 bytes lose 129, 128, 1 and 0 and leave 252 bytes.
            for (int i = _blockCount - 1; i >= 0; i--)
            {
                _bytesToRemove.Add(128 * i + 1);
                _bytesToRemove.Add(128 * i + 0);
            }

            List<byte> _dataOut = new List<byte>();
            _dataOut.AddRange(_dataIn);

            for (int i = 0; i < _bytesToRemove.Count; i++)
            {
                _dataOut.RemoveAt(_bytesToRemove[i]);
            }

            Tracer.WriteLine("TELID BlockNum bytes removed");

            return _dataOut.ToArray();
        }

        /// <summary>
        /// T511 shares TELID312_Parameters, and T382_LT, T521 and T_BAST share TELID322_Parameters.
        /// Only T343_HTK and T354 also receive _telidInfo, and unlisted types throw
        /// ArgumentException.
        /// </summary>
        public static ITELID_Parameters GetInstanceHfv2(TelidInfo _telidInfo, byte[] _readData)
        {
            switch (_telidInfo.EnumType)
            {
                case SupportedTELIDConstants.SupportedTELID_Enum.T312:
                case SupportedTELIDConstants.SupportedTELID_Enum.T511:
                    return new TELID312_Parameters(_readData);
                case SupportedTELIDConstants.SupportedTELID_Enum.T382_LT:
                case SupportedTELIDConstants.SupportedTELID_Enum.T521:
                case SupportedTELIDConstants.SupportedTELID_Enum.T_BAST:
                    return new TELID322_Parameters(_readData);
                case SupportedTELIDConstants.SupportedTELID_Enum.T322_BE:
                    return new TELID322_BE_Parameters(_readData);
                case SupportedTELIDConstants.SupportedTELID_Enum.T332:
                    return new TELID332_Parameters(_readData);
                case SupportedTELIDConstants.SupportedTELID_Enum.T342:
                    return new TELID342_Parameters(_readData);
                case SupportedTELIDConstants.SupportedTELID_Enum.T343_HTK:
                    return new TELID343_02_Parameters(_readData, _telidInfo);
                case SupportedTELIDConstants.SupportedTELID_Enum.T352:
                    return new TELID352_Parameters(_readData);
                case SupportedTELIDConstants.SupportedTELID_Enum.T354:
                    return new TELID354_Parameters(_readData, _telidInfo);
                case SupportedTELIDConstants.SupportedTELID_Enum.T371use:
                    return new TELID371use_Parameters(_readData);
                case SupportedTELIDConstants.SupportedTELID_Enum.T382_TT:
                    return new TELID382_Parameters(_readData);
                case SupportedTELIDConstants.SupportedTELID_Enum.T382i:
                    return new TELID382i_Parameters(_readData);
                default:
                    throw new ArgumentException();
            }
        }
    }


}
