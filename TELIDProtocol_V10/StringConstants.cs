/*
 * Central string constants: the application version, display names and settings names, where each
 * per-tool name is the base name joined to a tool suffix with a backslash.
 */
using System;

namespace TELIDProtocol {
    public class StringConstants {
        //vor jedem Release hochzählen!!! Bei MSI und EXE (share/about.js) jeweils aktualisieren!
        //So kann man immer prüfen, welcher Stand verwendet wird (EldeNex-Version wird überall angezeigt)
        public const string APP_VERSION = "6.0.2";


        //Anwendungsname
        public const string APP_NAME_V5 = "TELID®Soft 5";
        /// <summary>
        /// APP_NAME and APP_SETTINGS differ only in the character before the number (a space versus
        /// an underscore), so the two strings are not interchangeable.
        /// </summary>
        public const string APP_NAME = "TELID®soft 6";
        /// <summary>
        /// These are const concatenations, so they are fixed at compile time; for example,
        /// APP_NAME_Main is APP_NAME followed by a backslash and TELIDMain.
        /// </summary>
        public const string APP_NAME_Main = APP_NAME + "\\TELIDMain";
        public const string APP_NAME_Program = APP_NAME + "\\TELIDProgram";
        public const string APP_NAME_ReadLog = APP_NAME + "\\TELIDReadLog";
        public const string APP_NAME_Report = APP_NAME + "\\TELIDReport";
        public const string APP_NAME_SensorInit = APP_NAME + "\\TELIDSensorInit";
        public const string APP_NAME_Status = APP_NAME + "\\TELIDStatus";
        public const string APP_NAME_UploadCloud = APP_NAME + "\\TELIDUploadCloud";

        //Settingsname
        public const string APP_SETTINGS = "TELID®soft_6";
        public const string APP_SETTINGS_Main = APP_SETTINGS + "\\TELIDMain";
        public const string APP_SETTINGS_Program = APP_SETTINGS + "\\TELIDProgram";
        public const string APP_SETTINGS_ReadLog = APP_SETTINGS + "\\TELIDReadLog";
        public const string APP_SETTINGS_Report = APP_SETTINGS + "\\TELIDReport";
        public const string APP_SETTINGS_SensorInit = APP_SETTINGS + "\\TELIDSensorInit";
        public const string APP_SETTINGS_Status = APP_SETTINGS + "\\TELIDStatus";
        public const string APP_SETTINGS_UploadCloud = APP_SETTINGS + "\\TELIDUploadCloud";
    }
}
