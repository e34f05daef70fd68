/*
 * Drives an FTDI FT4222 USB-to-I2C bridge as a BASESerialPort through P/Invoke calls into
 * ftd2xx.dll and LibFT4222.dll. Open opens the first FTDI device and starts I2C master mode, and
 * the handle in m_HCom is the only sign that the port is open. Each Write sends one I2C
 * transaction and then starts an I2CReceiveThread. That thread polls the slave for one framed
 * answer and appends it to m_ReceiveBuffer. Read and BytesToRead drain that list under the same
 * lock. Close stops the thread before it releases the handle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Threading;

namespace caltatra.DevTools.Communication.SerialPort
{
    public class I2CSerialPort : BASESerialPort
    {
        #region ENUMs

        // ***********************************************************************
        /// <summary>
        /// ENUM FT_STATUS (FTDI.CS)
        /// </summary>
        private enum FT_STATUS
        {
            FT_OK,
            FT_INVALID_HANDLE,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED,
            FT_IO_ERROR,
            FT_INSUFFICIENT_RESOURCES,
            FT_INVALID_PARAMETER,
            FT_INVALID_BAUD_RATE,

            FT_DEVICE_NOT_OPENED_FOR_ERASE,
            FT_DEVICE_NOT_OPENED_FOR_WRITE,
            FT_FAILED_TO_WRITE_DEVICE,
            FT_EEPROM_READ_FAILED,
            FT_EEPROM_WRITE_FAILED,
            FT_EEPROM_ERASE_FAILED,
            FT_EEPROM_NOT_PRESENT,
            FT_EEPROM_NOT_PROGRAMMED,
            FT_INVALID_ARGS,
            FT_OTHER_ERROR
        }

        // ***********************************************************************
        /// <summary>
        /// ENUM FT4222_STATUS
        /// </summary>
        private enum FT4222_STATUS
        {
            FT4222_OK = 0,
            FT4222_INVALID_HANDLE,
            FT4222_DEVICE_NOT_FOUND,
            FT4222_DEVICE_NOT_OPENED,
            FT4222_IO_ERROR,
            FT4222_INSUFFICIENT_RESOURCES,
            FT4222_INVALID_PARAMETER,
            FT4222_INVALID_BAUD_RATE,

            FT4222_DEVICE_NOT_OPENED_FOR_ERASE,
            FT4222_DEVICE_NOT_OPENED_FOR_WRITE,
            FT4222_FAILED_TO_WRITE_DEVICE,
            FT4222_EEPROM_READ_FAILED,
            FT4222_EEPROM_WRITE_FAILED,
            FT4222_EEPROM_ERASE_FAILED,
            FT4222_EEPROM_NOT_PRESENT,
            FT4222_EEPROM_NOT_PROGRAMMED,
            FT4222_INVALID_ARGS,
            FT4222_NOT_SUPPORTED,
            FT4222_OTHER_ERROR,
            FT4222_DEVICE_LIST_NOT_READY,

            FT4222_DEVICE_NOT_SUPPORTED = 1000,
            FT4222_CLK_NOT_SUPPORTED,
            FT4222_VENDER_CMD_NOT_SUPPORTED,
            FT4222_IS_NOT_SPI_MODE,
            FT4222_IS_NOT_I2C_MODE,
            FT4222_IS_NOT_SPI_SINGLE_MODE,
            FT4222_IS_NOT_SPI_MULTI_MODE,
            FT4222_WRONG_I2C_ADDR,
            FT4222_INVAILD_FUNCTION,
            FT4222_INVALID_POINTER,
            FT4222_EXCEEDED_MAX_TRANSFER_SIZE,
            FT4222_FAILED_TO_READ_DEVICE,
            FT4222_I2C_NOT_SUPPORTED_IN_THIS_MODE,
            FT4222_GPIO_NOT_SUPPORTED_IN_THIS_MODE,
            FT4222_GPIO_EXCEEDED_MAX_PORTNUM,
            FT4222_GPIO_WRITE_NOT_SUPPORTED,
            FT4222_GPIO_PULLUP_INVALID_IN_INPUTMODE,
            FT4222_GPIO_PULLDOWN_INVALID_IN_INPUTMODE,
            FT4222_GPIO_OPENDRAIN_INVALID_IN_OUTPUTMODE,
            FT4222_INTERRUPT_NOT_SUPPORTED,
            FT4222_GPIO_INPUT_NOT_SUPPORTED,
            FT4222_EVENT_NOT_SUPPORTED
        };

        // ***********************************************************************
        /// <summary>
        /// ENUM FT4222_I2Cstate
        /// </summary>
        private enum FT422_I2Cstate
        {
            /// <summary>
            /// These values go into the flag byte of ReadEx/WriteEx. The code uses START for the
            /// first header read, REPEATED_START for later header reads, STOP on reads that end a
            /// transaction, and START_AND_STOP for each write.
            /// </summary>
            START = 0x02,
            REPEATED_START = 0x3,
            STOP = 0x4,
            START_AND_STOP = 0x06
        }

        #endregion

        #region Const/Members

        private const string FTDI_DLL_NAME = "ftd2xx.dll";
        private const string FTDI4222_DLL_NAME = "LibFT4222.dll";

        /// <summary>
        /// Open passes this flag to FT_ListDevices so the call only stores the number of attached
        /// devices through its first pointer.
        /// </summary>
        private const uint FT_LIST_NUMBER_ONLY = 0x80000000;
        private const uint FT_LIST_BY_INDEX = 0x40000000;
        private const uint FT_LIST_ALL = 0x20000000;

        private const uint FT_OPEN_BY_SERIAL_NUMBER = 1;
        private const uint FT_OPEN_BY_DESCRIPTION = 2;

        /// <summary>
        /// Device handle shared with the receive thread. A value equal to INVALID_HANDLE_VALUE
        /// (uint.MaxValue) means closed, and IsOpen depends only on this comparison.
        /// </summary>
        private UIntPtr m_HCom;
        private UIntPtr INVALID_HANDLE_VALUE => new UIntPtr(uint.MaxValue);

        /// <summary>
        /// Every library call passes this address shifted right by one, so 0xA0 is sent as 0x50.
        /// The receive thread copies it when it is created, so a change takes effect on the next
        /// Write.
        /// </summary>
        public byte I2C_Address = 0x0;

        #endregion

        #region Extern FUNCTIONS (PInvoke)

        // ********************************************
        [DllImport(FTDI_DLL_NAME, EntryPoint = "FT_ListDevices")]
        private static unsafe extern FT_STATUS FT_ListDevices([In] void* pvArg1, [Out] void* pvArg2, uint dwFlags);

        [DllImport(FTDI_DLL_NAME, EntryPoint = "FT_ListDevices")]
        private static extern FT_STATUS FT_ListDevices(uint pvArg1, [In, Out, MarshalAs(UnmanagedType.LPArray)] byte[] pvArg2, uint dwFlags);

        [DllImport(FTDI_DLL_NAME, EntryPoint = "FT_Open")]
        private static extern FT_STATUS FT_Open(UInt32 DeviceNr, ref UIntPtr m_HCom);

        [DllImport(FTDI_DLL_NAME, EntryPoint = "FT_Close")]
        private static extern FT_STATUS FT_Close(UIntPtr HCom);

        [DllImport(FTDI4222_DLL_NAME, EntryPoint = "FT4222_I2CMaster_Init")]
        private static extern FT4222_STATUS FT4222_I2CMaster_Init(UIntPtr ftHandle, UInt32 kpbs);

        [DllImport(FTDI4222_DLL_NAME, EntryPoint = "FT4222_I2CMaster_Read")]
        private static extern FT4222_STATUS FT4222_I2CMaster_Read(UIntPtr ftHandle, UInt16 slaveAdr, [In, Out] byte[] buffer, UInt16 byteToRead, ref UInt16 sizeTransfered);

        [DllImport(FTDI4222_DLL_NAME, EntryPoint = "FT4222_I2CMaster_ReadEx")]
        private static extern FT4222_STATUS FT4222_I2CMaster_ReadEx(UIntPtr ftHandle, UInt16 slaveAdr, byte flag, [In, Out] byte[] buffer, UInt16 byteToRead, ref UInt16 sizeTransfered);

        [DllImport(FTDI4222_DLL_NAME, EntryPoint = "FT4222_I2CMaster_Write")]
        private static extern FT4222_STATUS FT4222_I2CMaster_Write(UIntPtr ftHandle, UInt16 slaveAdr, [In, Out] byte[] buffer, UInt16 numToWrite, ref UInt16 sizeTransfered);

        [DllImport(FTDI4222_DLL_NAME, EntryPoint = "FT4222_I2CMaster_WriteEx")]
        private static extern FT4222_STATUS FT4222_I2CMaster_WriteEx(UIntPtr ftHandle, UInt16 slaveAdr, byte flag, [In, Out] byte[] buffer, UInt16 numToWrite, ref UInt16 sizeTransfered);

        [DllImport(FTDI4222_DLL_NAME, EntryPoint = "FT4222_I2CMaster_GetStatus")]
        private static extern FT4222_STATUS FT4222_I2CMaster_GetStatus(UIntPtr ftHandle, ref byte controllerStatus);

        [DllImport(FTDI4222_DLL_NAME, EntryPoint = "FT4222_UnInitialize")]
        private static extern FT4222_STATUS FT4222_UnInitialize(UIntPtr ftHandle);

        #endregion

        /// <summary>
        /// Locks the list because the receive thread may be appending to it at the same moment.
        /// </summary>
        public override int BytesToRead
        {
            get { lock (m_ReceiveBuffer) { return m_ReceiveBuffer.Count; } }
        }

        public override bool IsOpen => m_HCom != INVALID_HANDLE_VALUE;

        public override Parity Parity
        {
            set { }
        }

        public override int DataBits
        {
            set { }
        }

        public override StopBits StopBits
        {
            set { }
        }

        public override Handshake Handshake
        {
            set { }
        }

        public override int ReadTimeout
        {
            set { }
        }

        public override int WriteTimeout
        {
            set { }
        }

        /// <summary>
        /// Enabled of DTR
        /// </summary>
        public override bool DtrEnable
        {
            set { }
        }

        /// <summary>
        /// Enabled of RTS
        /// </summary>
        public override bool RtsEnable
        {
            set { }
        }

        /// <summary>
        /// BaurateValue
        /// </summary>
        public override int BaudRate
        {
            set { }
        }

        /// <summary>
        /// Created by StartReadThread after each successful Write. It reads at most one complete
        /// answer for that write, publishes it to the shared list and then leaves its loop.
        /// </summary>
        private class I2CReceiveThread
        {
            /// <summary>
            /// Volatile so the polling loop sees a Dispose request made from another thread. The
            /// loop tests it only at the top of each pass.
            /// </summary>
            private volatile bool rt_Dispose = false;
            private readonly Thread rt_Thread;

            private readonly UIntPtr rt_Handle;
            private readonly byte rt_I2CAddr;
            private readonly List<byte> rt_RootReceiveBuffer;

            public I2CReceiveThread(UIntPtr _handle, byte _i2CAddr, List<byte> _receiveBuffer)
            {
                rt_Handle = _handle;
                rt_I2CAddr = _i2CAddr;
                rt_RootReceiveBuffer = _receiveBuffer;

                // The thread starts as soon as the object is built, using the handle, address and
                // list captured above.
                rt_Thread = new Thread(() => { ReadThread(); });
                rt_Thread.Start();
            }

            ~I2CReceiveThread()
            {
                Dispose();
            }

            /// <summary>
            /// Sets the stop flag and then waits for the loop to finish. The wait can last as long
            /// as a ReadEx call in progress. The join is skipped when Dispose runs on the reader
            /// thread itself, because joining the current thread would never return.
            /// </summary>
            public void Dispose()
            {
                rt_Dispose = true;
                if (rt_Thread != null && rt_Thread != Thread.CurrentThread && rt_Thread.IsAlive)
                {
                    rt_Thread.Join();
                }
            }

            public void ReadThread()
            {
                UInt16 t_transferedBytes = 0;
                List<byte> t_totalReceivedBuffer = new List<byte>();
                byte[] t_buffer = new byte[4];
                // Gives the slave time to prepare an answer before the first header poll after a
                // write.
                Thread.Sleep(100);
                // Counts short header reads and unknown frame types. Exceptions and short payload
                // reads do not increase it.
                int t_errorCnt = 0;
                bool t_startedHeader = false;
                while (!rt_Dispose)
                {

                    // After six counted failures the thread gives up. If a START was already
                    // issued, a one-byte STOP read closes the bus transaction first.
                    if (t_errorCnt > 5)
                    {
                        if (t_startedHeader)
                        {
                            FT4222_I2CMaster_ReadEx(rt_Handle, (UInt16)(rt_I2CAddr >> 1), (byte)FT422_I2Cstate.STOP, new byte[1], 1, ref t_transferedBytes);
                        }
                        break;
                    }

                    try
                    {
                        // Reads a four-byte header. Any status other than OK ends the thread and
                        // publishes nothing.
                        if (FT4222_I2CMaster_ReadEx(rt_Handle, (UInt16)(rt_I2CAddr >> 1), t_startedHeader ? (byte)FT422_I2Cstate.REPEATED_START : (byte)FT422_I2Cstate.START, t_buffer, (byte)t_buffer.Length, ref t_transferedBytes) != FT4222_STATUS.FT4222_OK)
                        {
                            break;
                        }

                        // From now on, header reads use REPEATED_START, and a later give-up sends
                        // a closing STOP.
                        t_startedHeader = true;

                        // A header shorter than four bytes counts as an error and is retried after
                        // 10 ms.
                        if (t_transferedBytes != t_buffer.Length)
                        {
                            t_errorCnt++;
                            Thread.Sleep(10);
                            continue;
                        }

                        int t_totalNeedToReceiveBytes;
                        // The first header byte selects the length rule. For type 0x01 with
                        // byte[2]=5, the total is 3+5+2=10, so 6 more bytes are read. For type
                        // 0x02 with byte[2]=1 and byte[3]=2, the total is 4+256+2=262, so 258 more
                        // are read.
                        switch (t_buffer[0])
                        {
                            case 0x01:
                                t_totalNeedToReceiveBytes = 3 + t_buffer[2] + 2;
                                t_totalReceivedBuffer.AddRange(t_buffer);
                                break;

                            case 0x02:
                                t_totalNeedToReceiveBytes = 4 + (t_buffer[2] * 256) + t_buffer[3];
                                t_totalReceivedBuffer.AddRange(t_buffer);
                                break;

                            default:
                                t_errorCnt++;
                                Thread.Sleep(10);
                                continue;
                        }

                        if (t_totalNeedToReceiveBytes < t_buffer.Length)
                        {
                            FT4222_I2CMaster_ReadEx(rt_Handle, (UInt16)(rt_I2CAddr >> 1), (byte)FT422_I2Cstate.STOP, new byte[1], 1, ref t_transferedBytes);
                            lock (rt_RootReceiveBuffer) { rt_RootReceiveBuffer.AddRange(t_totalReceivedBuffer.ToArray()); }
                            break;
                        }

                        // Reuses t_buffer for the rest of the frame after the four header bytes.
                        t_buffer = new byte[t_totalNeedToReceiveBytes - t_buffer.Length];
                        // A type 0x02 header with both length bytes zero gives nothing more to
                        // read. The transaction is closed with STOP and the thread ends.
                        if (t_buffer.Length == 0)
                        {
                            FT4222_I2CMaster_ReadEx(rt_Handle, (UInt16)(rt_I2CAddr >> 1), (byte)FT422_I2Cstate.STOP, new byte[1], 1, ref t_transferedBytes);
                            break;
                        }

                        // Reads the rest of the frame in one transfer, and its STOP flag ends the
                        // transaction.
                        if (FT4222_I2CMaster_ReadEx(rt_Handle, (UInt16)(rt_I2CAddr >> 1), (byte)FT422_I2Cstate.STOP, t_buffer, (UInt16)t_buffer.Length, ref t_transferedBytes) != FT4222_STATUS.FT4222_OK)
                        {
                            break;
                        }

                        if (t_transferedBytes != t_buffer.Length)
                        {
                            continue;
                        }

                        t_totalReceivedBuffer.AddRange(t_buffer);

                        // If the assembled frame is a busy answer, it is discarded and polling
                        // restarts with a fresh four-byte header read.
                        if (IsI2CAnswerStatusBusy(t_totalReceivedBuffer.ToArray()))
                        {
                            t_totalReceivedBuffer.Clear();
                            t_buffer = new byte[4];
                            continue;
                        }

                        // Publishes the whole frame in one locked append, so Read never sees half
                        // a frame. Breaking here ends the thread, which leaves one answer per
                        // Write.
                        lock (rt_RootReceiveBuffer) { rt_RootReceiveBuffer.AddRange(t_totalReceivedBuffer.ToArray()); }
                        break;
                    }
                    catch
                    {
                        // An exception from a library call does not count toward the error limit,
                        // so the loop simply tries again.
                        continue;
                    }
                }
            }

            /// <summary>
            /// For type 0x01 it compares byte 1 with 0x3e, and for type 0x02 it compares byte 4,
            /// the first byte after the header. Any other type is not busy. Both callers pass at
            /// least five bytes.
            /// </summary>
            private bool IsI2CAnswerStatusBusy(byte[] _answerBytes)
            {
                switch (_answerBytes[0])
                {
                    case 0x01:
                        {
                            return _answerBytes[1] == 0x3e;
                        }

                    case 0x02:
                        {
                            return _answerBytes[4] == 0x3e;
                        }

                    default:
                        return false;
                }

            }

        }

        /// <summary>
        /// Filled by the receive thread and drained by Read. The list object itself is the lock
        /// that both sides use.
        /// </summary>
        private readonly List<byte> m_ReceiveBuffer = new List<byte>();
        private I2CReceiveThread m_ReceiveThread = null;

        /// <summary>
        /// Starts in the closed state so IsOpen is false until Open succeeds.
        /// </summary>
        public I2CSerialPort()
        {
            m_HCom = INVALID_HANDLE_VALUE;
        }

        // ********************************************
        /// <summary>
        /// Routines zum Öffnen eines Ports
        /// </summary>
        public override void Open()
        {
            // Device index 0 is always opened. The device count gathered below is stored but not
            // consulted.
            int t_DeviceNr = 0;
            uint t_UsedDevices = 0;

            unsafe
            {
                void* t_Dummy = &t_UsedDevices;
                FT_ListDevices(t_Dummy, null, FT_LIST_NUMBER_ONLY);
            }

            // If the open fails, the handle is reset to the closed marker. I2C init is still
            // attempted and fails on that handle.
            if (FT_Open((UInt32)t_DeviceNr, ref m_HCom) != FT_STATUS.FT_OK)
            {
                m_HCom = INVALID_HANDLE_VALUE;
            }

            // Starts I2C master mode, passing 400 as the rate. On failure the port is released and
            // marked closed, with no exception, so callers must check IsOpen.
            if (FT4222_I2CMaster_Init(m_HCom, 400) != FT4222_STATUS.FT4222_OK)
            {
                FT4222_UnInitialize(m_HCom);
                FT_Close(m_HCom);
                m_HCom = INVALID_HANDLE_VALUE;
            }

            if (m_HCom != INVALID_HANDLE_VALUE)
            {
                BaudRate = base.BaudRate;
                Parity = base.Parity;
                DataBits = base.DataBits;
                StopBits = base.StopBits;
                ReadTimeout = base.ReadTimeout;
                WriteTimeout = base.WriteTimeout;
                DtrEnable = base.DtrEnable;
                RtsEnable = base.RtsEnable;
            }
        }

        /// <summary>
        /// The receive thread is stopped before the handle is released so it cannot issue calls on
        /// a closed handle.
        /// </summary>
        public override void Close()
        {
            DisposeReadThread();
            FT4222_UnInitialize(m_HCom);
            FT_Close(m_HCom);
            m_HCom = INVALID_HANDLE_VALUE;
        }

        /// <summary>
        /// Zu lesende Daten aus dem Empfangspuffer holen
        /// </summary>
        /// <returns>Anzahl Bytes</returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            // Returns 0 instead of throwing when the port is closed or when offset plus count
            // would overrun the target array.
            if (!IsOpen)
            {
                return 0;
            }

            if (buffer.Length < count + offset)
            {
                return 0;
            }

            lock (m_ReceiveBuffer)
            {
                // Asks are capped at what is queued. With 3 bytes queued and count 10, 3 bytes are
                // copied and 3 are returned.
                if (count > m_ReceiveBuffer.Count)
                {
                    count = m_ReceiveBuffer.Count;
                }

                // Copies from the front of the list and then removes those bytes, giving FIFO
                // order across calls.
                Array.Copy(m_ReceiveBuffer.ToArray(), 0, buffer, offset, count);
                m_ReceiveBuffer.RemoveRange(0, count);
            }
            return count;
        }

        /// <summary>
        /// Stops any receive thread still polling for an earlier answer so that it does not share
        /// the bus with this transaction. A new thread is started only after the write succeeds.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            DisposeReadThread();

            byte[] buf;
            // With a zero offset the caller's array is passed directly, and only the first count
            // bytes are sent.
            if (offset <= 0)
            {
                buf = buffer;
            }
            else
            {
                buf = new byte[count];
                Array.Copy(buffer, offset, buf, 0, count);
            }

            UInt16 bytesWritten = 0;
            // Count must fit in a UInt16. The whole buffer goes out as one transaction with START
            // and STOP.
            FT4222_STATUS br = FT4222_I2CMaster_WriteEx(m_HCom, (UInt16)(I2C_Address >> 1), (byte)FT422_I2Cstate.START_AND_STOP, buf, (UInt16)count, ref bytesWritten);
            if (br != FT4222_STATUS.FT4222_OK)
            {
                // A failed status stops Write before the receive thread is restarted, so no answer
                // is collected.
                throw new IOException("Cannot write enough bytes");
            }

            if (count != bytesWritten)
            {
                // A partial write also throws, and no receive thread is started.
                throw new TimeoutException("Es konnten nicht soviele Bytes geschrieben werden, wie angefragt.");
            }

            StartReadThread();
        }

        #region PRIVATE FUNCTIONS

        private void DisposeReadThread()
        {
            if (m_ReceiveThread != null)
            {
                m_ReceiveThread.Dispose();
                m_ReceiveThread = null;
            }
        }

        /// <summary>
        /// Disposes any existing thread first, so at most one reader polls the device at a time.
        /// </summary>
        private void StartReadThread()
        {
            DisposeReadThread();
            m_ReceiveThread = new I2CReceiveThread(m_HCom, I2C_Address, m_ReceiveBuffer);
        }

        #endregion
    }
}
