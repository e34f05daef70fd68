using caltatra.DevTools.Serializer;

namespace caltatra.DevTools.Communication
{
    /// <summary>
    /// How the programs reach the reader: port, protocol and addresses.
    /// Kept for all programs in CaltatraSettings\Communication\ReaderConnectionSettings.xml.
    /// </summary>
    public class ReaderConnectionSettings
    {
        #region Enums
        /// <summary>
        /// The values are single bits, but PortType is compared with ==, so a combined value
        /// matches no port type.
        /// </summary>
        public enum PORT_TYPE : byte
        {
            COM = 1,
            BT = 2,
            USB_IN_FULL = 4,
            UDP = 8,
            I2C = 16,
            TCP = 32
        }
        #endregion

        #region Fields
        private const string SettingsSubFolder = "Communication";

        /// <summary>
        /// Frequency of the reader interface (1356 = 13.56 MHz).
        /// </summary>
        public int InterfaceType = 1356;
        /// <summary>
        /// <see cref="Protocols.ProtocolValues"/>: 2 iID2000, 3 iID3000, 4 iIDv4, 4098 LEGIC.
        /// </summary>
        public int ProtocolType = 3;
        public byte PortType = (byte)PORT_TYPE.USB_IN_FULL;
        public byte AutoOff = 103;
        public int TagSystem = 0;
        public int Baudrate = InterfaceControl.Baudrates.Baud115200;
        public string PortPrefix = "COM";
        public int PortNumber = 1;
        /// <summary>
        /// Empty addresses and zero ports or PCAN addresses mean "not set". IsPCanReader turns true
        /// as soon as either PCAN address is non-zero.
        /// </summary>
        public string LocalIpAddr = "";
        public int LocalPort = 0;
        public string RemoteIpAddr = "";
        public int RemotePort = 0;
        public uint LocalPCanAddr = 0;
        public uint RemotePCanAddr = 0;
        public byte I2C_Address = 0;
        #endregion

        #region Properties
        public bool IsTcpReader
        {
            get { return PortType == (byte)PORT_TYPE.TCP; }
        }

        public bool IsUdpReader
        {
            get { return PortType == (byte)PORT_TYPE.UDP; }
        }

        /// <summary>
        /// A reader behind a PCAN gateway: the frames carry the PCAN addresses.
        /// </summary>
        public bool IsPCanReader
        {
            get { return LocalPCanAddr != 0 || RemotePCanAddr != 0; }
        }
        #endregion

        #region Methods
        public static bool ExistReaderConnectionSettings()
        {
            // Checks only that the file exists. Load can still return null.
            return File.Exists(XML.SaveSettings.GetPath<ReaderConnectionSettings>(SettingsSubFolder));
        }

        /// <summary>
        /// The saved settings, null if they can't be read.
        /// </summary>
        public static ReaderConnectionSettings Load()
        {
            XML.SaveSettings.Load(SettingsSubFolder, out ReaderConnectionSettings settings);
            return settings;
        }
        #endregion
    }

    /// <summary>
    /// Result codes of the reader communication.
    /// </summary>
    public class PortCommunication
    {
        /// <summary>
        /// Same value as CommandResult.CommandFinishedOK and eStateCmdResult.OPERATION_COMPLETE.
        /// </summary>
        public const int Result_OK = 0;
    }
}

namespace caltatra.DevTools.Communication.InterfaceControl
{
    /// <summary>
    /// Result codes that <see cref="InterfaceControl"/> gives beside the reader's own status.
    /// </summary>
    public static class CommandResult
    {
        public const int CommandFinishedOK = 0;
    }
}
