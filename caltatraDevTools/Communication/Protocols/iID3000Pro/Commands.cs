namespace caltatra.DevTools.Communication.Protocols.iID3000Pro
{
    /// <summary>
    /// Available commands for iID® 3000 and iID® 3000 PROX protocols.
    /// </summary>
    public struct CMDbytes
    {
        /// <summary>
        /// Get the product ID (device type) of the reader.
        /// </summary>
        public const byte Reader_GetID = 0x17;
        /// <summary>
        /// Load secure Key to the device. Use Key A (0x60) and Block 0x03. (LOCKED and not readable after this command is executed!!!!!)
        /// </summary>
        public const byte Reader_LoadKey = 0x18;
        /// <summary>
        /// Set reader options.
        /// </summary>
        public const byte Reader_SetOption = 0x21;
        /// <summary>
        /// In most write/read pairs here the read byte is the write byte plus one (0xE2/0xE3,
        /// 0xF9/0xFA, 0xD2/0xD3). MIFARE is the other way round: read is 0xC9, write is 0xCA.
        /// </summary>
        public const byte Reader_WriteEEPROM_Ext = 0xE2;
        public const byte Reader_ReadEEPROM_Ext = 0xE3;
        /// <summary>
        /// Turn on or off services.
        /// </summary>
        public const byte Reader_Service_OnOff = 0xEB;
        public const byte Reader_AppDataFlash = 0xEC;
        /// <summary>
        /// Send test data to PC.
        /// </summary>
        public const byte Reader_SendTest = 0xF0;
        public const byte Reader_SearchOn = 0xF1;
        public const byte Reader_SearchOff = 0xF2;
        /// <summary>
        /// SleepOn, LedControl, SetAutoOff and ReadReaderID also exist in the iID® 2000 set, under
        /// other bytes (0x8A, 0xA6, 0xA5, 0x99).
        /// </summary>
        public const byte Reader_SleepOn = 0xF3;
        public const byte Reader_LedControl = 0xF4;
        /// <summary>
        /// Set AutoOff mode for Reader.
        /// </summary>
        public const byte Reader_SetAutoOff = 0xF5;
        /// <summary>
        /// Read Virtual serial number of Reader.
        /// </summary>
        public const byte Reader_ReadReaderID = 0xF6;
        public const byte Reader_Restart = 0xF8;
        public const byte Reader_WriteEEPROM = 0xF9;
        public const byte Reader_ReadEEPROM = 0xFA;
        public const byte Reader_SetRFID = 0xFB;

        /// <summary>
        /// ISO 15693 Anticollision commmand.
        /// </summary>
        public const byte ISO15693_UID = 0x20;
        /// <summary>
        /// ISO 15693
        /// </summary>
        public const byte ISO15693_ReadBlock = 0x41;
        /// <summary>
        /// ISO 15693
        /// </summary>
        public const byte ISO15693_ReadBlockAddressed = 0x43;
        /// <summary>
        /// ISO 15693
        /// </summary>
        public const byte ISO15693_WriteBlock = 0x61;
        /// <summary>
        /// ISO 15693
        /// </summary>
        public const byte ISO15693_LockBlock = 0x62;
        /// <summary>
        /// ISO 15693
        /// </summary>
        public const byte ISO15693_WriteBlockAddressed = 0x65;
        /// <summary>
        /// ISO 15693 Send transparent command to tag.
        /// </summary>
        public const byte ISO15693_Transparent = 0x7E;
        /// <summary>
        /// Read the LEGIC UID.
        /// </summary>
        public const byte LEGIC_ReadUID = 0x71;

        /// <summary>
        /// Read ROC (Read Once Code) value from iID® N tag.
        /// </summary>
        public const byte iID_N_ReadROC = 0x8C;
        /// <summary>
        /// Read ROC (Read Once Code) value from iID® G tag.
        /// </summary>
        public const byte iID_G_ReadROC = 0xB1;
        /// <summary>
        /// Write Readonly Block16 for iID® G.
        /// </summary>
        public const byte iID_G_WriteBlock16 = 0x92;
        /// <summary>
        /// Read Block16 from iID® G.
        /// </summary>
        public const byte iID_G_ReadBlock16 = 0x93;
        /// <summary>
        /// Lock a 16Bit Block for iID® G.
        /// </summary>
        public const byte iID_G_SetLockBit = 0x94;

        /// <summary>
        /// Read the ROC (Read Once Code) value from iID® L.
        /// </summary>
        public const byte iID_L_ReadROC = 0xA1;
        /// <summary>
        /// Write a user block from iID® L.
        /// </summary>
        public const byte iID_L_WriteBlock = 0xA2;
        /// <summary>
        /// Read a user block from iID® L.
        /// </summary>
        public const byte iID_L_ReadBlock = 0xA3;
        /// <summary>
        /// Program the protection code for Tag iID® L.
        /// </summary>
        public const byte iID_L_ProgProtectCode = 0xA6;
        /// <summary>
        /// Send a protection code to a tag.
        /// </summary>
        public const byte iID_L_SendProtectCode = 0xA7;
        /// <summary>
        /// Write iID® L configuration
        /// </summary>
        public const byte iID_L_WriteConfig = 0xA8;
        /// <summary>
        /// Change tag protection for iID® L
        /// </summary>
        public const byte iID_L_SetProtection = 0xAA;
        /// <summary>
        /// Write a 16Bit block.
        /// </summary>
        public const byte iID_L_WriteBlock16 = 0xD2;
        /// <summary>
        /// Read a 16Bit block.
        /// </summary>
        public const byte iID_L_ReadBlock16 = 0xD3;
        public const byte iID_L_SetOut2 = 0xD6;
        public const byte iID_L_ReadIn2 = 0xD7;
        /// <summary>
        /// The 64-bit pair (0xDE/0xDF) sits above the 128-bit pair (0xDA/0xDB), so block size does
        /// not follow from byte order.
        /// </summary>
        public const byte iID_L_WriteBlock64 = 0xDE;
        public const byte iID_L_ReadBlock64 = 0xDF;
        public const byte iID_L_WriteBlock128 = 0xDA;
        public const byte iID_L_ReadBlock128 = 0xDB;
        public const byte iID_L_GetSensor = 0xBD;

        /// <summary>
        /// Read UID from MIFARE.
        /// </summary>
        public const byte MIFARE_ReadUID = 0xC8;
        /// <summary>
        /// Read MIFARE Block.
        /// </summary>
        public const byte MIFARE_ReadBlock = 0xC9;
        /// <summary>
        /// Write MIFARE Block.
        /// </summary>
        public const byte MIFARE_WriteBlock = 0xCA;

        /// <summary>
        /// Read UID for iID® K Secure tag
        /// </summary>
        public const byte iID_K_ReadUID = 0xCB;
        /// <summary>
        /// Activate iID® K Tag password memory read/write protection
        /// </summary>
        public const byte iID_K_Activate = 0xCC;
        /// <summary>
        /// Set active memory zone for next iID® K Tag access
        /// </summary>
        public const byte iID_K_SetActiveZone = 0xCD;
        /// <summary>
        /// The iID® K 32-bit pair 0xD0/0xD1 sits right below the iID® L 16-bit pair 0xD2/0xD3, so a
        /// byte in this range does not name the tag family by itself.
        /// </summary>
        public const byte iID_K_WriteBlock32 = 0xD0;
        public const byte iID_K_ReadBlock32 = 0xD1;

        /// <summary>
        /// 0xB1 is also iID_G_ReadROC. The byte alone cannot be mapped back to one name, and both
        /// constants cannot be case labels in the same switch.
        /// </summary>
        public const byte PICO_ReadUID = 0xB1;
        public const byte PICO_WriteBlock8 = 0xB6;
        public const byte PICO_ReadBlock8 = 0xB7;

    }
}
