/*
 * Holds fixed text labels as compile-time string constants, grouped by TELID variant and by kind:
 * status and sleep handling, outcome messages, read and write steps, per-variant program checks,
 * and steps for the NFC type 5 and type 4 variants. Because they are const, each value is copied
 * into the code that uses it when that code is compiled.
 */
namespace EldeNex.TELIDProgram_WPF.Commands
{
    /// <summary>
    /// Declared as a struct but holds only constants, so they are reached through the type name and
    /// no instance is needed.
    /// </summary>
    struct CommandNames
    {

        internal const string STATUS_READ = "TELID status read";
        internal const string TELID_SET_SLEEP = "TELID set to sleep";
        internal const string TELID_CHECK_SLEEP = "TELID check sleep";

        /// <summary>
        /// These values describe an outcome rather than name an operation.
        /// </summary>
        internal const string NOT_SUPPORTED = "NOT SUPPORTED";
        internal const string WRONG_SENSOR_PARAMS = "Wrong sensor parameters";
        internal const string CHECK_FAILED = "Check failed";
        /// <summary>
        /// The trailing period is part of the value, so any exact text comparison must include it.
        /// </summary>
        internal const string OPERATION_CANCELLED = "Cancelled.";
        internal const string OPERATION_COMPLETED = "Completed.";

        internal const string TELID_READ_SENSOR_CONFIGURED = "get sensor programmed parameters";
        internal const string TELID_WRITE_USER_REMARKS = "TELID write remarks";
        internal const string TELID_WRITE_USER_REMARKS_COMPLETE = "TELID write remarks COMPLETED";
        internal const string TELID_WRITE_PROGRAM = "Write Block: TELID program";

        /// <summary>
        /// The v1 and v2 entries share the same wording and differ only in the version prefix.
        /// </summary>
        internal const string TELIDv1_READ_STATUS_SLEEP = "TELIDv1 status block sleep";
        internal const string TELIDv1_CHECK_PROGRAM = "TELIDv1 check programm";

        internal const string TELIDv2_READ_STATUS_SLEEP = "TELIDv2 status block sleep";
        internal const string TELIDv2_CHECK_PROGRAM = "TELIDv2 check programm";

        /// <summary>
        /// The value begins with the same TELIDnfc_NDEF prefix as the NDEF entries below, followed
        /// by TELIDnfc.
        /// </summary>
        internal const string TELIDnfc_CHECK_PROGRAM = "TELIDnfc_NDEF TELIDnfc check programm";

        internal const string TELIDpro_CHECK_PROGRAM = "TELIDpro check program";


        // NFC type 5
        internal const string TELIDnfc_SETPWD_WRITTEN = "Info_TELID.nfc SETPWD written";
        /// <summary>
        /// Entries prefixed Info_TELID.nfc and entries prefixed TELIDnfc_NDEF form two distinct
        /// text families within the type 5 group.
        /// </summary>
        internal const string TELIDnfc_SearchForRestart = "Info_TELID.nfc search for RESTART (because of MessageBox)";
        internal const string TELIDnfc_SearchForCheckProgram = "Info_TELID.nfc search for CheckProgram";
        internal const string TELIDnfc_ReadUidNdefForRestart = "TELIDnfc_NDEF read UID NDEF for RESTART (because of MessageBox)";
        internal const string TELIDnfc_ReadStatusForRestart = "TELIDnfc_NDEF read Status for RESTART (because of MessageBox)";
        internal const string TELIDnfc_AuthenticateStatusForStart = "TELIDnfc_NDEF AUTHENTICATE STATUS for Start";
        internal const string TELIDnfc_AuthenticateStatusForStop = "TELIDnfc_NDEF AUTHENTICATE STATUS for Stop";
        internal const string TELIDnfc_ReadUidNdefForCheckProgram = "TELIDnfc_NDEF read UID for CheckProgram";
        internal const string TELIDnfc_CheckCmd_SET_CONFIG = "TELIDnfc_NDEF SET_CONFIG read feedback";
        internal const string TELIDnfc_CheckCmd_STOP = "TELIDnfc_NDEF STOP read feedback";

        // NFC TYPE 4
        internal const string TELIDpro_CheckNdefStatusOK = "TELIDpro_NDEF read RES_OK";
        /// <summary>
        /// Unlike the entry above, this value carries no NDEF marker.
        /// </summary>
        internal const string TELIDpro_WriteProgramFlags = "TELIDpro write program flags";
    }
}
