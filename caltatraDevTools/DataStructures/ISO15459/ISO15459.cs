using System;

namespace caltatra.DevTools.DataStructures.ISO15459
{
    /// <summary>
    /// Unique identifier of ISO/IEC 15459 as text: data identifier "25S", issuing agency code, then the company's data,
    /// e.g. "25SQCMICSO1A00001234". On a UHF tag it stands in the UII in 6-bit code.
    /// </summary>
    public class UID
    {
        #region Fields
        public const string DataIdentifier = "25S";
        private const int IssuingAgencyCodeLength = 2;

        /// <summary>
        /// The whole UID text.
        /// </summary>
        public readonly string UIDString;
        public readonly string IssuingAgencyCode;
        public readonly string CompanyData;
        #endregion

        #region Constructors
        public UID(string _uid)
        {
            // Blanks around the text are allowed; the stored UIDString is trimmed.
            if (_uid == null) { throw new ArgumentNullException("_uid"); }
            _uid = _uid.Trim();
            // The text must be longer than "25S" plus the two agency characters, so CompanyData
            // has at least one character. "25SQC" fails, "25SQCM" passes.
            if (!_uid.StartsWith(DataIdentifier) || _uid.Length <= DataIdentifier.Length + IssuingAgencyCodeLength)
            {
                throw new ArgumentException("No ISO 15459 UID: " + _uid);
            }
            UIDString = _uid;
            // The agency code is always exactly the two characters after "25S".
            IssuingAgencyCode = _uid.Substring(DataIdentifier.Length, IssuingAgencyCodeLength);
            CompanyData = _uid.Substring(DataIdentifier.Length + IssuingAgencyCodeLength);
        }

        /// <summary>
        /// From the UII of a UHF tag (6-bit code).
        /// </summary>
        public UID(byte[] _uii)
            : this(Converter.ASCII_6bit.ToASCIIString(_uii, 0))
        { }
        #endregion
    }

    /// <summary>
    /// A UID issued under the agency code "QC".
    /// </summary>
    public class UID_QC : UID
    {
        public UID_QC(string _uid) : base(_uid)
        {
            if (IssuingAgencyCode != "QC") { throw new ArgumentException("Issuing agency is not QC: " + _uid); }
        }

        /// <summary>
        /// This chains to the string constructor, so the QC check applies to tag bytes as well.
        /// </summary>
        public UID_QC(byte[] _uii) : this(Converter.ASCII_6bit.ToASCIIString(_uii, 0))
        { }
    }

    /// <summary>
    /// A TELID's UID: "25SQCMICS", product group, product code, product version, serial number (hexadecimal).
    /// </summary>
    public class UID_QCMICS : UID_QC
    {
        #region Fields
        private const string CompanyPrefix = "MICS";

        public readonly char ProductGroup;
        public readonly char ProductCode;
        public readonly char ProductVersion;
        public readonly string SerNum;
        #endregion

        #region Constructors
        public UID_QCMICS(string _uid) : base(_uid)
        {
            // Needs "MICS", three single characters and at least one serial character. Example:
            // CompanyData "MICSO1A00001234" -> group 'O', code '1', version 'A', SerNum
            // "00001234".
            if (!CompanyData.StartsWith(CompanyPrefix) || CompanyData.Length <= CompanyPrefix.Length + 3)
            {
                throw new ArgumentException("No TELID UID: " + _uid);
            }
            ProductGroup = CompanyData[CompanyPrefix.Length];
            ProductCode = CompanyData[CompanyPrefix.Length + 1];
            ProductVersion = CompanyData[CompanyPrefix.Length + 2];
            // The serial is the whole rest and is not checked for hex digits.
            SerNum = CompanyData.Substring(CompanyPrefix.Length + 3);
        }

        public UID_QCMICS(byte[] _uii) : this(Converter.ASCII_6bit.ToASCIIString(_uii, 0))
        { }
        #endregion
    }
}
