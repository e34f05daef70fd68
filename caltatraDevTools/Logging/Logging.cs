using System.IO;

namespace caltatra.DevTools.Logging
{
    /// <summary>
    /// Events of the loggers (XmlFileLogger, UdpLogger).
    /// </summary>
    public static class LoggingEventHandlerDefinition
    {
        public delegate void LoggerDispossedEventHandler(object sender);
        public delegate void LoggerIdleEventHandler(object sender);
        /// <summary>
        /// UdpLogger also uses this signature for its failure-resolved event.
        /// </summary>
        public delegate void LogFailingEventHandler(object sender);
        /// <summary>
        /// <paramref name="_info"/> is null when the folder could not be read.
        /// </summary>
        public delegate void LoggingFolderInfoReadEventHandler(object sender, LoggingFolderInfo _info);
        /// <summary>
        /// The file name passed is that of the log file just closed.
        /// </summary>
        public delegate void LoggingFileClosedEventHandler(object sender, string _fileName);
    }

    /// <summary>
    /// The logging folder and the space of its drive.
    /// </summary>
    public class LoggingFolderInfo
    {
        public DirectoryInfo DirectoryObject;
        public string Path;
        public double Capacity_MB;
        public double Free_MB;
        public double Free_Percentage;
    }
}

namespace caltatra.DevTools.Sound
{
    public static class BeepFunction
    {
        /// <summary>
        /// Sounds of User32 MessageBeep.
        /// </summary>
        public enum MessageBeepType : uint
        {
            /// <summary>
            /// 0xFFFFFFFF is the simple speaker beep; the other values are the MessageBox icon
            /// types.
            /// </summary>
            SimpleBeep = 0xFFFFFFFF,
            Ok = 0x00,
            Error = 0x10,
            Question = 0x20,
            Warning = 0x30,
            Information = 0x40
        }
    }
}
