/*
 * Finds an NFC tag through the reader, reads its TLV area block by block and writes a new NDEF
 * message behind the TLVs that come before the existing message. StartWriting queues a looped
 * search, and every command result comes back through IntControl_CommandResultChanged, which picks
 * the next step by the command name and queues the next batch with StartSendingCommands. A
 * successful search sets the tag type and calls Clear, which builds a fresh NfcTlvDecoder for that
 * type. StartReadingNextBlock then feeds blocks into that decoder until nothing is left to read.
 * TlvReadFinished plans and queues the writes, and the COMPLETED or CANCELLED marker commands
 * raise the final event and unsubscribe the handler.
 */
using caltatra.DevTools.Communication.InterfaceControl.CommandInfo;
using caltatra.DevTools.DataStructures;
using caltatra.DevTools.DataStructures.NFC;
using caltatra.DevTools.DataStructures.NFC.CCBlocks;
using caltatra.DevTools.DataStructures.NFC.TLV_Blocks;
using System;
using System.Collections.Generic;
using System.Threading;

namespace caltatra.DevTools.Communication.InterfaceControl.ExtraHandlers
{
    /// <summary>
    /// Reads all NDEF values in a tag and writes a new message to it.
    /// </summary>
    public class IntControlHandler_NDEF_Write
    {

        #region Public Delegates (Call Back)

        /// <summary>
        /// Raised after the first block of a tag has been decoded, or when decoding a block fails;
        /// the CC block argument is whatever the decoder holds at that moment and can be null.
        /// </summary>
        public delegate void TagFoundEventHandler(object sender, int _tagType, byte[] _tagID, CCBlock_Base _ccBlock);

        /// <summary>
        /// Receives the decoder's TLV list once all blocks are read and the CC block allows
        /// writing, before any write is queued.
        /// </summary>
        public delegate void NfcTlvReadEventHandler(object sender, List<NFC_TLV> _nfcTlvList);

        /// <summary>
        /// Reports the WriteBytes results counted so far against the size of the write batch; that
        /// size also counts the COMPLETED marker, so the last report stays one below it.
        /// </summary>
        public delegate void WritingProgressEventHandler(object sender, int _numOpsDone, int _numOpsToPerform);

        /// <summary>
        /// A null message with int.MinValue means nothing was written (no tag, write planning
        /// threw, or a result code of 0xFF); otherwise the count comes from the highest block
        /// written, see the COMPLETED case.
        /// </summary>
        public delegate void NdefMessageWrittenEventHandler(object sender, NdefMessageTlv _ndefMessage, int _numBytesUsedInTag);

        /// <summary>
        /// A badly formatted NDEF message was read from the tag and so will be overwritten with appended NDEF messages from now on.
        /// </summary>
        /// <param name="sender"></param>
        public delegate void NdefFormatErrorEventHandler(object sender);

        #endregion Public Delegates (Call Back)

        #region Public Events

        public event TagFoundEventHandler TagFound;
        public event NfcTlvReadEventHandler NfcTlvReadCompleted;
        public event WritingProgressEventHandler WritingProgressChanged;
        public event NdefMessageWrittenEventHandler NdefMessageWritten;
        public event NdefFormatErrorEventHandler NdefFormatError;

        #endregion Public Events

        #region Private/Internal Properties/Variables

        /// <summary>
        /// Set by whichever search answered; it selects the decoder type, the command formats and
        /// the byte count on completion. It must be set before Clear, which builds the decoder with
        /// it.
        /// </summary>
        private int m_NfcTagType;
        private readonly InterfaceControl m_IntControl;
        /// <summary>
        /// Only changes how Type 2 blocks are read and written: command 0xC1 instead of the
        /// transparent frame.
        /// </summary>
        private readonly bool m_UseNewTransparent;

        /// <summary>
        /// Search loop limit: the handler cancels on the eleventh REPEAT_ALL without a tag. The
        /// same value is also placed as a byte into every transparent frame, so changing it changes
        /// those frames.
        /// </summary>
        private const int MaxNumSearchCycles = 10;

        private readonly NdefMessageTlv m_NdefMessageToWrite;

        /// <summary>
        /// Decoder for the TLV area of the current tag; Clear replaces it.
        /// </summary>
        private NfcTlvDecoder m_NfcTlvManager;
        /// <summary>
        /// Number of REPEAT_ALL results since the last search hit or Clear.
        /// </summary>
        private int m_NumSearchCycles;
        private bool m_OptionSetIso15693;
        /// <summary>
        /// Flag byte taken from the ISO15693 UID answer and sent once with SetOption before the
        /// first Type 5 block read.
        /// </summary>
        private byte m_OptionIso15693;
        private byte[] m_LastTagId;
        /// <summary>
        /// Keeps TagFound to one call per tag on the normal read path; Clear resets it.
        /// </summary>
        private bool m_TagFoundRaised;
        /// <summary>
        /// Last block address used by the real message write; the COMPLETED case turns it into the
        /// byte count.
        /// </summary>
        private int m_MaxBlockWritten;
        private int m_WriteProgress_Total;
        private int m_WriteProgress_Current;


        /// <summary>
        /// Bytes per tag block used for write planning; Clear does not reset it and only
        /// SetBlockLength changes it.
        /// </summary>
        private int m_TagBlockLength = 4;
        /// <summary>
        /// Read on every search hit; the wait runs on the thread that delivers the result event, so
        /// nothing else is handled meanwhile.
        /// </summary>
        public int PauseAfterFound_ms; //in_out
        /// <summary>
        /// Sent as the single parameter byte of SetAutoOff at the start of every search loop.
        /// </summary>
        public byte AutoOffToPerform; //in_out

        // Command Names
        private const string CmdNameSetAutoOff = "NDEF_ManagerWrite: SetAutoOff";
        private const string CmdNameSearchIso14443A = "NDEF_ManagerWrite: Search ISO14443A";
        private const string CmdNameSearchIso15693 = "NDEF_ManagerWrite: Search ISO15693";
        private const string CmdNameSetOptionIso15693 = "NDEF_ManagerWrite: SetOptionIso15693";
        private const string CmdNameReadBytes = "NDEF_ManagerWrite: Read Bytes";

        private const string CmdNameSectorSelect1 = "NDEF_ManagerWrite: Sector select 1";
        private const string CmdNameSectorSelect2 = "NDEF_ManagerWrite: Sector select 2";

        private const string CmdNameWriteBytes = "NDEF_ManagerWrite: Write Bytes";
        private const string CmdNameWriteFinished = "NDEF_ManagerWrite: COMPLETED";
        private const string CmdNameOperationCancelled_NoTag = "NDEF_ManagerWrite: CANCELLED No TAG";
        private const string CmdNameOperationCancelled_NoNDEF = "NDEF_ManagerWrite: CANCELLED No NDEF";

        #endregion Private/Internal Properties/Variables

        #region Constructors/Destructors

        /// <summary>
        /// Initializes the "NDEF Manager Write" with a valid Interface Control.
        /// </summary>
        /// <param name="_intControl">The interface control this ExtraHandler will communicate with. Must have valid COM port and started</param>
        /// <param name="_ndefToWrite">The NDEF Tlv object to write into the tag</param>
        /// <param name="_useNewTransparent">Use the new transparent commands. This only works for ISO14443A iID® I-Code1.</param>
        /// <param name="_pauseAfterFound_ms">The System will wait for the given time after the tag is found.</param>
        /// <param name="_autoOff">The number of WUP/REQA that the device will act before turning off the field. If not set, 32 will be used.</param>
        public IntControlHandler_NDEF_Write(NdefMessageTlv _ndefToWrite, InterfaceControl _intControl, bool _useNewTransparent, int _pauseAfterFound_ms, byte _autoOff)
        {
            // The interface must exist and be open before construction; Clear then builds the
            // first decoder with the default tag type.
            if (_intControl == null)
            {
                throw new ArgumentNullException("InterfaceControl is null");
            }

            if (!_intControl.IsOpen)
            {
                throw new ArgumentNullException("InterfaceControl is not initialized");
            }

            m_IntControl = _intControl;
            m_NdefMessageToWrite = _ndefToWrite ?? throw new ArgumentNullException("NDEF to write cannot be null");
            m_UseNewTransparent = _useNewTransparent;
            PauseAfterFound_ms = _pauseAfterFound_ms;
            AutoOffToPerform = _autoOff;
            Clear();
        }

        /// <summary>
        /// Initializes the "NDEF Manager Write" with a valid Interface Control.
        /// </summary>
        /// <param name="_intControl">The interface control this ExtraHandler will communicate with. Must have valid COM port and started</param>
        /// <param name="_ndefToWrite">The NDEF Tlv object to write into the tag</param>
        /// <param name="_useNewTransparent">Use the new transparent commands. This only works for ISO14443A iID® I-Code1.</param>
        /// <param name="_pauseAfterFound_ms">The System will wait for the given time after the tag is found.</param>
        public IntControlHandler_NDEF_Write(NdefMessageTlv _ndefToWrite, InterfaceControl _intControl, bool _useNewTransparent, int _pauseAfterFound_ms)
        : this(_ndefToWrite, _intControl, _useNewTransparent, _pauseAfterFound_ms, 32)
        { }

        /// <summary>
        /// Initializes the "NDEF Manager Write" with a valid Interface Control.
        /// </summary>
        /// <param name="_intControl">The interface control this ExtraHandler will communicate with. Must have valid COM port and started</param>
        /// <param name="_ndefToWrite">The NDEF Tlv object to write into the tag</param>
        /// <param name="_useNewTransparent">Use the new transparent commands. This only works for ISO14443A iID® I-Code1.</param>
        public IntControlHandler_NDEF_Write(NdefMessageTlv _ndefToWrite, InterfaceControl _intControl, bool _useNewTransparent)
            : this(_ndefToWrite, _intControl, _useNewTransparent, 0, 32)
        { }

        /// <summary>
        /// Initializes the "NDEF Manager Write" with a valid Interface Control.
        /// </summary>
        /// <param name="_intControl">The interface control this ExtraHandler will communicate with. Must have valid COM port and started</param>
        /// <param name="_ndefToWrite">The NDEF Tlv object to write into the tag</param>
        public IntControlHandler_NDEF_Write(NdefMessageTlv _ndefToWrite, InterfaceControl _intControl)
            : this(_ndefToWrite, _intControl, false, 0, 32)
        { }

        #endregion Constructors/Destructors

        #region Public Functions

        /// <summary>
        /// The subscription lasts until a COMPLETED or CANCELLED marker result, or Dispose, removes
        /// it.
        /// </summary>
        private void InterfaceControl_AddEventHandler()
        {
            m_IntControl.CommandResultChanged += IntControl_CommandResultChanged;
        }

        private void InterfaceControl_DisposeEventHandler()
        {
            m_IntControl.CommandResultChanged -= IntControl_CommandResultChanged;
        }

        /// <summary>
        /// Starts the process of detecting an RFID tag and writing the value given in the constructor.
        /// </summary>
        public void StartWriting()
        {
            // Auto-off is set, then both searches run in turn. ErrorHandling(true, true) lets a
            // failed search move on to the next command, and REPEAT_ALL restarts the list from
            // SetAutoOff, so the search loops until a tag answers or the cycle limit is passed.
            List<Command> newIntControlColl = new List<Command>
            {
                new Command(CmdNameSetAutoOff, m_IntControl.get3000Command(Communication.Protocols.iID3000Pro.CMDbytes.Reader_SetAutoOff, new byte[] {AutoOffToPerform})),
                new Command(CmdNameSearchIso14443A, m_IntControl.get3000Command(Communication.Protocols.iID3000Pro.CMDbytes.MIFARE_ReadUID, null), null, new ErrorHandling(true, true)),
                new Command(CmdNameSearchIso15693, m_IntControl.get3000Command(Communication.Protocols.iID3000Pro.CMDbytes.ISO15693_UID, null), null, new ErrorHandling(true, true)),
                new Command("REPEAT_ALL")
            };

            // The handler is attached before anything is sent, so the first result already reaches
            // it.
            InterfaceControl_AddEventHandler();
            m_IntControl.StartSendingCommands(newIntControlColl);
        }

        /// <summary>
        /// Resets the search and read state, drops the subscribers of most events and detaches from
        /// the interface control, so later results no longer reach this object.
        /// </summary>
        public void Dispose()
        {
            Clear();

            TagFound = null;
            NfcTlvReadCompleted = null;
            NdefMessageWritten = null;
            NdefFormatError = null;
            InterfaceControl_DisposeEventHandler();
        }

        #endregion Public Functions

        #region Private Functions

        /// <summary>
        /// Number of blocks the decoder still expects; the fallback 4 applies only when no decoder
        /// exists.
        /// </summary>
        private int StillToRead
        {
            get
            {
                if (m_NfcTlvManager != null)
                {
                    return m_NfcTlvManager.StillToRead;
                }

                return 4;
            }
        }

        /// <summary>
        /// There is no null check here: this relies on Clear having created the decoder.
        /// </summary>
        private int NextBlockToRead
        {
            get
            {
                return m_NfcTlvManager.NextBlockToRead;
            }
        }

        /// <summary>
        /// Runs at construction, in Dispose and on every search hit. The new decoder takes the
        /// current m_NfcTagType, so callers set the type first; m_OptionIso15693 and
        /// m_TagBlockLength keep their values.
        /// </summary>
        private void Clear()
        {
            m_NumSearchCycles = 0;
            m_OptionSetIso15693 = false;
            m_TagFoundRaised = false;
            m_LastTagId = null;
            m_NfcTlvManager?.Clear();
            m_NfcTlvManager = new NfcTlvDecoder(m_NfcTagType);
            m_MaxBlockWritten = 0;
            m_WriteProgress_Total = 0;
            m_WriteProgress_Current = 0;
        }

        /// <summary>
        /// Drives the whole sequence: a result of 0 dispatches on the command name, 0xFF reports
        /// failure, and any other result is ignored.
        /// </summary>
        private void IntControl_CommandResultChanged(object sender, CommandResultEventArgs e)
        {
            if (e.Result == 0)
            {
                switch (e.OperationName)
                {
                    case "REPEAT_ALL":
                        m_NumSearchCycles++;

                        // With the limit at 10, the eleventh loop without a hit queues the NoTAG
                        // marker.
                        if (m_NumSearchCycles > MaxNumSearchCycles)
                        {
                            OperationFailed_NoTAG();
                        }
                        break;

                    case CmdNameSearchIso14443A:
                        {
                            // The type is set before Clear so that the new decoder matches the
                            // tag.
                            m_NfcTagType = NfcTagTypes.TagType2;
                            Clear();

                            m_LastTagId = e.Data.ToArray();

                            if (PauseAfterFound_ms > 0)
                            {
                                Thread.Sleep(PauseAfterFound_ms);
                            }

                            StartReadingNextBlock();
                        }
                        break;

                    case CmdNameSearchIso15693:
                        {
                            m_NfcTagType = NfcTagTypes.TagType5;
                            Clear();

                            m_LastTagId = e.Data.ToArray();
                            // The option byte is derived from the same UID answer and goes out
                            // before the first block read.
                            m_OptionIso15693 = ISO15693_TagType.getTAGISOTypeFlag(e.Data.ToArray());

                            if (PauseAfterFound_ms > 0)
                            {
                                Thread.Sleep(PauseAfterFound_ms);
                            }

                            StartReadingNextBlock();
                        }
                        break;

                    case CmdNameSetOptionIso15693:
                        // From now on StartReadingNextBlock leaves out SetOption.
                        m_OptionSetIso15693 = true;
                        break;

                    case CmdNameReadBytes:
                        {
                            try
                            {
                                // If the decoder rejects a block, the read ends. With no CC block
                                // decoded yet the NoNDEF marker is queued, otherwise NoTAG;
                                // TagFound is still raised with the current CC block.
                                m_NfcTlvManager.AddReadSingleBlock(e.Data.ToArray());
                            }
                            catch
                            {
                                if (m_NfcTlvManager.CC_Block == null)
                                {
                                    OperationFailed_NoNDEF();
                                }
                                else
                                {
                                    OperationFailed_NoTAG();
                                }

                                try
                                {
                                    if (TagFound != null)
                                    {
                                        TagFound(this, m_NfcTagType, m_LastTagId, m_NfcTlvManager.CC_Block);
                                        m_TagFoundRaised = true;
                                    }
                                }
                                catch { }

                                return;
                            }

                            // The first accepted block of this tag raises TagFound, and
                            // m_TagFoundRaised keeps later blocks from raising it again.
                            if (!m_TagFoundRaised && m_NfcTlvManager != null)
                            {
                                try
                                {
                                    if (TagFound != null)
                                    {
                                        TagFound(this, m_NfcTagType, m_LastTagId, m_NfcTlvManager.CC_Block);
                                        m_TagFoundRaised = true;
                                    }
                                }
                                catch { }
                            }

                            // Reading goes one block per round trip until the decoder reports
                            // nothing left. The write plan is then built; any exception there (no
                            // CC block, write disabled, message too large, another page) is
                            // reported as a failed write.
                            if (StillToRead > 0)
                            {
                                StartReadingNextBlock();
                            }
                            else
                            {
                                try
                                {
                                    TlvReadFinished();
                                }
                                catch
                                {
                                    try
                                    {
                                        NdefMessageWritten?.Invoke(this, null, int.MinValue);
                                    }
                                    catch { }
                                }
                            }
                        }
                        break;

                    case CmdNameSectorSelect1:
                        {
                            // An empty answer, or a first byte other than 0x0A, queues the read
                            // batch again, and that batch sends the page select again because
                            // NextBlockToRead has not changed. On 0x0A no new batch is queued
                            // here.
                            if (e.Data == null)
                            {
                                StartReadingNextBlock();
                                break;
                            }

                            if (e.Data.Count < 1)
                            {
                                StartReadingNextBlock();
                                break;
                            }

                            if (e.Data[0] == 0x0A)
                            {
                                //no error selecting sector!
                                break;
                            }

                            StartReadingNextBlock();
                        }
                        break;

                    case CmdNameSectorSelect2:
                        // Queues a new read batch for NextBlockToRead.
                        StartReadingNextBlock();
                        break;

                    case CmdNameWriteBytes:
                        // One tick per block write; the total is set in TlvReadFinished.
                        m_WriteProgress_Current++;

                        try
                        {
                            WritingProgressChanged?.Invoke(this, m_WriteProgress_Current, m_WriteProgress_Total);
                        }
                        catch { }
                        break;

                    case CmdNameWriteFinished:
                        {
                            try
                            {
                                // Bytes used counts every block up to the highest one written,
                                // minus the blocks in front of the data area. For Type 2 with
                                // m_MaxBlockWritten 10 and 4-byte blocks that is 10 × 4 − 12 = 28;
                                // for Type 5 with block 5 it is 5 × 4 − 4 = 16.
                                int numBytesWritten = m_MaxBlockWritten * m_TagBlockLength;
                                switch (m_NfcTagType)
                                {
                                    case NfcTagTypes.TagType2:
                                        numBytesWritten -= (4 * 3); //3 Blocks of 4 bytes not used
                                        break;
                                    case NfcTagTypes.TagType5:
                                        numBytesWritten -= 4 * 1; //1 Block of 4 bytes not used (no I2C)
                                        break;
                                    default:
                                        break;
                                }

                                NdefMessageWritten?.Invoke(this, m_NdefMessageToWrite, numBytesWritten);
                            }
                            catch { }
                            // Unsubscribing ends the session; a new StartWriting subscribes again.
                            InterfaceControl_DisposeEventHandler();
                        }
                        break;

                    case CmdNameOperationCancelled_NoTag:
                        {
                            try
                            {
                                // No tag was found in time, so the failure is signalled with a
                                // null message and int.MinValue.
                                NdefMessageWritten?.Invoke(this, null, int.MinValue);
                            }
                            catch { }
                            InterfaceControl_DisposeEventHandler();
                        }
                        break;

                    case CmdNameOperationCancelled_NoNDEF:
                        {
                            try
                            {
                                NdefFormatError?.Invoke(this);
                            }
                            catch { }
                            InterfaceControl_DisposeEventHandler();
                        }
                        break;

                    default:
                        break;
                }
            }
            else if (e.Result == 0xFF)
            {
                // Result 0xFF only reports failure; the handler stays subscribed.
                try
                {
                    NdefMessageWritten?.Invoke(this, null, int.MinValue);
                }
                catch { }
            }
            return;
        }

        /// <summary>
        /// Builds the command batch for NextBlockToRead according to the tag type and queues it;
        /// tag types other than 2 and 5 queue an empty batch.
        /// </summary>
        private void StartReadingNextBlock()
        {
            List<Command> newIntControlColl = new List<Command>();

            switch (m_NfcTagType)
            {
                case NfcTagTypes.TagType2:
                    {
                        // True when the block is the first of a new 256-block page, so that page
                        // must be selected before the one-byte address works: 256 gives 0x100
                        // against 0x000. Block 0 also matches, since −1 masks to 0xFF00.
                        if ((NextBlockToRead & 0xFF00) != ((NextBlockToRead - 1) & 0xFF00))
                        {
                            //small hack here to set a block that is outside the initial 256 blocks!
                            newIntControlColl.Add(new Command(CmdNameSectorSelect1, m_IntControl.get3000Command((byte)Communication.Protocols.iID3000Pro.CMDbytes.ISO15693_Transparent,
                                                new byte[] {0x02, 0x02, 0x02,
                                                             0x00, 0x00, MaxNumSearchCycles, 0x00, 0x00, //this should be constant for this function
                                                             0xC2, 0xFF
                                                })));

                            // The page number is the high byte of the block number, so 260 gives
                            // 1; the read below then sends only the low byte, so 260 gives 4.
                            newIntControlColl.Add(new Command(CmdNameSectorSelect2, m_IntControl.get3000Command((byte)Communication.Protocols.iID3000Pro.CMDbytes.ISO15693_Transparent,
                                                  new byte[] {0x02, 0x02, 0x02,
                                                              0x00, 0x00, MaxNumSearchCycles, 0x00, 0x00, //this should be constant for this function
                                                              (byte)((NextBlockToRead & 0xFF00) >> 8), 0x00, 0x00, 0x00 })));
                        }

                        // There are two Type 2 read formats: the short 0xC1 form with the block
                        // byte, or a transparent frame whose header carries MaxNumSearchCycles.
                        if (m_UseNewTransparent)
                        {
                            newIntControlColl.Add(new Command(CmdNameReadBytes, m_IntControl.get3000Command(0xC1,
                                                new byte[] {
                                                        0x60,
                                                        (byte)NextBlockToRead})));
                        }
                        else
                        {
                            newIntControlColl.Add(new Command(CmdNameReadBytes, m_IntControl.get3000Command((byte)Communication.Protocols.iID3000Pro.CMDbytes.ISO15693_Transparent,
                                                new byte[] {0x02, 0x02, 0x02, 0x02,
                                                         0x00, MaxNumSearchCycles, 0x00, 0x00, //this should be constant for this function
                                                         0x30, (byte)NextBlockToRead})));
                        }
                    }
                    break;

                case NfcTagTypes.TagType5:
                    // SetOption goes out in front of every Type 5 read until its result arrives
                    // and sets m_OptionSetIso15693.
                    if (!m_OptionSetIso15693)
                    {
                        newIntControlColl.Add(new Command(CmdNameSetOptionIso15693, m_IntControl.get3000Command((byte)Communication.Protocols.iID3000Pro.CMDbytes.Reader_SetOption,
                                            new byte[] {
                                                        m_OptionIso15693
                    })));
                    }

                    // Type 5 blocks are addressed by one byte, so only the low 8 bits of
                    // NextBlockToRead are sent.
                    newIntControlColl.Add(new Command(CmdNameReadBytes, m_IntControl.get3000Command((byte)Communication.Protocols.iID3000Pro.CMDbytes.ISO15693_ReadBlock,
                                            new byte[] {
                                                (byte)NextBlockToRead })));
                    break;

                default:
                    break;
            }

            m_IntControl.StartSendingCommands(newIntControlColl);
        }

        /// <summary>
        /// Type 2 blocks are always 4 bytes; for Type 5 the length of the given block data becomes
        /// the block length.
        /// </summary>
        private void SetBlockLength(byte[] _byteArray)
        {
            switch (m_NfcTagType)
            {
                case NfcTagTypes.TagType2:
                    m_TagBlockLength = 4;
                    break;

                case NfcTagTypes.TagType5:
                    m_TagBlockLength = _byteArray.Length;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// One planned block write: the target block number and exactly one block of data.
        /// </summary>
        private struct WriteDataInfo
        {
            public int BlockNum;

            public byte[] DataToWrite;

            public WriteDataInfo(int _blockNum, byte[] _dataToWrite)
            {
                BlockNum = _blockNum;
                DataToWrite = _dataToWrite;
            }
        };

        /// <summary>
        /// Collects the decoded TLVs whose T is 0x02 and re-parses each one from its bytes; the
        /// result is an empty array, not null, when there are none.
        /// </summary>
        private MemoryControlTlv[] GetMemControlTLVs()
        {
            List<MemoryControlTlv> retList = new List<MemoryControlTlv>();

            for (int i = 0; i < m_NfcTlvManager.NfcTlvList.Count; i++)
            {
                if (m_NfcTlvManager.NfcTlvList[i].T == 0x02)
                {
                    retList.Add(new MemoryControlTlv(m_NfcTlvManager.NfcTlvList[i].ToByteArray()));
                }
            }
            return retList.ToArray();
        }

        /// <summary>
        /// Plans and queues the whole write once reading is done. It keeps the TLVs in front of the
        /// first NDEF or terminator TLV, writes a placeholder message TLV, then the real message,
        /// and signals any failure by throwing, which the ReadBytes case turns into a failed-write
        /// event.
        /// </summary>
        private void TlvReadFinished()
        {
            if (m_NfcTlvManager.CC_Block == null)
            {
                throw new NullReferenceException("CC Block must be initialized!");
            }
            else
            {
                if (m_NfcTlvManager.CC_Block.IsWriteDisabled)
                {
                    throw new Exception("Write disabled in CC Block");
                }
            }

            try
            {
                NfcTlvReadCompleted?.Invoke(this, m_NfcTlvManager.NfcTlvList);
            }
            catch { }

            // The data area starts at block 1 for Type 5 and at block 4 for Type 2.
            int currentBlockNum = 1; // starts at block 1 because of CC block!
            int tagBlockLength = m_TagBlockLength;
            if (m_NfcTagType == NfcTagTypes.TagType2)
            {
                currentBlockNum = 4;
            }

            // Only the TLVs before the first NDEF message or terminator are kept; everything from
            // that point on is overwritten.
            List<NFC_TLV> newTlvBlocks = new List<NFC_TLV>();
            for (int i = 0; i < m_NfcTlvManager.NfcTlvList.Count; i++)
            {
                if (m_NfcTlvManager.NfcTlvList[i].IsNdefMessageTLV || m_NfcTlvManager.NfcTlvList[i].IsTerminatorTLV)
                {
                    break;
                }
                newTlvBlocks.Add(m_NfcTlvManager.NfcTlvList[i]);
            }

            var tlvBytesToAdd = new List<byte>();
            tlvBytesToAdd.AddRange(GetTlvBytesToWrite(newTlvBlocks));

            // The kept TLVs plus the message must fit the CC block's memory size; the terminator
            // is added only if it fits as well.
            if (tlvBytesToAdd.Count + m_NdefMessageToWrite.ToByteArray().Length > m_NfcTlvManager.CC_Block.MemoryInBytes)
            {
                throw new Exception("Byte Array does not fit into Tag!");
            }

            bool shouldInsertTerminator = tlvBytesToAdd.Count + m_NdefMessageToWrite.ToByteArray().Length + new TerminatorTlv().ToByteArray().Length
                                            <= m_NfcTlvManager.CC_Block.MemoryInBytes;

            // Blocks fully covered by the kept TLVs are skipped, and only the tail of the last
            // partial block is rewritten. With 6 bytes of kept TLVs and 4-byte blocks, Type 2
            // starts at block 4 + 1 = 5 and the last 2 bytes are kept.
            currentBlockNum += tlvBytesToAdd.Count / tagBlockLength;

            int sectorOffset = tlvBytesToAdd.Count % tagBlockLength;

            while (tlvBytesToAdd.Count > sectorOffset)
            {
                tlvBytesToAdd.RemoveAt(0);
            }

            var memControlTLVs = GetMemControlTLVs();

            var writeInfoColl2 = new List<WriteDataInfo>();
            var writeInfoColl3 = new List<WriteDataInfo>();
            int addr2 = currentBlockNum;

            var dataToWrite2 = new List<byte>();

            // First pass: the kept tail plus the bytes of a default-constructed NdefMessageTlv,
            // zero-padded to whole blocks, fills writeInfoColl2.
            List<byte> toAdd = new List<byte>();
            toAdd.AddRange(tlvBytesToAdd.ToArray());
            toAdd.AddRange(new NFC_TLV(new NdefMessageTlv()).ToByteArray());

            while ((toAdd.Count % tagBlockLength) != 0)
            {
                toAdd.Add(0x00);
            }

            // Each block address is moved past any memory-control area that starts exactly there,
            // by NumberOfBytes / block length blocks; a 16-byte area with 4-byte blocks skips 4
            // blocks. An area that is not a whole number of blocks throws.
            while (toAdd.Count > 0)
            {
                if (toAdd.Count < tagBlockLength)
                {
                    throw new Exception("error writing!!");
                }

                if (memControlTLVs != null)
                {
                    foreach (MemoryControlTlv mTLV in memControlTLVs)
                    {
                        if ((addr2 * tagBlockLength) == mTLV.GetByteAddr())
                        {
                            if ((mTLV.NumberOfBytes % tagBlockLength) > 0)
                                throw new Exception("Number of bytes in MemoryControlTlv is not multiple of block length!!!");
                            addr2 += (mTLV.NumberOfBytes / tagBlockLength);
                        }
                    }
                }

                writeInfoColl2.Add(new WriteDataInfo(addr2, toAdd.GetRange(0, tagBlockLength).ToArray()));
                addr2++;
                toAdd.RemoveRange(0, tagBlockLength);
            }
            //write2 scheme
            addr2 = currentBlockNum;

            // The second pass uses the same start and the same skipping for the real message, plus
            // the terminator when it fits; m_MaxBlockWritten ends at the last address used.
            toAdd.Clear();
            toAdd.AddRange(tlvBytesToAdd.ToArray());
            toAdd.AddRange(m_NdefMessageToWrite.ToByteArray());

            if (shouldInsertTerminator)
            {
                toAdd.AddRange(new NFC_TLV(new TerminatorTlv()).ToByteArray());
            }

            while ((toAdd.Count % tagBlockLength) != 0)
            {
                toAdd.Add(0x00);
            }

            while (toAdd.Count > 0)
            {
                if (toAdd.Count < tagBlockLength)
                {
                    throw new Exception("error writing!!");
                }

                if (memControlTLVs != null)
                {
                    foreach (MemoryControlTlv mTLV in memControlTLVs)
                    {
                        if ((addr2 * tagBlockLength) == mTLV.GetByteAddr())
                        {
                            if ((mTLV.NumberOfBytes % tagBlockLength) > 0)
                                throw new Exception("Number of bytes in MemoryControlTlv is not multiple of block length!!!");
                            addr2 += (mTLV.NumberOfBytes / tagBlockLength);
                        }
                    }
                }

                writeInfoColl3.Add(new WriteDataInfo(addr2, toAdd.GetRange(0, tagBlockLength).ToArray()));
                m_MaxBlockWritten = addr2;
                addr2++;
                toAdd.RemoveRange(0, tagBlockLength);
            }

            var newIntControlColl = new List<Command>();
            //finish build of data to write

            // because of page addressing (Can only address up to 256 blocks at a time using 1 byte), this operation can be slower than it needs to be!

            int latestBlockRead = NextBlockToRead - 1;
            // When the last read lies beyond the first 256 blocks, writing must start in that same
            // page, because no page select is sent before the writes.
            if ((latestBlockRead & 0xFF00) > 0)
            {
                if (writeInfoColl2.Count > 0)
                {
                    if ((writeInfoColl2[0].BlockNum & 0xFF00) != (latestBlockRead & 0xFF00))
                    {
                        throw new NotSupportedException("Writing into another sector is not supported");
                    }
                }
            }

            // The placeholder blocks are written first, in order.
            while (writeInfoColl2.Count > 0)
            {
                dataToWrite2.Clear();
                // Only the low byte of the block number is sent.
                dataToWrite2.Add((byte)(writeInfoColl2[0].BlockNum));
                dataToWrite2.AddRange(writeInfoColl2[0].DataToWrite);
                newIntControlColl.AddRange(GetWriteCommands(dataToWrite2));
                writeInfoColl2.RemoveAt(0);
            }
            // Next comes the real message from its third block onward, in order, and then its
            // second and first blocks. Blocks b0…b4 go out as b2, b3, b4, b1, b0, so the start of
            // the data area holds the placeholder until the last two writes.
            while (writeInfoColl3.Count > 2)
            {
                dataToWrite2.Clear();
                dataToWrite2.Add((byte)(writeInfoColl3[2].BlockNum));
                dataToWrite2.AddRange(writeInfoColl3[2].DataToWrite);
                newIntControlColl.AddRange(GetWriteCommands(dataToWrite2));
                writeInfoColl3.RemoveAt(2);
            }
            while (writeInfoColl3.Count > 0)
            {
                dataToWrite2.Clear();
                dataToWrite2.Add((byte)(writeInfoColl3[writeInfoColl3.Count - 1].BlockNum));
                dataToWrite2.AddRange(writeInfoColl3[writeInfoColl3.Count - 1].DataToWrite);
                newIntControlColl.AddRange(GetWriteCommands(dataToWrite2));
                writeInfoColl3.RemoveAt(writeInfoColl3.Count - 1);
            }

            // The result of the COMPLETED marker raises NdefMessageWritten with the byte count.
            newIntControlColl.Add(new Command(CmdNameWriteFinished));

            m_WriteProgress_Current = 0;
            // The total includes the marker command.
            m_WriteProgress_Total = newIntControlColl.Count;

            m_IntControl.StartSendingCommands(newIntControlColl);
        }

        /// <summary>
        /// Concatenates the serialized TLVs. It returns null when the CC block disables writing, a
        /// case TlvReadFinished has already rejected before calling it.
        /// </summary>
        private byte[] GetTlvBytesToWrite(List<NFC_TLV> _tlvToWrite)
        {
            if (m_NfcTlvManager.CC_Block != null)
            {
                if (m_NfcTlvManager.CC_Block.IsWriteDisabled)
                {
                    return null;
                }
            }

            var retColl = new List<byte>();

            var memControlTLVs = GetMemControlTLVs();
            for (int i = 0; i < _tlvToWrite.Count; i++)
            {
                retColl.AddRange(_tlvToWrite[i].ToByteArray());
            }

            return retColl.ToArray();
        }

        /// <summary>
        /// Wraps one block write (block byte followed by data) into the command for the tag type.
        /// The Type 2 prefixes are inserted into the list passed in, and other tag types produce no
        /// command.
        /// </summary>
        private Command[] GetWriteCommands(List<byte> _paramBytes)
        {
            List<Command> retList = new List<Command>();
            switch (m_NfcTagType)
            {
                case NfcTagTypes.TagType2:
                    {
                        // Type 2 writes are refused once reading has gone past block 255.
                        if (NextBlockToRead > 0xFF)
                        {
                            throw new NotSupportedException("Writing outside the first sector is not supported");
                        }

                        if (m_UseNewTransparent)
                        {
                            // New transparent form: 0x80 goes in front of the block byte and data,
                            // sent as command 0xC1.
                            _paramBytes.Insert(0, 0x80);

                            retList.Add(new Command(CmdNameWriteBytes, m_IntControl.get3000Command(0xC1,
                                                _paramBytes.ToArray())));
                        }
                        else
                        {
                            // Transparent form: a frame header carrying MaxNumSearchCycles and
                            // 0xA2 goes in front of the block byte and data.
                            _paramBytes.InsertRange(0, new byte[] {0x02, 0x02, 0x02,
                                                        0x00, 0x00, MaxNumSearchCycles, 0x00, 0x00, //this should be constant for this function
                                                        0xA2
                                                      });

                            retList.Add(new Command(CmdNameWriteBytes, m_IntControl.get3000Command((byte)Communication.Protocols.iID3000Pro.CMDbytes.ISO15693_Transparent,
                                                _paramBytes.ToArray())));
                        }
                    }
                    break;

                case NfcTagTypes.TagType5:
                    {
                        // Type 5 passes the block byte and data as the parameters of WriteBlock.
                        retList.Add(new Command(CmdNameWriteBytes, m_IntControl.get3000Command((byte)Communication.Protocols.iID3000Pro.CMDbytes.ISO15693_WriteBlock,
                                            _paramBytes.ToArray())));
                    }
                    break;

                default:
                    break;
            }
            return retList.ToArray();
        }

        /// <summary>
        /// Cancellation travels through the command queue: the marker's own result reaches the
        /// handler, which raises NdefMessageWritten with null and unsubscribes.
        /// </summary>
        private void OperationFailed_NoTAG()
        {
            List<Command> newIntControlColl = new List<Command>
            {
                new Command(CmdNameOperationCancelled_NoTag)
            };

            m_IntControl.StartSendingCommands(newIntControlColl);
        }

        /// <summary>
        /// Same path as the NoTAG marker, but the handler raises NdefFormatError.
        /// </summary>
        private void OperationFailed_NoNDEF()
        {
            List<Command> newIntControlColl = new List<Command>
            {
                new Command(CmdNameOperationCancelled_NoNDEF)
            };

            m_IntControl.StartSendingCommands(newIntControlColl);
        }

        #endregion Private Functions
    }
}
