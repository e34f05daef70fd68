/*
 * Handles the two-byte header that starts each 128-byte TELID block when CRC is off: the block
 * number, high byte first, followed by 126 data bytes. addFirstBytesBlock inserts these headers
 * into raw data, and removeFirstBytesBlock strips them again. CheckBlock and CheckBlocks compare
 * the headers received with the expected block numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using caltatra.DevTools;

namespace TELIDProtocol
{
    public class TELIDBlock
    {
        /// <summary>
        /// Checks whether block number and CRC setting are correct
        /// </summary>
        /// <param name="_blockNum"></param>
        /// <param name="_blockData"></param>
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

            // Only the low 16 bits of _blockNum are compared; for example, block 300 must start
            // with 0x01, 0x2C.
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
            List<byte> blockDataList = new List<byte>();
            blockDataList.AddRange(_blockData);
            List<byte[]> blockDatas = new List<byte[]>();
            Int16 blockCount = (Convert.ToInt16(Math.Ceiling((double)(_blockData.Length / 128))));
            for (int blockNum = 0; blockNum < blockCount; blockNum++)
            {
                // Each slice is the 128 bytes at blockNum * 128, and the headers must count up
                // from _blockStartNum. For example, start 7 with 256 bytes expects headers 0x00
                // 0x07 and then 0x00 0x08.
                blockDatas.Add(blockDataList.GetRange(blockNum * 128, 128).ToArray());
            }


            if (_CRCEnable)
            {
                Tracer.WriteLine("TELID CheckBlocks: Wrong CRC");
                return false;
            }

            for (int blockNum = _blockStartNum; blockNum < (_blockStartNum + blockDatas.Count); blockNum++)
            {
                if (blockDatas[blockNum - _blockStartNum][0] != (blockNum & 0xFF00) >> 8)
                {
                    Tracer.WriteLine("TELID CheckBlocks: Wrong blockNum");
                    return false;
                }
                if (blockDatas[blockNum - _blockStartNum][1] != (blockNum & 0xFF))
                {
                    Tracer.WriteLine("TELID CheckBlocks: Wrong blockNum");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Removes BlockNum bytes from TELIDdata.
        /// Use when CRCEnable is off.
        /// </summary>
        /// <param name="_dataIn"></param>
        /// <returns></returns>
        public static byte[] removeFirstBytesBlock(byte[] _dataIn)
        {            
            Int16 blockCount = (Convert.ToInt16(Math.Ceiling((double)(_dataIn.Length / 128))));
            List<int> removeIndices = new List<int>();
            // Indices are collected from the last block backwards, and within a block index 1
            // comes before index 0, so each RemoveAt leaves the earlier positions unchanged. For
            // 256 bytes the removal order is 129, 128, 1, 0, leaving 252 bytes.
            for (int block = blockCount - 1; block >= 0; block--)
            {
                removeIndices.Add(128 * block + 1);
                removeIndices.Add(128 * block + 0);
            }
            List<byte> dataInList = new List<byte>();
            dataInList.AddRange(_dataIn);
            for (int index = 0; index < removeIndices.Count; index++)
            {
                dataInList.RemoveAt(removeIndices[index]);
            }

            Tracer.WriteLine("TELID BlockNum bytes removed");
            return dataInList.ToArray();
        }

        /// <summary>
        /// Adds BlockNum bytes to TELIDdata.
        /// Use when CRCEnable is off
        /// </summary>
        /// <param name="_dataIn"></param>
        /// <returns></returns>
        public static byte[] addFirstBytesBlock(int _startBlock, bool _CRCEnable, byte[] _dataIn)
        {
            // Input must be whole 126-byte blocks; an empty array passes this check and comes back
            // empty.
            if ((_dataIn.Length % 126) != 0)
            {
                Tracer.WriteLine("TELID data to add BlockNum not a multiple of 126");
                throw new Exception("Data must be a number of 126 Bytes block");
            }
            int blockCount = _dataIn.Length / 126;
            List<byte> dataList = new List<byte>();
            dataList.AddRange(_dataIn);
                                    
            // With CRC enabled, the data comes back as an unchanged copy.
            if (!_CRCEnable)
            {
                // Working backwards keeps blockNum * 126 pointing at the start of that block's
                // data as it was in the input. Inserting the low byte and then the high byte at
                // the same index leaves the high byte first. Example: 252 bytes starting at block
                // 5 become 256 bytes, with 0x00 0x05 at index 0 and 0x00 0x06 at index 128.
                for (int blockNum = blockCount - 1; blockNum >= 0; blockNum--)
                {
                    dataList.Insert(blockNum * 126, (byte)((_startBlock + blockNum) & 0xFF));
                    dataList.Insert(blockNum * 126, (byte)(((_startBlock + blockNum) & 0xFF00) >> 8));
                }
            }

            Tracer.WriteLine("TELID BlockNum bytes added");
            return dataList.ToArray();
        }
    }
}
