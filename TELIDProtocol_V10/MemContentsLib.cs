/*
 * Holds data read from a tag: reader and tag identification fields plus a list of memory blocks,
 * each kept both as raw bytes and as hex text built once when the block is created. Callers fill
 * the fields directly; the constructor only sets defaults.
 */
using System.Collections.Generic;

using caltatra.DevTools.Converter;

namespace TELIDProtocol {
    //-----------------------------------------------------------------------------------------------------
    // Klasse für die gelesenen Daten des TELID 322, TELID 332
    //-----------------------------------------------------------------------------------------------------
    public class MemContents {
        public int ReaderID;
        /// <summary>
        /// The constructor does not set this field, so it stays null until a caller assigns it.
        /// </summary>
        public string TELIDSerNumStr;
        public string TELIDPCVC;
        public byte TELID_PC;
        public byte TELID_VC;
        public byte TELID_SVC;
        public char TELID_UhfPc;
        public char TELID_UhfVc;
        public List<BlockInfo> BlockList;

        public MemContents() {
            ReaderID = 0;
            TELIDPCVC = "";
            TELID_PC = 0;
            TELID_VC = 0;
            TELID_SVC = 0;
            TELID_UhfPc = ' ';
            TELID_UhfVc = ' ';
            BlockList = new List<BlockInfo>();
        }

        public class BlockInfo {
            public int Address;
            public List<byte> Data;
            public string DataHex;

            public BlockInfo() {
                this.Address = 0;
                this.Data = new List<byte>();
                this.DataHex = "";
            }

            /// <summary>
            /// Chains to the parameterless constructor first so that Data exists before AddRange.
            /// DataHex is built from _data with a space separator argument, not from Data.
            /// </summary>
            public BlockInfo(int _addr, byte[] _data) : this() {
                Address = _addr;
                Data.AddRange(_data);
                DataHex = HEXString.FromByteArray(_data, " ");
            }
        }
    }
}
