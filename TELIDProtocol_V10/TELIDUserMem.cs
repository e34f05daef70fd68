/*
 * Turns a user text string into the blocks written to a device's user memory, and turns bytes read
 * back into text. The constructor fixes the block count, the block size (taken from the option
 * byte) and whether CRC is on. ToArrays splits the ASCII text by that block size, while
 * SetBlockBytes or SetBytes collect read data that GetUserText decodes. The block size is shared
 * state: SetBlockBytes overwrites it with each chunk's length, and that selects the decoding path
 * in both GetUserText overloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using caltatra.DevTools;
using caltatra.DevTools.Converter;
using TELIDProtocol.TELID;
using TELIDProtocol.TELID.MemMapHf001v2;

namespace TELIDProtocol
{
    public class TELIDUserMem
    {

        #region Fields

        /// <summary>
        /// Read only by ToArrays, for the technology type. The parameterless constructor leaves it
        /// null, so ToArrays needs the other constructor unless CRC is on or there are no blocks.
        /// </summary>
        private readonly TelidInfo m_TELID;

        private readonly int m_numUserBlocks;
        private int m_blockSize;
        private readonly string m_userText;
        private readonly bool m_crcEnable;
        /// <summary>
        /// Read bytes accumulate across SetBlockBytes and SetBytes calls and are never cleared.
        /// </summary>
        private readonly List<byte> m_dataRead;

        #endregion

        #region Properties

        public int BlockSize
        {
            get { return m_blockSize; }
            set { m_blockSize = value; }
        }

        #endregion

        #region Constructors

        public TELIDUserMem()
        {
            m_numUserBlocks = 1;
            m_blockSize = 128;
            m_userText = "";
            m_crcEnable = false;
            m_dataRead = new List<byte>();

            Tracer.WriteLine("TELIDUserMem initialized");
        }

        public TELIDUserMem(TelidInfo _TELID, int _userMemSizeBlocks, byte _optionBits, string _userText, bool _crcEnable = false)
        {
            m_TELID = _TELID;
            m_numUserBlocks = _userMemSizeBlocks;

            // The block size sits in the top three option bits. Only the value 4 (option byte
            // 0x80–0x9F) means 64-byte blocks; every other value, including 0, means 128. For
            // example, 0x85 gives 4 and 64, while 0xA0 gives 5 and 128.
            int blockSizeInOptBits = (_optionBits & 0xE0) >> 5;
            if (blockSizeInOptBits == 0x04)
                m_blockSize = 64;
            else
                m_blockSize = 128;

            m_userText = _userText;
            m_crcEnable = _crcEnable;
            m_dataRead = new List<byte>();

            Tracer.WriteLine("TELIDUserMem initialized");
        }

        #endregion
        #region Class Methods

        /// <summary>
        /// Returns an empty list when CRC is on or the block count is not positive. A block size
        /// other than 64 or 128 also yields an empty list.
        /// </summary>
        public List<byte[]> ToArrays(int _blockAddr)
        {
            List<byte[]> ListWriteBytes = new List<byte[]>();
            if (m_crcEnable)
                return ListWriteBytes; // no UserMem permitted when CRC_EN==1

            if (m_numUserBlocks <= 0)
                return ListWriteBytes;

            // NFC devices get a single array of the text's ASCII bytes cut to 37, with no padding
            // and regardless of the block count.
            if (m_TELID.TelidTechno == TelidTechnologyType.Nfc)
            {
                var userBytes = new List<byte>();
                userBytes.AddRange(ASCII.ToByteArray(m_userText));
                while (userBytes.Count > 37)
                {
                    userBytes.RemoveAt(userBytes.Count - 1);
                }
                ListWriteBytes.Add(userBytes.ToArray());
            }
            else
            {
                switch (m_blockSize)
                {
                    case 64:
                        var userBytes64 = new List<byte>();
                        List<byte> userStr64 = new List<byte>();
                        userStr64.AddRange(ASCII.ToByteArray(m_userText));

                       // 64-byte blocks carry text only. A text of up to 64 bytes fills one block
                       // padded with zeros, and an empty text gives one all-zero block.
                       if(userStr64.Count <= 64)
                        {
                            userBytes64.AddRange(userStr64);
                            while (userBytes64.Count < 64)
                                userBytes64.Add(0);
                            if (userBytes64.Count == 64)
                                ListWriteBytes.Add(userBytes64.ToArray());

                        }
                        else
                        {
                            // Longer text is cut into ceil(n/64) blocks, and needing more blocks
                            // than are available throws. For example, 100 bytes give 2 blocks: the
                            // first 64 bytes, then 36 bytes plus 28 zeros.
                            int blocksUsed = Convert.ToInt32(Math.Ceiling(userStr64.Count / 64.0));

                            if(blocksUsed > m_numUserBlocks)
                            {
                                throw new Exception("Not enough User Blocks");
                            }

                            for(int i = 0; i < blocksUsed; i++)
                            {
                                userBytes64.Clear();
                                if(userStr64.Count > 64)
                                {
                                    userBytes64.AddRange(userStr64.GetRange(0, 64));
                                    userStr64.RemoveRange(0, 64);
                                }
                                else
                                {
                                    userBytes64.AddRange(userStr64);
                                }
                                while (userBytes64.Count < 64)
                                    userBytes64.Add(0);
                                if (userBytes64.Count == 64)
                                    ListWriteBytes.Add(userBytes64.ToArray());
                            }

                        }

                        // Remaining user blocks are written as all-zero blocks, so whenever the
                        // text fits the list holds m_numUserBlocks entries.
                        while (ListWriteBytes.Count < m_numUserBlocks)
                            ListWriteBytes.Add(new byte[64]);

                        break;
                    case 128:
                        var userBytes128 = new List<byte>();
                        List<byte> userStr128 = new List<byte>();
                        userStr128.AddRange(ASCII.ToByteArray(m_userText));

                        // 128-byte blocks start with their own block address, high byte first,
                        // which leaves 126 bytes for text.
                        if (userStr128.Count <= 126)
                        {
                            userBytes128.Add((byte)((_blockAddr & 0xFF00) >> 8));
                            userBytes128.Add((byte)(_blockAddr & 0xFF));
                            userBytes128.AddRange(userStr128);
                            while (userBytes128.Count < 128)
                                userBytes128.Add(0);
                            if (userBytes128.Count == 128)
                                ListWriteBytes.Add(userBytes128.ToArray());
                        }
                        else
                        {
                            // Text over 126 bytes spans ceil(n/126) blocks at consecutive
                            // addresses from _blockAddr. For example, 200 bytes from address
                            // 0x0010 give block 0x0010 with 126 bytes and block 0x0011 with 74
                            // bytes plus 52 zeros.
                            int blocksUsed = Convert.ToInt32(Math.Ceiling(userStr128.Count / 126.0));

                            if (blocksUsed > m_numUserBlocks)
                            {
                                throw new Exception("Not enough User Blocks");
                            }

                            for (int i = 0; i < blocksUsed; i++)
                            {
                                userBytes128.Clear();
                                userBytes128.Add((byte)(((_blockAddr + i) & 0xFF00) >> 8));
                                userBytes128.Add((byte)((_blockAddr + i) & 0xFF));
                                if (userStr128.Count > 126)
                                {
                                    userBytes128.AddRange(userStr128.GetRange(0, 126));
                                    userStr128.RemoveRange(0, 126);
                                }
                                else
                                {
                                    userBytes128.AddRange(userStr128);
                                }
                                while (userBytes128.Count < 128)
                                    userBytes128.Add(0);
                                if (userBytes128.Count == 128)
                                    ListWriteBytes.Add(userBytes128.ToArray());
                            }

                            
                        }

                        // At least one block exists at this point, so the last block's stored
                        // address is the base for the padding blocks, which carry only their
                        // address. With 3 user blocks, the example above adds block 0x0012.
                        int curAddr = ListWriteBytes[ListWriteBytes.Count - 1][0] * 256 + ListWriteBytes[ListWriteBytes.Count - 1][1];
                        while(ListWriteBytes.Count < m_numUserBlocks)
                        {
                            curAddr++;
                            var bytes = new byte[128];
                            bytes[0] = (byte)((curAddr & 0xFF00) >> 8);
                            bytes[1] = (byte)(curAddr & 0xFF);
                            ListWriteBytes.Add(bytes);

                        }

                        break;
                    default:
                        break;
                }
            }

            Tracer.WriteLine("TELIDUserMem ToArrays");
            return ListWriteBytes;
        }

        /// <summary>
        /// Appends one read chunk and takes its length as the block size. A 64-byte chunk therefore
        /// switches decoding to the 64 path, and the last chunk's length wins.
        /// </summary>
        public void SetBlockBytes(byte[] _dataRead)
        {
            m_dataRead.AddRange(_dataRead);
            m_blockSize = _dataRead.Length;
        }

        /// <summary>
        /// Appends without touching the block size.
        /// </summary>
        public void SetBytes(byte[] _dataRead)
        {
            m_dataRead.AddRange(_dataRead);
        }

        /// <summary>
        /// With 64-byte blocks, all collected bytes are decoded as they are. With 128-byte blocks,
        /// the text is decoded after Hf001v2_BlockFunctions.RemoveFirstBytesBlock only if the block
        /// check passes; a failed check leaves it empty. More than 128 bytes use the multi-block
        /// check. The local variable shadows the field, which is not changed.
        /// </summary>
        public string GetUserText(int _startAddress)
        {
            var m_userText = "";
            switch (m_blockSize)
            {
                case 64:
                    m_userText = ASCII.FromByteArray(this.m_dataRead.ToArray());
                    break;
                case 128:
                    if (m_dataRead.Count > 128)
                    {
                        if (Hf001v2_BlockFunctions.CheckBlocks(_startAddress, m_crcEnable, m_dataRead.ToArray()))
                            m_userText = ASCII.FromByteArray(Hf001v2_BlockFunctions.RemoveFirstBytesBlock(this.m_dataRead.ToArray()));
                    }
                    else
                    {
                        if (Hf001v2_BlockFunctions.CheckBlock(_startAddress, m_crcEnable, m_dataRead.ToArray()))
                            m_userText = ASCII.FromByteArray(Hf001v2_BlockFunctions.RemoveFirstBytesBlock(this.m_dataRead.ToArray()));
                    }
                    break;
            }
            
            // Removes characters above U+007F, then NUL characters, so zero padding that decodes
            // to NUL does not reach the caller.
            m_userText = Regex.Replace(m_userText, @"[^\u0000-\u007F]", string.Empty);
            m_userText = m_userText.Replace("\0", string.Empty);

            Tracer.WriteLine("TELIDUserMem getUserText (startAddress)");
            return m_userText;
        }

        /// <summary>
        /// Only the 64-byte path is supported; it decodes all collected bytes without the filtering
        /// of the other overload. A block size of 128 throws, and any other size returns an empty
        /// string.
        /// </summary>
        public string GetUserText()
        {
            var m_userText = "";
            switch (m_blockSize)
            {
                case 64:
                    m_userText = ASCII.FromByteArray(this.m_dataRead.ToArray());
                    break;
                case 128:
                    throw new Exception("Function Not Supported. Use \"getUserText(int)\".");
            }

            Tracer.WriteLine("TELIDUserMem getUserText");
            return m_userText;
        }

        #endregion
    }
}
