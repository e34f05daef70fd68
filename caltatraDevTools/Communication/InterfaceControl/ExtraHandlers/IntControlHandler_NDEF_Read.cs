/*
 * Reads the NDEF content of an NFC tag block by block through an InterfaceControl command queue,
 * driven by result callbacks. StartReading subscribes to results and queues a repeating search for
 * ISO 14443A and ISO 15693 tags. The first search that succeeds sets the tag type, resets the
 * NfcTlvDecoder and starts block reads. Each block is fed to the decoder, which decides the next
 * block and how much remains, while TagFound and ReadingProgressChanged report along the way. When
 * nothing is left the handler unsubscribes and hands out the TLV list and each NDEF message; a
 * decoder error or too many search cycles ends with NdefFormatError instead.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using caltatra.DevTools.DataStructures;
using caltatra.DevTools.DataStructures.NFC;
using caltatra.DevTools.DataStructures.NFC.CCBlocks;
using caltatra.DevTools.DataStructures.NFC.TLV_Blocks;

namespace caltatra.DevTools.Communication.InterfaceControl.ExtraHandlers
{

  public class IntControlHandler_NDEF_Read
  {
    #region Events

    public delegate void TagFoundEventHandler(object sender, int _tagType, byte[] _tagID, CCBlock_Base _ccBlock);
    public delegate void ReadingProgressEventHandler(object sender, int _numBytesRead, int _numBytesToRead);
    public delegate void NfcTlvReadEventHandler(object sender, List<NFC_TLV> _nfcTlvList);
    public delegate void NdefMessageReadEventHandler(object sender, NdefMessageTlv _ndefMessage);
    public delegate void NdefFormatErrorEventHandler(object sender);

    public event TagFoundEventHandler TagFound;
    public event ReadingProgressEventHandler ReadingProgressChanged;
    public event NfcTlvReadEventHandler NfcTlvReadCompleted;
    public event NdefMessageReadEventHandler NdefMessageRead;
    public event NdefFormatErrorEventHandler NdefFormatError;

    #endregion //Events

    #region Constructor

    /// <summary>
    /// Clear runs here so a decoder exists before any read, which NextBlockToRead relies on. No
    /// results are received until StartReading subscribes.
    /// </summary>
    public IntControlHandler_NDEF_Read(InterfaceControl _intControl, bool _useNewTransparent, int _pauseAfterFound_ms, byte _autoOff)
    {
      if (_intControl == null)
      {
        throw new ArgumentNullException("InterfaceControl is null");
      }  
      if (!_intControl.IsOpen)
      {
        throw new ArgumentNullException("InterfaceControl is not initialized");
      }

      this.m_IntControl = _intControl;
      this.m_UseNewTransparent = _useNewTransparent;
      PauseAfterFound_ms = _pauseAfterFound_ms;
      AutoOffToPerform = _autoOff;
      this.Clear();
    }

    public IntControlHandler_NDEF_Read(InterfaceControl _intControl, bool _useNewTransparent, int _pauseAfterFound_ms) : this(_intControl, _useNewTransparent, _pauseAfterFound_ms, 0x20)
    {
      
    }

    public IntControlHandler_NDEF_Read(InterfaceControl _intControl, bool _useNewTransparent) : this(_intControl, _useNewTransparent, 0, 0x20)
    {
    }

    /// <summary>
    /// Defaults to no pause, auto-off value 0x20 and the older transparent read command.
    /// </summary>
    public IntControlHandler_NDEF_Read(InterfaceControl _intControl) : this(_intControl, false, 0, 0x20)
    {
    }

    #endregion Constructor

    #region Private helpers

    private void InterfaceControl_AddEventHandler()
    {
      this.m_IntControl.CommandResultChanged += this.IntControl_CommandResultChanged;
    }

    private void InterfaceControl_DisposeEventHandler()
    {
      this.m_IntControl.CommandResultChanged -= this.IntControl_CommandResultChanged;
    }

    #endregion Private helpers

    #region Public

    /// <summary>
    /// Subscribes before sending so the first search result is not missed. Call it again only after
    /// the handler has unsubscribed (finished, cancelled or disposed), since each call adds one
    /// more subscription and each result would then be handled once per subscription.
    /// </summary>
    public void StartReading()
    {
      
      this.m_NumSearchCycles = 0;
      List<Command> commandList = new List<Command>();
        // Reset automatic field on/off, restart timer
        commandList.Add(new Command(IntControlHandler_NDEF_Read.CmdNameSetAutoOff, this.m_IntControl.get3000Command(0xF5, new byte[] { this.AutoOffToPerform })));  
      // Search for ISO type A
      commandList.Add(new Command(IntControlHandler_NDEF_Read.CmdNameSearchIso14443A, this.m_IntControl.get3000Command(0xC8, null), null, new CommandInfo.ErrorHandling(true, true)));
        // Search for ISO type V
        commandList.Add(new Command(IntControlHandler_NDEF_Read.CmdNameSearchIso15693, this.m_IntControl.get3000Command(0x20, null), null, new CommandInfo.ErrorHandling(true, true)));
      
      // Each completion of this entry is counted as one search cycle.
      commandList.Add(new Command("REPEAT_ALL"));

      this.InterfaceControl_AddEventHandler();
      this.m_IntControl.StartSendingCommands(commandList);
    }

    public void Dispose()
    {
      // Clear also discards any partially read data held by the decoder.
      this.Clear();

      this.TagFound = null; //clear event
      this.NfcTlvReadCompleted = null;
      this.NdefMessageRead = null;
      this.NdefFormatError = null;

      this.InterfaceControl_DisposeEventHandler();
    }

    #region Public helpers

    /// <summary>
    /// Like TotalBytesToRead, reports 4 when there is no decoder; the read loop continues while
    /// this is above zero.
    /// </summary>
    private int StillToRead
    {
      get
      {
        if (this.m_NfcTlvManager != null)
        {
          return this.m_NfcTlvManager.StillToRead;
        }
        else
        {
          return 4;
        }
      }
    }

    public int TotalTlvBytes
    {
      get
      {
        if (this.m_NfcTlvManager != null)
        {
          return this.m_NfcTlvManager.TotalTlvBytes;
        }
        else
        {
          return 0;
        }
      }
    }

    public int TotalBytesRead
    {
      get
      {
        if (this.m_NfcTlvManager != null)
        {
          return this.m_NfcTlvManager.TotalNumReadBytes;
        }
        else
        {
          return 0;
        }
      }
    }

    public int TotalBytesToRead
    {
      get
      {
        if (this.m_NfcTlvManager != null)
        {
          return this.m_NfcTlvManager.TotalExpectedByteLength;
        }
        else
        {
          return 4;
        }
      }
    }

    /// <summary>
    /// No null check: it depends on Clear having created a decoder, which the constructor ensures.
    /// </summary>
    private int NextBlockToRead { get { return this.m_NfcTlvManager.NextBlockToRead; } }

    #endregion Public helpers

    #endregion Public

    #region Private

    /// <summary>
    /// Replaces the decoder with one built for the current m_NfcTagType, so the tag type must be
    /// assigned before Clear is called.
    /// </summary>
    private void Clear()
    {
      this.m_NumSearchCycles = 0;
      this.m_OptionSetIso15693 = false;
      this.m_TagFoundRaised = false;
      this.m_LastTagId = null;

      if (this.m_NfcTlvManager != null) this.m_NfcTlvManager.Clear();
      this.m_NfcTlvManager = new NfcTlvDecoder(this.m_NfcTagType);
    }

    /// <summary>
    /// Only CommandFinishedOK results are handled; a failed step produces no action here.
    /// </summary>
    private void IntControl_CommandResultChanged(object sender, CommandResultEventArgs e)
    {
      if (e.Result == CommandResult.CommandFinishedOK)
      {
        switch (e.OperationName)
        {
          case "REPEAT_ALL":
            this.m_NumSearchCycles++;
            if (this.m_NumSearchCycles > MaxNumSearchCycles)
            {
              this.OperationFailed();
            }
            break;

          case IntControlHandler_NDEF_Read.CmdNameSearchIso14443A:
            this.m_NfcTagType = (int)NfcTagTypes.NfcTagType2;
            this.Clear();
            // The tag ID is stored after Clear, which nulls it, and is later passed to TagFound.
            this.m_LastTagId = e.Data.ToArray();

            if (this.PauseAfterFound_ms > 0)
            {
              // Blocks the thread delivering this result for the configured pause before the first
              // block read.
              Thread.Sleep(this.PauseAfterFound_ms);
            }

            this.StartReadingNextBlock();
            break;

          case IntControlHandler_NDEF_Read.CmdNameSearchIso15693:
            this.m_NfcTagType = (int)NfcTagTypes.NfcTagType5Unknown;
            this.Clear();
            this.m_LastTagId = e.Data.ToArray();

            // The option flag from the inventory response is sent before block reads until its
            // success is recorded.
            this.m_OptionIso15693 = ISO15693_TagType.getTAGISOTypeFlag(e.Data.ToArray());

            if (this.PauseAfterFound_ms > 0)
            {
              Thread.Sleep(this.PauseAfterFound_ms);
            }

            this.StartReadingNextBlock();
            break;

          case IntControlHandler_NDEF_Read.CmdNameSetOptionIso15693:
            this.m_OptionSetIso15693 = true;
            break;

          case IntControlHandler_NDEF_Read.CmdNameReadBytes:
            try
            {
              if (e.Data != null)
              {
                // A decoder exception cancels through OperationFailed and skips the events below;
                // null Data adds nothing but the loop still continues.
                this.m_NfcTlvManager.AddReadSingleBlock(e.Data.ToArray());
              }
            }
            catch
            {
              this.OperationFailed();
              break;
            }
            // TagFound is raised once per tag, as soon as the decoder has a CC block; the flag is
            // set only when a subscriber exists, so without one the check repeats for each block.
            if (!this.m_TagFoundRaised && this.m_NfcTlvManager != null && this.m_NfcTlvManager.CC_Block != null)
            {
              try
              {
                if (this.TagFound != null)
                {
                  this.TagFound.Invoke(this, this.m_NfcTagType, this.m_LastTagId, this.m_NfcTlvManager.CC_Block);
                  this.m_TagFoundRaised = true;
                }
              }
              catch { /*nothing to do*/ }
            }
            try
            {
              if (this.ReadingProgressChanged != null)
              {
                // Reports bytes read against the decoder's expected total after every block.
                this.ReadingProgressChanged(this, this.TotalBytesRead, this.TotalBytesToRead);
              }
            }
            catch { /*nothing to do*/ }

            // StillToRead comes from the decoder; zero or less ends reading.
            if (this.StillToRead > 0)
            {
              this.StartReadingNextBlock();
            }
            else
            {
              this.TlvReadFinished();
            }
            break;

          // A first byte of 0x0A leaves the queue as is; any other first byte, an empty reply or
          // no data restarts the block step through StartReadingNextBlock.
          case IntControlHandler_NDEF_Read.CmdNameSectorSelect1:
            if (e.Data != null)
            {
              if (e.Data.Count >= 1)
              {
                if (e.Data[0] != 0x0A) this.StartReadingNextBlock(); //not matched
              }
              else
              {
                this.StartReadingNextBlock();
              }
            }
            else
            {
              this.StartReadingNextBlock();
            }
            break;

          case IntControlHandler_NDEF_Read.CmdNameSectorSelect2:
            this.StartReadingNextBlock();
            break;

          case IntControlHandler_NDEF_Read.CmdNameOperationCancelled:
            // The marker queued by OperationFailed ends here: NdefFormatError is raised and the
            // handler stops listening.
            try
            {
              if (this.NdefFormatError != null)
              {
                this.NdefFormatError(this);
              }
            }
            catch { /*nothing to do*/ }
            this.InterfaceControl_DisposeEventHandler();
            break;
        }
      }
    }

    /// <summary>
    /// Queues the read of NextBlockToRead for the current tag type; its result comes back as
    /// CmdNameReadBytes.
    /// </summary>
    private void StartReadingNextBlock()
    {

      List<Command> commandList = new List<Command>();
      switch (this.m_NfcTagType)
      {
        case (int)NfcTagTypes.NfcTagType2:
          // Sector selects are queued whenever the block's high byte differs from the previous
          // block's: block 256 gives 0x100 against 0x000 and selects sector 1, and block 0 also
          // qualifies, since -1 & 0xFF00 is 0xFF00.
          if ((this.NextBlockToRead & 0xFF00) != ((this.NextBlockToRead - 1) & 0xFF00))
          {
            // Sector select command is only assumed with transparent mode request
            commandList.Add(new Command(IntControlHandler_NDEF_Read.CmdNameSectorSelect1, this.m_IntControl.get3000Command(0x7D, new byte[] { 0x02, 0x02, 0x02, 0x00, 0x00, 0x0A, 0x00, 0x00, 0xC2, 0xFF})));
            commandList.Add(new Command(IntControlHandler_NDEF_Read.CmdNameSectorSelect2, this.m_IntControl.get3000Command(0x7D, new byte[] { 0x02, 0x02, 0x02, 0x00, 0x00, 0x0A, 0x00, 0x00, (byte)((this.NextBlockToRead & 0xFF00) >> 8), 0x00, 0x00, 0x00 })));
          }

          if (this.m_UseNewTransparent)
          {
            // Both read forms carry only the low byte of the block number; the sector select
            // supplies the high byte.
            commandList.Add(new Command(IntControlHandler_NDEF_Read.CmdNameReadBytes, this.m_IntControl.get3000Command(0xC1, new byte[] { 0x60, (byte)(this.NextBlockToRead) })));
          }
          else
          {
            commandList.Add(new Command(IntControlHandler_NDEF_Read.CmdNameReadBytes, this.m_IntControl.get3000Command(0x7D, new byte[] { 0x02, 0x02, 0x02, 0x02, 0x00, 0x0A, 0x00, 0x00, 0x30, (byte)(this.NextBlockToRead) })));
          }           
          break;

        case (int)NfcTagTypes.NfcTagType5Unknown:
          if (!this.m_OptionSetIso15693) commandList.Add(new Command(IntControlHandler_NDEF_Read.CmdNameSetOptionIso15693, this.m_IntControl.get3000Command(33, new byte[] { this.m_OptionIso15693 })));
          // The ISO 15693 block number is likewise cut to one byte.
          commandList.Add(new Command(IntControlHandler_NDEF_Read.CmdNameReadBytes, this.m_IntControl.get3000Command(65, new byte[] { (byte)(this.NextBlockToRead) })));
          break;
      }
      this.m_IntControl.StartSendingCommands(commandList);
    }

    /// <summary>
    /// Unsubscribes first, so no further results reach this handler during or after the completion
    /// events. NfcTlvReadCompleted gets the whole TLV list, then NdefMessageRead is raised once per
    /// NDEF message TLV, each call in its own try so a throwing subscriber does not stop the rest.
    /// </summary>
    private void TlvReadFinished()
    {
      //unregister the events
      this.InterfaceControl_DisposeEventHandler();

      try
      {
        if (this.NfcTlvReadCompleted != null)
        {
          this.NfcTlvReadCompleted(this, this.m_NfcTlvManager.NfcTlvList);
        }
      }
      catch { /*nothing to do*/ }

      if (this.NdefMessageRead != null)
      {
        foreach (NFC_TLV nfcTlv in this.m_NfcTlvManager.NfcTlvList)
        {
          if (nfcTlv.IsNdefMessageTLV)
          {
            try
            {
              if (this.NdefMessageRead != null)
              {
                this.NdefMessageRead(this, new NdefMessageTlv(nfcTlv.ToByteArray()));
              }
            }
            catch { /*nothing to do*/ }
          }
        }
      }
    }

    /// <summary>
    /// Queues a command carrying only the cancel name; its completion is handled in
    /// IntControl_CommandResultChanged, which raises NdefFormatError.
    /// </summary>
    private void OperationFailed()
    {
      List<Command> commandList = new List<Command>() { new Command(IntControlHandler_NDEF_Read.CmdNameOperationCancelled) };
      this.m_IntControl.StartSendingCommands(commandList);
    }

    #endregion Private

    #region Variables

    private readonly InterfaceControl m_IntControl;
    private readonly bool m_UseNewTransparent;

    private int m_NumSearchCycles;
    private const int MaxNumSearchCycles = 10;

    private bool m_OptionSetIso15693;
    private byte m_OptionIso15693;

    /// <summary>
    /// Set by the successful search and read by Clear to build the decoder and by
    /// StartReadingNextBlock to choose the command form.
    /// </summary>
    private int m_NfcTagType;
    /// <summary>
    /// Holds the read state: next block, remaining and total byte counts, the CC block and the
    /// decoded TLV list.
    /// </summary>
    private NfcTlvDecoder m_NfcTlvManager;
    private byte[] m_LastTagId;
    private bool m_TagFoundRaised;

    public int PauseAfterFound_ms;
    public byte AutoOffToPerform;

    /// <summary>
    /// Operation names that route each result back to its step; IntControl_CommandResultChanged
    /// matches them by exact string.
    /// </summary>
    private const string CmdNameSetAutoOff = "NDEF_ManagerRead: SetAutoOff";
    private const string CmdNameSearchIso14443A = "NDEF_ManagerRead: Search ISO14443A";
    private const string CmdNameSearchIso15693 = "NDEF_ManagerRead: Search ISO15693";
    private const string CmdNameSetOptionIso15693 = "NDEF_ManagerRead: SetOptionIso15693";
    private const string CmdNameReadBytes = "NDEF_ManagerRead: Read Bytes";

    private const string CmdNameSectorSelect1 = "NDEF_ManagerRead: Sector select 1";
    private const string CmdNameSectorSelect2 = "NDEF_ManagerRead: Sector select 2";
    private const string CmdNameOperationCancelled = "NDEF_ManagerRead: CANCELLED";
    #endregion Variables

  }
}
