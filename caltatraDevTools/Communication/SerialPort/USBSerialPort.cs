/*
 * Drives a USB reader through the FTDI D2XX functions imported from ftd2xx.dll, opening device
 * number 0. Settings are kept in the base class. Baud rate, DTR and RTS go to the driver at once
 * while a handle is open. Open pushes all stored settings to the device after it gets a handle.
 * Read and Write copy through temporary arrays, because the driver calls take whole buffers from
 * index 0. A driver status other than FT_OK on open, read or write becomes an IOException.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;

namespace caltatra.DevTools.Communication.SerialPort
{
    /// <summary>
    /// A reader on USB through the FTDI D2XX driver (ftd2xx.dll), the first FTDI device found.
    /// </summary>
    public class USBSerialPort : BASESerialPort
    {
        #region Const/Members
        private const string FTDI_DLL_NAME = "ftd2xx.dll";
        private const uint FT_OK = 0;

        /// <summary>
        /// Zero means closed; IsOpen is derived from this handle alone.
        /// </summary>
        private UIntPtr m_HCom = UIntPtr.Zero;
        #endregion

        #region Extern FUNCTIONS (PInvoke)
        [DllImport(FTDI_DLL_NAME, EntryPoint = "FT_Open")]
        private static extern uint FT_Open(UInt32 DeviceNr, ref UIntPtr m_HCom);

        [DllImport(FTDI_DLL_NAME, EntryPoint = "FT_Close")]
        private static extern uint FT_Close(UIntPtr HCom);

        [DllImport(FTDI_DLL_NAME, EntryPoint = "FT_SetBaudRate")]
        private static extern uint FT_SetBaudRate(UIntPtr HCom, UInt32 BaudRate);

        [DllImport(FTDI_DLL_NAME, EntryPoint = "FT_SetDataCharacteristics")]
        private static extern uint FT_SetDataCharacteristics(UIntPtr HCom, byte WordLength, byte StopBits, byte Parity);

        [DllImport(FTDI_DLL_NAME, EntryPoint = "FT_SetFlowControl")]
        private static extern uint FT_SetFlowControl(UIntPtr HCom, UInt16 FlowControl, byte Xon, byte Xoff);

        [DllImport(FTDI_DLL_NAME, EntryPoint = "FT_SetTimeouts")]
        private static extern uint FT_SetTimeouts(UIntPtr HCom, UInt32 ReadTimeout, UInt32 WriteTimeout);

        [DllImport(FTDI_DLL_NAME, EntryPoint = "FT_GetQueueStatus")]
        private static extern uint FT_GetQueueStatus(UIntPtr HCom, ref UInt32 RxBytes);

        [DllImport(FTDI_DLL_NAME, EntryPoint = "FT_Read")]
        private static extern uint FT_Read(UIntPtr HCom, [In, Out] byte[] Buffer, UInt32 BytesToRead, ref UInt32 BytesReturned);

        [DllImport(FTDI_DLL_NAME, EntryPoint = "FT_Write")]
        private static extern uint FT_Write(UIntPtr HCom, byte[] Buffer, UInt32 BytesToWrite, ref UInt32 BytesWritten);

        [DllImport(FTDI_DLL_NAME, EntryPoint = "FT_SetDtr")]
        private static extern uint FT_SetDtr(UIntPtr HCom);

        [DllImport(FTDI_DLL_NAME, EntryPoint = "FT_ClrDtr")]
        private static extern uint FT_ClrDtr(UIntPtr HCom);

        [DllImport(FTDI_DLL_NAME, EntryPoint = "FT_SetRts")]
        private static extern uint FT_SetRts(UIntPtr HCom);

        [DllImport(FTDI_DLL_NAME, EntryPoint = "FT_ClrRts")]
        private static extern uint FT_ClrRts(UIntPtr HCom);
        #endregion

        #region Properties
        public override bool IsOpen => m_HCom != UIntPtr.Zero;

        public override int BytesToRead
        {
            get
            {
                UInt32 rxBytes = 0;
                // A closed port or a failed queue query reports 0 bytes instead of throwing.
                if (!IsOpen || FT_GetQueueStatus(m_HCom, ref rxBytes) != FT_OK) { return 0; }
                return (int)rxBytes;
            }
        }

        public override int BaudRate
        {
            get { return base.BaudRate; }
            // Before Open the value is only stored; Open sends it to the device.
            set { base.BaudRate = value; if (IsOpen) { FT_SetBaudRate(m_HCom, (UInt32)value); } }
        }

        public override bool DtrEnable
        {
            get { return base.DtrEnable; }
            set { base.DtrEnable = value; if (IsOpen) { if (value) { FT_SetDtr(m_HCom); } else { FT_ClrDtr(m_HCom); } } }
        }

        public override bool RtsEnable
        {
            get { return base.RtsEnable; }
            set { base.RtsEnable = value; if (IsOpen) { if (value) { FT_SetRts(m_HCom); } else { FT_ClrRts(m_HCom); } } }
        }
        #endregion

        #region Methods
        public override void Open()
        {
            UIntPtr handle = UIntPtr.Zero;
            // A zero handle counts as failure even when the driver returns FT_OK.
            if (FT_Open(0, ref handle) != FT_OK || handle == UIntPtr.Zero)
            {
                throw new IOException("No FTDI USB reader found");
            }
            m_HCom = handle;

            FT_SetBaudRate(m_HCom, (UInt32)BaudRate);
            // Two stop bits map to 2 and anything else to 0. Parity is passed as its enum number
            // (None 0, Odd 1, Even 2).
            FT_SetDataCharacteristics(m_HCom, (byte)DataBits, StopBits == StopBits.Two ? (byte)2 : (byte)0, (byte)Parity);
            // Only Handshake.RequestToSend gives a nonzero flow-control value; any other
            // Handshake, XOnXOff included, passes 0.
            FT_SetFlowControl(m_HCom, Handshake == Handshake.RequestToSend ? (UInt16)0x0100 : (UInt16)0x0000, 0x11, 0x13);
            FT_SetTimeouts(m_HCom, (UInt32)ReadTimeout, (UInt32)WriteTimeout);
            // The setters only reach the driver while IsOpen is true, so assigning the stored
            // values again now applies DTR and RTS to the freshly opened device.
            DtrEnable = base.DtrEnable;
            RtsEnable = base.RtsEnable;
        }

        public override void Close()
        {
            if (IsOpen)
            {
                FT_Close(m_HCom);
                // Resetting the handle makes IsOpen false, so a second Close does nothing.
                m_HCom = UIntPtr.Zero;
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // FT_Read fills a buffer from index 0, so it reads into a temporary array and copies
            // to offset. It may return fewer than count bytes when the read timeout set in Open
            // runs out.
            byte[] read = new byte[count];
            UInt32 bytesReturned = 0;
            if (FT_Read(m_HCom, read, (UInt32)count, ref bytesReturned) != FT_OK)
            {
                throw new IOException("FTDI read failed");
            }
            Array.Copy(read, 0, buffer, offset, (int)bytesReturned);
            return (int)bytesReturned;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            byte[] toWrite = new byte[count];
            // The slice from offset is copied out because FT_Write always starts at index 0 of the
            // array it is given.
            Array.Copy(buffer, offset, toWrite, 0, count);
            UInt32 bytesWritten = 0;
            // A partial write is treated like a driver error, since the caller expects the whole
            // frame to go out.
            if (FT_Write(m_HCom, toWrite, (UInt32)count, ref bytesWritten) != FT_OK || bytesWritten != count)
            {
                throw new IOException("FTDI write failed");
            }
        }
        #endregion
    }
}
