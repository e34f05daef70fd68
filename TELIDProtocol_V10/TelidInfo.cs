/*
 * Holds the identification codes read from one TELID device, in either the byte scheme or the DIN
 * character scheme, with flags telling which one applies. The product name, memory-map flag and
 * ToString text are all derived on demand through SupportedTELID.
 */
using System.Linq;

namespace TELIDProtocol
{
    public class TELID_PC_VC
    {
        #region TELID001 PC & VC
        public byte ProductCode_001;
        public byte VersionCode_001;
        #endregion
        #region DIN Codes

        public bool IsHfTelid;
        public bool IsUhfTelid;
        public bool IsNfcTelid;

        public char ProductGroup_DIN;
        public char ProductCode_DIN;
        public char VersionCode_DIN;
        public string NfcTelidFwVersion;
        #endregion

        /// <summary>
        /// Recomputed from the current codes on every read, so changing a field changes the answer.
        /// Unrecognized devices count as having the new memory map, because GetIsNewPlatform
        /// returns true for Unknown.
        /// </summary>
        public bool IsNewMemoryMap
        {
            get
            {
                SupportedTELIDs t = SupportedTELID.GetTelidEnum(this);
                return SupportedTELID.GetIsNewPlatform(t);
            }
        }

        /// <summary>
        /// Use TELID_BaseCommandCollection.GetFwVersion first
        /// </summary>
        public bool IsNfcFwVersion02
        {
            get
            {
                if (NfcTelidFwVersion == null) return false;
                if (NfcTelidFwVersion.Length < 5) return false;

                // Only the fifth character decides: '0' or '1' gives false, while '2' and any
                // other character give true.
                switch (NfcTelidFwVersion[4])
                {
                    //starts with version 02
                    case '0':
                    case '1':
                        return false;
                    case '2':
                    default:
                        return true;
                }
            }
        }

        public TELID_PC_VC(byte _PC, byte _VC)
        {
            IsHfTelid = true;
            IsUhfTelid = false;
            IsNfcTelid = false;
            ProductCode_001 = _PC;
            VersionCode_001 = _VC;
        }

        /// <summary>
        /// A false _isUhf marks the device as NFC, so each constructor sets exactly one of the
        /// three flags.
        /// </summary>
        public TELID_PC_VC(char _GcDIN, char _PcDIN, char _VcDIN, bool _isUhf)
        {
            IsHfTelid = false;
            IsUhfTelid = _isUhf;
            IsNfcTelid = !_isUhf;
            ProductGroup_DIN = _GcDIN;
            ProductCode_DIN = _PcDIN;
            VersionCode_DIN = _VcDIN;
        }

        /// <summary>
        /// Returns name from ProductCode and VersionCode
        /// </summary>
        /// <returns></returns>
        public string GetProductName()
        {
            return SupportedTELID.ProductNames.GetProductName(SupportedTELID.GetTelidEnum(this));            
        }

        public override string ToString()
        {
            if (IsHfTelid)
            {
                return string.Format("ProductName: {3}. PC: 0x{0:X2}, VC: 0x{1:X2}. NewMemMap: {2}", ProductCode_001, VersionCode_001, IsNewMemoryMap, GetProductName());
            }
            else if (IsUhfTelid || IsNfcTelid)
            {
                // The DIN codes are printed as plain characters, unlike the hex byte codes in the
                // HF branch.
                return string.Format("ProductName: {0}. PG: {1}, PC: {2}, VC: {3}", GetProductName(), ProductGroup_DIN, ProductCode_DIN, VersionCode_DIN);
            }
            else
            {
                // Reached only when all three public flags have been cleared after construction.
                return "";
            }
        }
    }
}
