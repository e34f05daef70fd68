/*
 * Collects everything known about one TELID tag: its identity, its memory technology, and the
 * decoded memory blocks, calibration data and remark text read from it. An instance comes from
 * InitFromTelid001 (numeric serial) or InitFromTelidDinSerial (DIN UID), and exactly one of the
 * two identity fields is then set. The caller then feeds raw reads into the Set* and Add* methods,
 * and most read-only properties switch on TelidTechno or EnumType to forward to the block object
 * for that technology. Init, calibration bytes and UserStartAddress must be supplied before the
 * setters and AddRemarksBytes that consume them.
 */
using System;
using System.Collections.Generic;

using caltatra.DevTools.DataStructures.ISO15459;
using static caltatra.DevTools.DataStructures.NFC.TLV_Blocks.NdefMessageTlv;
using caltatra.DevTools.Converter;

using TELIDProtocol.TELID.MemMapHf001v1;
using TELIDProtocol.TELID.MemMapHf001v2;
using TELIDProtocol.TELID.MemMapPRO;
using TELIDProtocol.TELID.MemMapNfc;

namespace TELIDProtocol.TELID {
   public class TelidInfo {
      #region Fields
      /// <summary>
      /// Set only by InitFromTelidDinSerial. When this and TelidSerNo001 are both null, as on a
      /// bare new TelidInfo(), the identity text properties throw NotSupportedException.
      /// </summary>
      private UID_QCMICS TelidSerNoDIN;
      private TelidId001 TelidSerNo001;

      /// <summary>
      /// Stays null unless SetT311_pt1000_Initial finds a T311_ace with init bytes; the null is
      /// still passed on to the v1 block constructors.
      /// </summary>
      internal TELIDSensor.TELID311_pt1000_Initialization T311_pt1000_Initial { get; private set; }
      /// <summary>
      /// Built in SetHfv2_Block6Sensor only for T343_HTK when InitBytes is not empty; otherwise it
      /// stays null.
      /// </summary>
      public TELIDSensor.TELID343_02_Initialization T343_02_Initial { get; private set; }

      /// <summary>
      /// Holds the "PC.VC" text built by GetNfcFwVersion, for example "4B.03". The firmware checks
      /// read index 4 of it, which is the low hex digit of VC only while PC formats to two digits.
      /// </summary>
      private string NfcTelidFwVersionString;

      /// <summary>
      /// Built in SetHfv2_Block6Sensor only for T382i when InitBytes is not empty.
      /// </summary>
      internal VelriRa.InitialValueBlock T382i_Initial { get; private set; }
      /// <summary>
      /// Backing field of Hfpro_NdefStatus. Assigning this public field directly skips the
      /// RemarksText update done by the property setter.
      /// </summary>
      public MemMapPRO.Hfpro_NdefStatus mHfpro_NdefStatus;
      #endregion

      #region Properties
      /// <summary>
      /// Set by InitFromTelidDinSerial or by SetPcPv001. It selects the branch in every technology
      /// switch below, and UNKNOWN makes most of them throw NotImplementedException.
      /// </summary>
      public TelidTechnologyType TelidTechno { get; private set; }
      public String PgText {
         get {
            // The 001 form has no product group, so it yields an empty string rather than
            // throwing.
            if ( this.TelidSerNo001 != null ) return "";
            else if ( this.TelidSerNoDIN != null )
               return String.Format( "{0}", this.TelidSerNoDIN.ProductGroup );
            else throw new NotSupportedException();
         }
      }
      public String PcText {
         get {
            // The 001 form prints the byte as two upper-case hex digits, for example 10 gives
            // "0A". The DIN form uses the value's default formatting.
            if ( this.TelidSerNo001 != null ) return String.Format( "{0:X2}", this.TelidSerNo001.PcByte );
            else if ( this.TelidSerNoDIN != null )
               return String.Format( "{0}", this.TelidSerNoDIN.ProductCode );
            else throw new NotSupportedException();
         }
      }
      public String PvText {
         get {
            if ( this.TelidSerNo001 != null ) return String.Format( "{0:X2}", this.TelidSerNo001.PvByte );
            else if ( this.TelidSerNoDIN != null )
               return String.Format( "{0}", this.TelidSerNoDIN.ProductVersion );
            else throw new NotSupportedException();
         }
      }
      public String PsvText {
         get {
            // The DIN form has no sub-version, so it gives an empty string.
            if ( this.TelidSerNo001 != null ) return String.Format( "{0:X2}", this.TelidSerNo001.PsvByte );
            else if ( this.TelidSerNoDIN != null ) return "";
            else throw new NotSupportedException();
         }
      }
      public String PcPvText {
         get {
            // Combines the two getters, so a 001 tag with PC 0x0A and VC 0x03 gives "0A.03". It
            // throws like them when there is no identity.
            return String.Format( "{0}.{1}", this.PcText, this.PvText );
         }
      }
      public int SerialNumber {
         get {
            if ( this.TelidSerNo001 != null )
               return this.TelidSerNo001.SerNoInt;
            else if ( this.TelidSerNoDIN != null ) {
               // The DIN serial text is parsed as hexadecimal, so "1A2F" gives 6703. Text that is
               // not hex makes Int32.Parse throw.
               return Int32.Parse( this.TelidSerNoDIN.SerNum, System.Globalization.NumberStyles.HexNumber );
            }
            else throw new NotSupportedException();
         }
      }
      public String SerialNumberString {
         get {
            if ( this.TelidSerNo001 != null )
               return String.Format( "{0}", this.TelidSerNo001.SerNoInt );
            else if ( this.TelidSerNoDIN != null ) {
               // Strips dashes and spaces from the DIN UID text, while the 001 form is the decimal
               // serial.
               return this.TelidSerNoDIN.UIDString.Replace( "-", "" ).Replace( " ", "" );
            }
            else throw new NotSupportedException();
         }
      }

      public String ProductName {
         get {
            // Looked up from EnumType, so it is recomputed on every read.
            return SupportedTELIDConstants.ProductNames.GetProductName( this.EnumType );
         }
      }
      public String ProductInfo_Logging {
         get {
            // For example a name followed by " (PC: 0A, VC: 03)" for a 001 tag.
            return this.ProductName + String.Format( " (PC: {0}, VC: {1})", this.PcText, this.PvText );
         }
      }
      public String ProductNumberString {
         get {
            // Drops the "TELID® " prefix from the product name before the calibration suffix is
            // added.
            String productName = this.ProductName.Replace( "TELID® ", "" );
            switch ( EnumType ) {
               case SupportedTELIDConstants.SupportedTELID_Enum.T311:
               case SupportedTELIDConstants.SupportedTELID_Enum.T311_ac:
               case SupportedTELIDConstants.SupportedTELID_Enum.T311_ac2:
               case SupportedTELIDConstants.SupportedTELID_Enum.T311_ace:
               case SupportedTELIDConstants.SupportedTELID_Enum.T311_ext:
               case SupportedTELIDConstants.SupportedTELID_Enum.T314_ac:
               case SupportedTELIDConstants.SupportedTELID_Enum.T314_ac2:
               case SupportedTELIDConstants.SupportedTELID_Enum.Tempin:

                  // CalibrationDecoded builds a new calibration object from CalibrationBytes on
                  // each read. The suffix therefore appears only once calibration bytes have been
                  // added and they decode to a non-null result.
                  if ( this.CalibrationDecoded != null )
                     productName += " (cal)";
                  break;
            }
            return productName;
         }
      }
      public SupportedTELIDConstants.SupportedTELID_Enum EnumType {
         // Not cached: GetTelidEnum is called again on each access, and several properties read it
         // more than once.
         get { return TELIDProtocol.TELID.Helpers.SupportedTELIDFunctions.GetTelidEnum( this ); }
      }
      /// <summary>
      /// Only Hf001_v1 tags skip the block number check.
      /// </summary>
      public Boolean PerformBlockNumberCheck { get { return this.TelidTechno != TelidTechnologyType.Hf001_v1; } }
      public uint NumberOfDataBlocksToRead {
         get {
            // Each branch reads the status block of its technology, which must already be set by
            // the matching Set method, or the access throws NullReferenceException. Nfc reports 0
            // blocks.
            switch ( this.TelidTechno ) {
               case TelidTechnologyType.Hf001_v1:
                  return Hfv1_BlockFEStatus.NumberOfDataBlocksToRead;
               case TelidTechnologyType.Hf001_v2:
               case TelidTechnologyType.Uhf:
                  return Hfv2_Block5Status.NumberOfDataBlocksToRead;
               case TelidTechnologyType.HfPro:
                  return Hfpro_Block3Status.NumberOfDataBlocksToRead;
               case TelidTechnologyType.Nfc:
                  return 0;
               default:
                  throw new NotImplementedException();
            }
         }
      }
      public DateTime TimeProgram {
         get {
            switch ( this.TelidTechno ) {
               case TelidTechnologyType.Hf001_v1:
                  return Hfv1_Block0General.TimeProgram;
               case TelidTechnologyType.Hf001_v2:
               case TelidTechnologyType.Uhf:
                  return Hfv2_Block5Status.TimeProgram;
               case TelidTechnologyType.Nfc:
                  return Hfnfc_Status.TimeProgram;
               default:
                  // The default branch covers HfPro and any other value, and it reads the NDEF
                  // status rather than Hfpro_Block3Status. For UNKNOWN it therefore fails on a
                  // null block instead of throwing NotImplementedException.
                  return Hfpro_NdefStatus.TimeProgram;
            }
         }
      }
      public DateTime TimeStart {
         get {
            switch ( this.TelidTechno ) {
               case TelidTechnologyType.Hf001_v1:
                  return Hfv1_BlockFEStatus.TimeStart;
               case TelidTechnologyType.Hf001_v2:
               case TelidTechnologyType.Uhf:
                  return Hfv2_Block5Status.TimeStart;
               case TelidTechnologyType.HfPro:
                  return Hfpro_Block3Status.TimeStart;
               case TelidTechnologyType.Nfc:
                  return Hfnfc_Status.TimeStart;
               default:
                  throw new NotImplementedException();
            }
         }
      }
      public DateTime TimeStop {
         get {
            switch ( this.TelidTechno ) {
               case TelidTechnologyType.Hf001_v1:
                  return Hfv1_BlockFEStatus.TimeStop;
               case TelidTechnologyType.Hf001_v2:
               case TelidTechnologyType.Uhf:
                  return Hfv2_Block5Status.TimeStop;
               case TelidTechnologyType.HfPro:
                  return Hfpro_Block3Status.TimeStop;
               case TelidTechnologyType.Nfc:
                  return Hfnfc_Status.TimeStop;
               default:
                  throw new NotImplementedException();
            }
         }
      }
      public Boolean IsLogging {
         get {
            switch ( this.TelidTechno ) {
               case TelidTechnologyType.Hf001_v1:
                  return Hfv1_BlockFEStatus.IsLogging;
               case TelidTechnologyType.Hf001_v2:
               case TelidTechnologyType.Uhf:
                  // For v2 and Uhf tags the run-enabled flag stands in for the logging state.
                  return Hfv2_Block5Status.IsRunEnabled;
               case TelidTechnologyType.HfPro:
                  // HfPro takes the logging state from the NDEF status, while its times and
                  // counters come from Hfpro_Block3Status.
                  return Hfpro_NdefStatus.IsLogging;
               case TelidTechnologyType.Nfc:
                  return Hfnfc_Status.IsLogging;
               default:
                  throw new NotImplementedException();
            }
         }
      }
      public UInt32 DataSets_TotalNumber {
         get {
            switch ( this.TelidTechno ) {
               case TelidTechnologyType.Hf001_v1:
                  return Hfv1_BlockFEStatus.DataSets_TotalNumber;
               case TelidTechnologyType.Hf001_v2:
               case TelidTechnologyType.Uhf:
                  return Hfv2_Block5Status.DataSets_TotalNumber;
               case TelidTechnologyType.HfPro:
                  return Hfpro_Block3Status.DataSets_TotalNumber;
               case TelidTechnologyType.Nfc:
                  return Hfnfc_Status.DataSets_TotalNumber;
               default:
                  throw new NotImplementedException();
            }
         }
      }
      public UInt32 ByteCounter {
         get {
            switch ( this.TelidTechno ) {
               case TelidTechnologyType.Hf001_v1:
                  // The v1 and v2 counters are cast to UInt32, and Nfc always reports 0.
                  return (UInt32)Hfv1_BlockFEStatus.ByteCounter;
               case TelidTechnologyType.Hf001_v2:
               case TelidTechnologyType.Uhf:
                  return (UInt32)Hfv2_Block5Status.ByteCounter;
               case TelidTechnologyType.HfPro:
                  return Hfpro_Block3Status.ByteCounter;
               case TelidTechnologyType.Nfc:
                  return 0;
               default:
                  throw new NotImplementedException();
            }
         }
      }
      public TimeSpan SampleTime {
         get {
            switch ( this.TelidTechno ) {
               case TelidTechnologyType.Hf001_v1:
                  return Hfv1_BlockFEStatus.SampleTime;
               case TelidTechnologyType.Hf001_v2:
               case TelidTechnologyType.Uhf:
                  // A T382_TT with LogNum_Event equal to 1 reports the event sample time. The "as"
                  // cast yields null if the sensor block is not TELID382_Parameters, and reading
                  // from it then throws.
                  if ( this.EnumType == SupportedTELIDConstants.SupportedTELID_Enum.T382_TT &&
                     this.Hfv2_Block5Status.LogNum_Event == 1 )
                     return ( this.Hfv2_Block6Sensor as TELIDSensor.TELID382_Parameters ).EventSampleTime;
                  else
                     return this.Hfv2_Block6Sensor.SampleTime;
               case TelidTechnologyType.HfPro:
                  return Hfpro_Block2Sensor.SampleTime;
               case TelidTechnologyType.Nfc:
                  return Hfnfc_Status.SampleTime;
               default:
                  throw new NotImplementedException();
            }
         }
      }
      public int CompressSpan {
         get {
            // Product types not listed here, a sensor block of the wrong type (a null from "as"),
            // and a block not yet set all end in 0, because every exception is swallowed.
            try {
               switch ( this.EnumType ) {
                  case SupportedTELIDConstants.SupportedTELID_Enum.T312:
                  case SupportedTELIDConstants.SupportedTELID_Enum.T511:
                     return ( this.Hfv2_Block6Sensor as TELIDSensor.TELID312_Parameters ).CompressSpan;
                  case SupportedTELIDConstants.SupportedTELID_Enum.T332:
                     return ( this.Hfv2_Block6Sensor as TELIDSensor.TELID332_Parameters ).CompressSpan;
                  case SupportedTELIDConstants.SupportedTELID_Enum.T343_HTK:
                     return ( this.Hfv2_Block6Sensor as TELIDSensor.TELID343_02_Parameters ).CompressSpan;
                  case SupportedTELIDConstants.SupportedTELID_Enum.T354:
                     return ( this.Hfv2_Block6Sensor as TELIDSensor.TELID354_Parameters ).CompressSpan;
                  case SupportedTELIDConstants.SupportedTELID_Enum.T311pro:
                  case SupportedTELIDConstants.SupportedTELID_Enum.T311pro_ac:
                  case SupportedTELIDConstants.SupportedTELID_Enum.T311eco_ac:
                  case SupportedTELIDConstants.SupportedTELID_Enum.T314eco_ac:
                  case SupportedTELIDConstants.SupportedTELID_Enum.T311eco:
                  case SupportedTELIDConstants.SupportedTELID_Enum.T314eco:
                  case SupportedTELIDConstants.SupportedTELID_Enum.T343eco:
                     // The HfPro span is cast to int from the sensor block's own type.
                     return (int)this.Hfpro_Block2Sensor.CompressSpan;
               }
            } catch { }
            return 0;
         }
      }
      /// <summary>
      /// The block properties below stay null until their Set method runs. The HfPro ones also have
      /// public setters, so the caller can assign them directly.
      /// </summary>
      public MemMapHf001v1.Hf001v1_Block0General Hfv1_Block0General { get; private set; }
      public MemMapHf001v1.Hf001v1_BlockFEStatus Hfv1_BlockFEStatus { get; private set; }
      public Hf001v2_Block0General Hfv2_Block0General { get; private set; }
      public TELIDSensor.ITELID_Parameters Hfv2_Block6Sensor { get; private set; }
      public Hf001v2_Block5Status Hfv2_Block5Status { get; private set; }
      public Hfpro_Block0General Hfpro_Block0General { get; set; }
      public Hfpro_Block1Program Hfpro_Block1Program { get; set; }
      public Hfpro_Block2Sensor Hfpro_Block2Sensor { get; set; }
      public Hfpro_Block3Status Hfpro_Block3Status { get; set; }
      public Hfpro_Block4Limits Hfpro_Block4Limits { get; set; }
      /// <summary>
      /// Setting this copies the status' Remarks into RemarksText, so a null value throws here.
      /// </summary>
      public Hfpro_NdefStatus Hfpro_NdefStatus {
         get {
            return this.mHfpro_NdefStatus;
         }
         set {
            this.mHfpro_NdefStatus = value;
            this.RemarksText = this.mHfpro_NdefStatus.Remarks;
         }
      }
      /// <summary>
      /// Assigned only by SetHfnfc_Status, when the third NDEF record is a GET_CONFIG response.
      /// </summary>
      public HfNfc_Status Hfnfc_Status { get; private set; }
      public bool HfNfc_IsFwVersion01 {
         get {
            // True whenever neither newer check matches, which includes a missing or short version
            // string. For example "4B.01" has '1' at index 4, so both checks fail and this returns
            // true.
            return !this.HfNfc_IsFwVersion02 && !this.HfNfc_IsFwVersion05;
         }
      }
      public bool HfNfc_IsFwVersion02 {
         get {
            if ( this.NfcTelidFwVersionString == null )
               return false;
            if ( this.NfcTelidFwVersionString.Length < 5 )
               return false;
            // Index 4 of "4B.03" is '3', so that version counts as 02.
            switch ( this.NfcTelidFwVersionString[4] ) {
               case '2':
               case '3':
               case '4':
                  return true;
            }
            return false;
         }
      }
      public bool HfNfc_IsFwVersion05 {
         get {
            if ( this.NfcTelidFwVersionString == null )
               return false;
            if ( this.NfcTelidFwVersionString.Length < 5 )
               return false;
            // Any character other than '0' to '4', such as '5' or 'A', counts as 05. A missing or
            // short string does not.
            switch ( this.NfcTelidFwVersionString[4] ) {
               case '0':
               case '1':
               case '2':
               case '3':
               case '4':
                  return false;
            }
            return true;
         }
      }
      public bool HfNfc_IsFwPasswordProtected {
         get {
            if ( this.NfcTelidFwVersionString == null )
               return false;
            if ( this.NfcTelidFwVersionString.Length < 5 )
               return false;
            // The text from index 3 on, which is the VC digits when PC has two digits, goes
            // through HEXString.ToByte, and bit 0x40 marks password protection.
            return ( HEXString.ToByte( this.NfcTelidFwVersionString.Substring( 3 ) ) & 0x40 ) != 0;
         }
      }

      /// <summary>
      /// Accumulates across calls and is never cleared here. Add it before SetHfv1_Block0General,
      /// SetHfv1_BlockFEStatus or SetHfv2_Block6Sensor, which read it.
      /// </summary>
      public List<Byte> InitBytes { get; private set; } = new List<Byte>();
      // Adding calibration bytes
      public List<Byte> CalibrationBytes { get; private set; } = new List<Byte>();
      public void AddInitBytes( Byte[] _initBytes ) {
         this.InitBytes.AddRange( _initBytes );
       }
      /// <summary>
      /// Appends rather than replaces, so adding the same bytes twice doubles them in what
      /// CalibrationDecoded parses.
      /// </summary>
      public void AddCalibrationBytes( Byte[] _calibrationBytes ) {
         this.CalibrationBytes.AddRange( _calibrationBytes );
      }
      public Base_TELIDCalibration CalibrationDecoded {
         get {
            // Returns null when CalibrationBytes is empty or the product type has no case. Most
            // cases return the parser's CurrentCalibration, but T341 and T343 return the dataset
            // itself. Exceptions from the constructors are not caught here.
            switch ( EnumType ) {
               #region Hf001_v1
               case SupportedTELIDConstants.SupportedTELID_Enum.T311:
               case SupportedTELIDConstants.SupportedTELID_Enum.T311_ac:
               case SupportedTELIDConstants.SupportedTELID_Enum.T311_ac2:
               case SupportedTELIDConstants.SupportedTELID_Enum.T311_ace:
               case SupportedTELIDConstants.SupportedTELID_Enum.T311_ext:
               case SupportedTELIDConstants.SupportedTELID_Enum.T314_ac:
               case SupportedTELIDConstants.SupportedTELID_Enum.T314_ac2:
               case SupportedTELIDConstants.SupportedTELID_Enum.Tempin:
                  if ( CalibrationBytes.Count > 0 ) {
                     TELID311Calibration cal = new TELID311Calibration( CalibrationBytes.ToArray() );
                     return cal.CurrentCalibration;
                  }
                  break;
               case SupportedTELIDConstants.SupportedTELID_Enum.T322_BE:
               case SupportedTELIDConstants.SupportedTELID_Enum.T382_LT:
               case SupportedTELIDConstants.SupportedTELID_Enum.T521:
                  if ( CalibrationBytes.Count > 0 ) {
                     TELID322Calibration cal = new TELID322Calibration( CalibrationBytes.ToArray() );
                     return cal.CurrentCalibration;
                  }
                  break;
               case SupportedTELIDConstants.SupportedTELID_Enum.T341_256:
               case SupportedTELIDConstants.SupportedTELID_Enum.T341_512:
               case SupportedTELIDConstants.SupportedTELID_Enum.T341_1024:
                  if ( CalibrationBytes.Count > 0 ) {
                     return new TELID341CalibrationDataset( CalibrationBytes.ToArray() );
                  }
                  break;
               case SupportedTELIDConstants.SupportedTELID_Enum.T342:
                  if ( CalibrationBytes.Count > 0 ) {
                     TELID342Calibration cal = new TELID342Calibration( CalibrationBytes.ToArray() );
                     return cal.CurrentCalibration;
                  }
                  break;
               case SupportedTELIDConstants.SupportedTELID_Enum.T343:
               case SupportedTELIDConstants.SupportedTELID_Enum.T343_1024:
                  if ( CalibrationBytes.Count > 0 ) {
                     return new TELID343CalibrationDataset( CalibrationBytes.ToArray() );
                  }
                  break;
               case SupportedTELIDConstants.SupportedTELID_Enum.T343_HTK:
                  if ( CalibrationBytes.Count > 0 ) {
                     TELID343_02Calibration cal = new TELID343_02Calibration( CalibrationBytes.ToArray() );
                     return cal.CurrentCalibration;
                  }
                  break;
               case SupportedTELIDConstants.SupportedTELID_Enum.T352:
                  if ( CalibrationBytes.Count > 0 ) {
                     TELID352Calibration cal = new TELID352Calibration( CalibrationBytes.ToArray() );
                     return cal.CurrentCalibration;
                  }
                  break;
               case SupportedTELIDConstants.SupportedTELID_Enum.T354:
                  if ( CalibrationBytes.Count > 0 ) {
                     TELID354Calibration cal = new TELID354Calibration( CalibrationBytes.ToArray() );
                     return cal.CurrentCalibration;
                  }
                  break;
               #endregion
            }
            return null;
         }
      }

      /// <summary>
      /// Holds every remark byte added so far. Each AddRemarksBytes call re-parses the whole list.
      /// </summary>
      public List<Byte> RemarksBytes { get; private set; } = new List<byte>();
      public void AddRemarksBytes( Byte[] _calibrationBytes ) {
         // The whole accumulated list is decoded again after each append, so a later call can turn
         // an incomplete text into a complete one.
         this.RemarksBytes.AddRange( _calibrationBytes );
         try {
            var memory = new TELIDUserMem();
            // v2 and Uhf tags use 128-byte blocks and all other technologies use 64. TelidTechno
            // must therefore be known before remark bytes are added.
            if ( this.TelidTechno == TelidTechnologyType.Hf001_v2 || this.TelidTechno == TelidTechnologyType.Uhf )
            {
               memory.BlockSize = 128;
            }
            else {
               memory.BlockSize = 64;
            }
            memory.SetBytes( this.RemarksBytes.ToArray() );
            // UserStartAddress must be set before this call; it is 0 if never assigned.
            this.RemarksText = memory.GetUserText( this.UserStartAddress );
         }
         catch ( Exception ex ) {
            // Any decode failure leaves an empty remark text instead of the old value and writes
            // the exception to the trace.
            this.RemarksText = "";
            caltatra.DevTools.Tracer.WriteLine( ex.ToString() );
            caltatra.DevTools.Tracer.WriteLine( ex.StackTrace );
         }
      }
      /// <summary>
      /// Publicly write-only; it is read only by AddRemarksBytes.
      /// </summary>
      public int UserStartAddress { private get; set; }
      /// <summary>
      /// Written by the Hfpro_NdefStatus setter, by SetHfnfc_Status and by AddRemarksBytes, so the
      /// last of these to run decides the text.
      /// </summary>
      public String RemarksText { get; private set; }
      #endregion

      #region Methods
      /// <summary>
      /// Identity of tags known by a plain numeric serial. PC, PV and PSV stay 0 until SetPcPv is
      /// called.
      /// </summary>
      internal class TelidId001 {
         public int SerNoInt { get; private set; }
         public byte PcByte { get; private set; }
         public byte PvByte { get; private set; }
         public byte PsvByte { get; private set; }
         public TelidId001( int _serNo ) { this.SerNoInt = _serNo; }
         public void SetPcPv( byte _pc, byte _pv, byte _psv ) {
            this.PcByte = _pc;
            this.PvByte = _pv;
            this.PsvByte = _psv;
         }
      }
      /// <summary>
      /// Does nothing for a DIN identity. InitFromTelid001 does not set TelidTechno, so for a 001
      /// tag this call is where the technology is chosen.
      /// </summary>
      public void SetPcPv001( Byte _PC, Byte _VC, Byte _SVC ) {
         if ( this.TelidSerNo001 != null ) {
            this.TelidSerNo001.SetPcPv( _PC, _VC, _SVC );
            // EnumType is read after the new PC, PV and PSV bytes are stored. The listed types
            // become Hf001_v1 and every other type becomes Hf001_v2.
            switch ( EnumType ) {
               case SupportedTELIDConstants.SupportedTELID_Enum.T311:
               case SupportedTELIDConstants.SupportedTELID_Enum.T311_ac:
               case SupportedTELIDConstants.SupportedTELID_Enum.T311_ac2:
               case SupportedTELIDConstants.SupportedTELID_Enum.T311_ace:
               case SupportedTELIDConstants.SupportedTELID_Enum.T311_ext:
               case SupportedTELIDConstants.SupportedTELID_Enum.T314_ac:
               case SupportedTELIDConstants.SupportedTELID_Enum.T314_ac2:
               case SupportedTELIDConstants.SupportedTELID_Enum.Tempin:
               case SupportedTELIDConstants.SupportedTELID_Enum.T341_256:
               case SupportedTELIDConstants.SupportedTELID_Enum.T341_512:
               case SupportedTELIDConstants.SupportedTELID_Enum.T341_1024:
               case SupportedTELIDConstants.SupportedTELID_Enum.T343:
               case SupportedTELIDConstants.SupportedTELID_Enum.T343_1024:
                  this.TelidTechno = TelidTechnologyType.Hf001_v1;
                  break;
               default:
                  this.TelidTechno = TelidTechnologyType.Hf001_v2;
                  break;
            }
         }
      }
      /// <summary>
      /// Needs at least three records, or indexing throws. Record 0 must be handled first, because
      /// the firmware check below reads the version string it sets.
      /// </summary>
      public void SetHfnfc_Status( NDEF_Record[] _NDEFrecords ) {
         var NDEF_type = HfNfc_ResponseFunctions.GetResponseType( _NDEFrecords[0].PayloadBytes );
         if ( NDEF_type == HfNfc_ResponseType.GET_VERSION )
            this.NfcTelidFwVersionString = this.GetNfcFwVersion( _NDEFrecords[0].PayloadBytes );
         // If record 0 was not a GET_VERSION response, the version string keeps its earlier value.
         // When it is still null the tag counts as firmware 01, and record 1 is ignored.
         if ( this.HfNfc_IsFwVersion01 == false )
            this.RemarksText = _NDEFrecords[1].GetPayloadString();
         var NDEF_type3 = HfNfc_ResponseFunctions.GetResponseType( _NDEFrecords[2].PayloadBytes );
         if ( NDEF_type3 == HfNfc_ResponseType.GET_CONFIG )
            this.Hfnfc_Status = new HfNfc_Status( _NDEFrecords[2].PayloadBytes, this );
      }

      /// <summary>
      /// Parses a GET_VERSION payload into "PC.VC". Each check throws ArgumentException, so a
      /// caller passing foreign data gets an exception instead of a version.
      /// </summary>
      private String GetNfcFwVersion( Byte[] _payloadBytes ) {
         if ( _payloadBytes.Length < 2 ) {
            throw new ArgumentException( "Not enough bytes!" );
         }
         if ( HfNfc_ResponseFunctions.GetResponseType( _payloadBytes ) != HfNfc_ResponseType.GET_VERSION ) {
            throw new ArgumentException( "Format of data is wrong (first byte != 0x02)" );
         }
         if ( _payloadBytes[1] != 0x01 ) {
            throw new ArgumentException( "Data wasn't written by Logger! (Tag != 0x01)" );
         }
         if ( _payloadBytes.Length < 12 ) {
            throw new ArgumentException( "Not enough bytes!" );
         }
         // PC and VC are little-endian 16-bit values. Bytes 0x4B, 0x00 give 75 and bytes 0x03,
         // 0x00 give 3, so the result is "4B.03". A nonzero high byte, such as 0x0102, prints as
         // "102" and shifts the characters the firmware checks read.
         Int32 nfc_PC = _payloadBytes[8] + ( _payloadBytes[9] * 256 ); //For loop probably also works...but this should be safer!
         Int32 nfc_VC = _payloadBytes[10] + ( _payloadBytes[11] * 256 );
         String nfcVersionString = String.Format( "{0:X2}.{1:X2}", nfc_PC, nfc_VC );
         return nfcVersionString;
      }

      /// <summary>
      /// The pt1000 initialization is built first so it can go into the block constructor. The
      /// calibration cast yields null when none is decoded or its type differs.
      /// </summary>
      public void SetHfv1_Block0General( List<Byte> _readData ) {
         SetT311_pt1000_Initial();
         this.Hfv1_Block0General = new TELIDProtocol.TELID.MemMapHf001v1.Hf001v1_Block0General( _readData.ToArray(), this, this.CalibrationDecoded as TELID311CalibrationDataset, this.T311_pt1000_Initial );
      }
      /// <summary>
      /// Repeats the same preparation as SetHfv1_Block0General, because the two blocks can be
      /// decoded in either order.
      /// </summary>
      public void SetHfv1_BlockFEStatus( List<Byte> _readData ) {
         SetT311_pt1000_Initial();
         this.Hfv1_BlockFEStatus = new TELIDProtocol.TELID.MemMapHf001v1.Hf001v1_BlockFEStatus( _readData.ToArray(), this, this.CalibrationDecoded as TELID311CalibrationDataset, this.T311_pt1000_Initial );
      }
      /// <summary>
      /// Builds the pt1000 initialization of a T311_ace from the iID-L init blocks, whichever block 0 / 0xFE is decoded first.
      /// </summary>
      private void SetT311_pt1000_Initial() {
         // Any failure while building the initialization is swallowed, and the earlier value,
         // possibly null, is kept.
         try {
            if ( EnumType == SupportedTELIDConstants.SupportedTELID_Enum.T311_ace && InitBytes.Count > 0 ) {
               this.T311_pt1000_Initial = new TELIDSensor.TELID311_pt1000_Initialization( this.InitBytes.ToArray() );
            }
         }
         catch { }
      }
      public void SetHfv2_Block0General( List<Byte> _readData ) {
         this.Hfv2_Block0General = new TELIDProtocol.TELID.MemMapHf001v2.Hf001v2_Block0General( _readData.ToArray() );
      }
      public void SetHfv2_Block5Status( List<Byte> _readData ) {
         this.Hfv2_Block5Status = new TELIDProtocol.TELID.MemMapHf001v2.Hf001v2_Block5Status( _readData.ToArray() );
      }
      public void SetHfv2_Block6Sensor( List<Byte> _readData ) {
         // The initialization objects are built before GetInstanceHfv2 receives this object, and a
         // failure while building them is swallowed. The sensor block is still decoded either way.
         try {
            switch (EnumType) {
               case SupportedTELIDConstants.SupportedTELID_Enum.T343_HTK:
                  if ( InitBytes.Count > 0 ) {
                     this.T343_02_Initial = new TELIDSensor.TELID343_02_Initialization( this.InitBytes.ToArray() );
                  }
                  break;
               case SupportedTELIDConstants.SupportedTELID_Enum.T382i:
                  if ( InitBytes.Count > 0 ) {
                     this.T382i_Initial = new VelriRa.InitialValueBlock( this.InitBytes.ToArray() );
                  }
                  break;
            }
         }
         catch { }
         this.Hfv2_Block6Sensor = TELIDProtocol.TELID.MemMapHf001v2.Hf001v2_BlockFunctions.GetInstanceHfv2( this, _readData.ToArray() );
      }
      public void SetHfpro_Block0General( List<Byte> _readData ) {
         // The first 10 bytes, the same length as PassThroughInfoLength, are dropped, so a
         // 138-byte read gives a 128-byte block. Fewer than 10 bytes make GetRange throw
         // ArgumentException.
         this.Hfpro_Block0General = new Hfpro_Block0General( _readData.GetRange( 10, _readData.Count - 10 ).ToArray() );
      }
      public void SetHfpro_Block1Program( List<Byte> _readData ) {
         this.Hfpro_Block1Program = new Hfpro_Block1Program( _readData.GetRange( 10, _readData.Count - 10 ).ToArray() );
      }
      public void SetHfpro_Block2Sensor( List<Byte> _readData ) {
         // Unlike the other HfPro blocks, the sensor block also receives EnumType, which is read
         // at call time.
         this.Hfpro_Block2Sensor = new Hfpro_Block2Sensor( _readData.GetRange( 10, _readData.Count - 10 ).ToArray(), this.EnumType );
      }
      public void SetHfpro_Block3Status( List<Byte> _readData ) {
         this.Hfpro_Block3Status = new Hfpro_Block3Status( _readData.GetRange( 10, _readData.Count - 10 ).ToArray() );
      }
      public void SetHfpro_Block4Limits( List<Byte> _readData ) {
         this.Hfpro_Block4Limits = new Hfpro_Block4Limits( _readData.GetRange( 10, _readData.Count - 10 ).ToArray() );
      }
      #endregion


      public override string ToString() {
         switch ( this.TelidTechno ) {
            case TelidTechnologyType.Hf001_v1:
            case TelidTechnologyType.Hf001_v2:
               // For 001-based tags PC and VC print as hex with a 0x prefix. NewMemMap is true
               // only for Hf001_v2.
               return String.Format( "ProductName: {0}. PC: 0x{1}, VC: 0x{2}. NewMemMap: {3}", this.ProductName, this.PcText, this.PvText, this.TelidTechno == TelidTechnologyType.Hf001_v2 );
            case TelidTechnologyType.Uhf:
            case TelidTechnologyType.Nfc:
            case TelidTechnologyType.HfPro:
               return String.Format( "ProductName: {0}. PG: {1}, PC: {2}, VC: {3}", this.ProductName, this.PgText, this.PcText, this.PvText );
         }
         // UNKNOWN, or any other value, gives an empty string.
         return "";
      }

      public static TelidInfo InitFromTelid001( int serialNumber ) {
         // Only the serial is stored. SetPcPv001 must follow to give the tag PC/PV bytes and a
         // technology.
         return new TelidInfo() { TelidSerNo001 = new TelidId001( serialNumber ) };
      }
      public static TelidInfo InitFromTelidDinSerial( String _dinSerial25S ) {
         // Builds a UID_QCMICS from the 25S serial text and uses the overload below.
         return InitFromTelidDinSerial( new UID_QCMICS( _dinSerial25S ) );
      }
      public static TelidInfo InitFromTelidDinSerial( UID_QCMICS _tagUID ) {
         TelidTechnologyType techno = TelidTechnologyType.UNKNOWN;
         // Group 'N' becomes Nfc and group 'O' becomes HfPro, but only for a product code of at
         // least 0x4B. A lower code throws ArgumentException, so 'N' with 0x4B is Nfc while 'N'
         // with 0x4A throws.
         switch ( _tagUID.ProductGroup ) {
            case 'N':
               if ( _tagUID.ProductCode < 0x4B ) {
                  throw new ArgumentException();
               }
               techno = TelidTechnologyType.Nfc;
               break;
            case 'O':
               if ( _tagUID.ProductCode < 0x4B ) {
                  throw new ArgumentException();
               }
               techno = TelidTechnologyType.HfPro;
               break;
         }
         // Every group other than 'N' and 'O' is treated as Uhf.
         return new TelidInfo() {
            TelidSerNoDIN = _tagUID,
            TelidTechno = techno != TelidTechnologyType.UNKNOWN ? techno : TelidTechnologyType.Uhf
         };
      }
   }
}
