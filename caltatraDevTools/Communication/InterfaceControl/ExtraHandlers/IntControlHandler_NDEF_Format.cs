/*
 * Formats an NFC tag for NDEF by driving an InterfaceControl command queue through a chain of
 * result callbacks. StartFormatting queues a repeating search for ISO 14443A and ISO 15693 tags.
 * The first search that succeeds fixes the tag type and triggers a read of the capability
 * container. If the bytes read parse as a CC block, NdefFormatCompleted reports it; otherwise the
 * handler works out the memory size, writes a default CC and a terminator TLV, and reads the CC
 * again to confirm. After too many fruitless search cycles a cancel marker is queued, and its
 * completion raises NdefFormatCompleted with a null block.
 */
using System;
using System.Collections.Generic;
using caltatra.DevTools.DataStructures;
using caltatra.DevTools.DataStructures.NFC;
using caltatra.DevTools.DataStructures.NFC.CCBlocks;
using caltatra.DevTools.Communication.InterfaceControl.CommandInfo;

namespace caltatra.DevTools.Communication.InterfaceControl.ExtraHandlers
{

  /// <summary>
  /// The handler subscribes in its constructor, so it sees every result sent through that
  /// InterfaceControl until Dispose, but only acts on results whose OperationName matches one of
  /// its own command names or REPEAT_ALL.
  /// </summary>
  public class IntControlHandler_NDEF_Format
  {
    /// <summary>
    /// Holds an NfcTagTypes value set by whichever search reports success; StartReadingCC,
    /// CheckBytesCC and StartWritingCC each switch on it, and a value matching neither case makes
    /// them queue an empty command list.
    /// </summary>
    private int m_NfcTagType;

    #region Events

    /// <summary>
    /// Receives the parsed CC block on success, or null when the operation was cancelled or a read,
    /// authentication or system-info step returned no data.
    /// </summary>
    public delegate void NdefFormatCompletedEventHandler(object sender, CCBlock_Base _ccBlock);

    public event NdefFormatCompletedEventHandler NdefFormatCompleted;

    #endregion //Events

    #region Constructor

    /// <summary>
    /// Throws before any state is set if the interface is missing or not open. The subscription
    /// made here stays active until Dispose, so results are handled even before StartFormatting is
    /// called. AutoOffToPerform is sent as the single argument of the first queued command;
    /// PauseAfterFound_ms is only stored.
    /// </summary>
    public IntControlHandler_NDEF_Format(InterfaceControl _intControl, int _pauseAfterFound_ms, byte _autoOff)
    {
      if (_intControl == null)
      {
        throw new ArgumentNullException("InterfaceControl is null");
      }
      if (!_intControl.IsOpen)
      {
        throw new ArgumentException("InterfaceControl is not initialized");
      }

      this.m_IntControl = _intControl;
      PauseAfterFound_ms = _pauseAfterFound_ms;
      AutoOffToPerform = _autoOff;
      this.m_IntControl.CommandResultChanged += this.IntControl_CommandResultChanged;
    }

    public IntControlHandler_NDEF_Format(InterfaceControl _intControl, int _pauseAfterFound_ms) : this(_intControl, _pauseAfterFound_ms, 0x20)
    {
    }

    public IntControlHandler_NDEF_Format(InterfaceControl _intControl) : this(_intControl, 0, 0x20)
    {
    }

    #endregion Constructor

    #region Public

    /// <summary>
    /// Resetting the counter gives each start the full MaxNumSearchCycles passes again.
    /// </summary>
    public void StartFormatting()
    {
      this.m_NumSearchCycles = 0;

      List<Command> commandList = new List<Command>();
      // Reset automatic field on/off, restart timer
      commandList.Add(new Command(IntControlHandler_NDEF_Format.CmdNameSetAutoOff, this.m_IntControl.get3000Command(0xF5, new byte[] { this.AutoOffToPerform })));
      // Search for ISO type A
      commandList.Add(new Command(IntControlHandler_NDEF_Format.CmdNameSearchIso14443A, this.m_IntControl.get3000Command(0xC8, null), null, new CommandInfo.ErrorHandling(true, true)));
      // Search for ISO type V
      commandList.Add(new Command(IntControlHandler_NDEF_Format.CmdNameSearchIso15693, this.m_IntControl.get3000Command(0x20, null), null, new CommandInfo.ErrorHandling(true, true)));
     
      // Each completion of this entry is counted as one search cycle in
      // IntControl_CommandResultChanged.
      commandList.Add(new Command("REPEAT_ALL"));

      this.m_IntControl.StartSendingCommands(commandList);
    }

    /// <summary>
    /// After this, a later StartFormatting would still queue commands, but no result would be
    /// handled and no event raised.
    /// </summary>
    public void Dispose()
    {
      this.NdefFormatCompleted = null;
      this.m_IntControl.CommandResultChanged -= this.IntControl_CommandResultChanged;
    }

    #endregion Public

    #region InterfaceControl events

    /// <summary>
    /// Only CommandFinishedOK results advance the sequence, with one exception: a failed MIFARE
    /// authentication still leads to a CC write, sized for 48 bytes instead of 192. Each branch
    /// queues the next step, so search, CC read, authentication or system info, CC and terminator
    /// write, and the confirming CC read are all chained through this method.
    /// </summary>
    private void IntControl_CommandResultChanged(object sender, CommandResultEventArgs e)
    {
      if (e.Result == CommandResult.CommandFinishedOK)
      {
        switch (e.OperationName)
        {
          case "REPEAT_ALL":
            this.m_NumSearchCycles++;
            // With MaxNumSearchCycles at 10, the cancel marker is queued when the 11th REPEAT_ALL
            // completes.
            if (this.m_NumSearchCycles > MaxNumSearchCycles)
            {
              this.OperationFailed();
            }
            break;
          case IntControlHandler_NDEF_Format.CmdNameSearchIso14443A:
            // Any ISO 14443A tag found is treated as type 2.
            this.m_NfcTagType = (int)NfcTagTypes.NfcTagType2;
            this.StartReadingCC();
            break;

          case IntControlHandler_NDEF_Format.CmdNameSearchIso15693:
            this.m_NfcTagType = (int)NfcTagTypes.NfcTagType5Unknown;
            // The option flag taken from the inventory response is sent before the first ISO 15693
            // CC read.
            this.m_OptionIso15693 = ISO15693_TagType.getTAGISOTypeFlag(e.Data.ToArray());
            this.StartReadingCC();
            break;

          case IntControlHandler_NDEF_Format.CmdNameSetOptionIso15693:
            // Never reset in this class, so the option command is sent only once for the handler's
            // lifetime.
            this.m_OptionSetIso15693 = true;
            break;

          case IntControlHandler_NDEF_Format.CmdNameReadBytes:
            if (e.Data != null)
            {
              this.CheckBytesCC(e.Data.ToArray());
            }
            else
            {
              this.NotifyFailed();
            }
            break;

          case IntControlHandler_NDEF_Format.CmdNameMifAuth:
            if (e.Data != null)
            {
              // A first reply byte of 0xAF leads to a CC for 192 (0xC0) bytes; any other first
              // byte ends the sequence with no command and no event.
              if (e.Data[0] == 0xAF)
              {
                this.StartWritingCC(0xC0, 0x00);
              }
            }
            else
            {
              this.NotifyFailed();
            }
            break;

          case IntControlHandler_NDEF_Format.CmdNameInfoIso15693:
            if (e.Data != null)
            {
              this.DecodeIso15693GetSystemInfo(e.Data.ToArray());
            }
            else
            {
              this.NotifyFailed();
            }
            break;

          case IntControlHandler_NDEF_Format.CmdNameWriteTerminatorTlv:
            // Reading the CC again after the terminator write lets CheckBytesCC accept the new CC
            // and raise NdefFormatCompleted.
            this.StartReadingCC();
            break;

          case IntControlHandler_NDEF_Format.CmdNameOperationCancelled:
            // The marker queued by OperationFailed ends here, turning an exhausted search into a
            // null NdefFormatCompleted.
            this.NotifyFailed();
            break;

        }
      } 
      else if (e.OperationName == IntControlHandler_NDEF_Format.CmdNameMifAuth)
      {
        // A non-OK authentication result falls back to a 48-byte (0x30) memory size.
        this.StartWritingCC(0x30, 0x00); 
      }
    }

    #endregion InterfaceControl events

    #region Private

    /// <summary>
    /// Queues the CC read for the current tag type; its result comes back as CmdNameReadBytes and
    /// goes to CheckBytesCC.
    /// </summary>
    private void StartReadingCC()
    {
      List<Command> commandList = new List<Command>();
      switch (this.m_NfcTagType)
      {
        case (int)NfcTagTypes.NfcTagType2:
          commandList.Add(new Command(IntControlHandler_NDEF_Format.CmdNameReadBytes, this.m_IntControl.get3000Command(0x7D, new byte[] { 0x02, 0x02, 0x02, 0x02, 0x00, 0x0A, 0x00, 0x00, 0x30, 0x03 })));
          break;
        case (int)NfcTagTypes.NfcTagType5Unknown:
          // For ISO 15693 the CC read is of block 0, preceded by the option command until its
          // success has been recorded.
          if (!this.m_OptionSetIso15693) commandList.Add(new Command(IntControlHandler_NDEF_Format.CmdNameSetOptionIso15693, this.m_IntControl.get3000Command(33, new byte[] { this.m_OptionIso15693 })));
          commandList.Add(new Command(IntControlHandler_NDEF_Format.CmdNameReadBytes, this.m_IntControl.get3000Command(65, new byte[] { 0x00 })));
          break;
      }
      this.m_IntControl.StartSendingCommands(commandList);
    }

    /// <summary>
    /// A CC that the CCblock constructor accepts means the tag is already formatted, either before
    /// this run or by the preceding write, and ends the operation with NdefFormatCompleted;
    /// subscriber exceptions are swallowed and still count as success. A parsing exception is
    /// swallowed and treated as an unformatted tag, leading to a MIFARE authentication command for
    /// type 2 or a system information request for type 5, whose result decides the size passed to
    /// StartWritingCC.
    /// </summary>
    private void CheckBytesCC(byte[] _ccBlockBytes)
    {
      try
      {
        switch (this.m_NfcTagType)
        {
          case (int)NfcTagTypes.NfcTagType2:
            CCblock_NfcType2 ccBlockType2 = new CCblock_NfcType2(_ccBlockBytes);

            if (ccBlockType2 != null)
            {
              try
              {
                if (this.NdefFormatCompleted != null)
                {
                  this.NdefFormatCompleted(this, ccBlockType2);
                }
              }
              catch { /*nothing to do*/ }

              return; //OK
            }
            break;

          case (int)NfcTagTypes.NfcTagType5Unknown:
            CCblock_NfcType5 ccBlockType5 = new CCblock_NfcType5(_ccBlockBytes);

            if (ccBlockType5 != null)
            {
              try
              {
                if (this.NdefFormatCompleted != null)
                {
                  this.NdefFormatCompleted(this, ccBlockType5);
                }
              }
              catch { /*nothing to do*/ }

              return; //OK
            }
            break;
        }
      }
      catch { /*nothing to do*/ }

      List<Command> commandList = new List<Command>();
      switch (this.m_NfcTagType)
      {
        case (int)NfcTagTypes.NfcTagType2:
          commandList.Add(new Command(IntControlHandler_NDEF_Format.CmdNameMifAuth, this.m_IntControl.get3000Command(0x7D, new byte[] { 0x02, 0x02, 0x02, 0x02, 0x00, 0x0A, 0x00, 0x00, 0x1A, 0x00 })));
          break;
        case (int)NfcTagTypes.NfcTagType5Unknown:
          commandList.Add(new Command(IntControlHandler_NDEF_Format.CmdNameInfoIso15693, this.m_IntControl.get3000Command(0x7D, new byte[] { 0x02, 0x01, 0x01, 0x01, 0x00, 0x0A, 0x00, 0x00, 0x02, 0x2B })));
          break;
      }
      this.m_IntControl.StartSendingCommands(commandList);
    }

    /// <summary>
    /// Byte 1 of the reply holds the ISO 15693 info flags and the UID occupies bytes 2 to 9, so
    /// optional fields start at index 10. Both memory size and IC reference (flags 0x04 and 0x08)
    /// must be present and the reply long enough; otherwise nothing is queued and no event is
    /// raised.
    /// </summary>
    private void DecodeIso15693GetSystemInfo(byte[] _iso15693systemInfoBytes)
    {
      if (_iso15693systemInfoBytes != null && _iso15693systemInfoBytes.Length > 2)
      {
        if ((_iso15693systemInfoBytes[1] & 0x0C) == 0x0C) //memory and ICreference present?
        {
          int idx = 10;

          if ((_iso15693systemInfoBytes[1] & 0x01) != 0) idx += 1; //DSFID present
          if ((_iso15693systemInfoBytes[1] & 0x02) != 0) idx += 1; //AFI present

          if (_iso15693systemInfoBytes.Length > idx + 2)
          {
            // Memory size is (blocks + 1) × (block size + 1): with info flags 0x0F, idx becomes
            // 12; bytes 0x3F and 0x03 there give 64 × 4 = 256 bytes, and byte 14 supplies the IC
            // reference.
            this.StartWritingCC((_iso15693systemInfoBytes[idx] + 1) * (_iso15693systemInfoBytes[idx + 1] + 1), _iso15693systemInfoBytes[idx + 2]);
          }
        }
      }
    }

    /// <summary>
    /// Builds the default CC bytes for the given size and queues the CC write followed by a 0xFE
    /// terminator TLV in the block right after it; the terminator result triggers a fresh CC read.
    /// </summary>
    private void StartWritingCC(int _memorySizeBytes, byte _referenceIC)
    {

      byte[] ccblock;
      List<Command> commandList = new List<Command>();
      switch (this.m_NfcTagType)
      {
        case (int)NfcTagTypes.NfcTagType2:
          ccblock = CCblock_NfcType2.GetDefaultCcBlockBytes(_memorySizeBytes);
          // For type 2, a command labelled FIELD OFF (built by GetReaderIdCommand) and a 100 ms
          // wait come before the writes, which go to page 3 for the CC and page 4 for the
          // terminator.
          commandList.Add(new Command("FIELD OFF", this.m_IntControl.GetReaderIdCommand()));
          commandList.Add(new Command("WAIT", new FixedWaitTime(100)));
          commandList.Add(new Command(IntControlHandler_NDEF_Format.CmdNameWriteCC, this.m_IntControl.get3000Command(0xCA, new byte[] { 0x03, ccblock[0], ccblock[1], ccblock[2], ccblock[3] })));
          commandList.Add(new Command(IntControlHandler_NDEF_Format.CmdNameWriteTerminatorTlv, this.m_IntControl.get3000Command(0xCA, new byte[] { 0x04, 0xFE, 0x00, 0x00, 0x00 }))); 
          break;
        case (int)NfcTagTypes.NfcTagType5Unknown:
          ccblock = CCblock_NfcType5.GetDefaultCcBlockBytes(_memorySizeBytes, _referenceIC);
          commandList.Add(new Command(IntControlHandler_NDEF_Format.CmdNameWriteCC, this.m_IntControl.get3000Command(0x61, new byte[] { 0x00, ccblock[0], ccblock[1], ccblock[2], ccblock[3] })));
          // A CC longer than 4 bytes takes a second block, so the terminator lands in block
          // ccblock.Length / 4: block 1 for a 4-byte CC, block 2 for an 8-byte CC.
          if (ccblock.Length > 4) commandList.Add(new Command(IntControlHandler_NDEF_Format.CmdNameWriteCC, this.m_IntControl.get3000Command(0x61, new byte[] { 0x01, ccblock[4], ccblock[5], ccblock[6], ccblock[7] })));
          commandList.Add(new Command(IntControlHandler_NDEF_Format.CmdNameWriteTerminatorTlv, this.m_IntControl.get3000Command(0x61, new byte[] { (byte)(ccblock.Length / 4), 0xFE, 0x00, 0x00, 0x00 })));
          break;
      }
      this.m_IntControl.StartSendingCommands(commandList);
    }

    /// <summary>
    /// Reports failure as NdefFormatCompleted with a null block; subscriber exceptions are
    /// swallowed.
    /// </summary>
    private void NotifyFailed()
    {
      try
      {
        if (this.NdefFormatCompleted != null)
        {
          this.NdefFormatCompleted(this, null);
        }
      }
      catch { /*nothing to do*/ }
    }

    /// <summary>
    /// Queues a command carrying only the cancel name, so the failure is reported from the same
    /// result callback as every other step, through NotifyFailed.
    /// </summary>
    private void OperationFailed()
    {
      List<Command> commandList = new List<Command>() { new Command(IntControlHandler_NDEF_Format.CmdNameOperationCancelled) };
      this.m_IntControl.StartSendingCommands(commandList);
    }

    #endregion Private

    #region Variables

    private readonly InterfaceControl m_IntControl;

    private int m_NumSearchCycles;
    /// <summary>
    /// Counted in REPEAT_ALL completions; failure starts on the cycle after this many.
    /// </summary>
    private const int MaxNumSearchCycles = 10;

    private bool m_OptionSetIso15693;
    private byte m_OptionIso15693;

    public int PauseAfterFound_ms;
    public byte AutoOffToPerform;

    /// <summary>
    /// Operation names that route each CommandResultChanged result back to its step in the switch.
    /// </summary>
    private const string CmdNameSetAutoOff = "NDEF_ManagerWrite: SetAutoOff";
    private const string CmdNameSearchIso14443A = "NDEF_Formatter: Search ISO14443A";
    private const string CmdNameSearchIso15693 = "NDEF_Formatter: Search ISO15693";
    private const string CmdNameSetOptionIso15693 = "NDEF_Formatter: SetOptionIso15693";
    private const string CmdNameReadBytes = "NDEF_Formatter: Read Bytes";

    private const string CmdNameMifAuth = "NDEF_Formatter: MIFARE Auth";
    private const string CmdNameInfoIso15693 = "NDEF_Formatter: ISO15693 Get system info";

    private const string CmdNameWriteCC = "NDEF_Formatter: Write CC";
    private const string CmdNameWriteTerminatorTlv = "NDEF_Formatter: Write TerminatorTLV";
    private const string CmdNameOperationCancelled = "NDEF_Formatter: CANCELLED";

    #endregion Variables

  }
}
