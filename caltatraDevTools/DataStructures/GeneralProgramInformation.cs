/*
 * Holds descriptive data about the running program and its runtime environment, filled by one of
 * three constructors. XmlFileLogger serializes an instance with XmlSerializer when its GeneralInfo
 * is set.
 */
using System;

namespace caltatra.DevTools.DataStructures
{
    public class GeneralProgramInformation
    {
        /// <summary>
        /// Every read returns the current UTC time and assignments are discarded, so a serialized
        /// copy carries the moment of serialization. XmlSerializer only includes properties with a
        /// public get and set, which is why the empty setter is there.
        /// </summary>
        public DateTime CreationTime_UTC
        {
            get
            {
                return DateTime.UtcNow;
            }

            set
            {
            }
        }
        public string Lib_Version = Version.GetDevToolsVersion;
        public string CR_Version = string.Format("{0}", System.Environment.Version);
        public string OS_Platform = string.Format("{0}", System.Environment.OSVersion.Platform);
        public string OS_Version = string.Format("{0}", System.Environment.OSVersion.Version);
        public readonly string Company;
        public readonly string SW_Name;
        public readonly string SW_Version;
        public readonly string SW_StartTime;
        public readonly string SW_BuildDate;
        public string[] ExtraInfo;

        /// <summary>
        /// Leaves every descriptive string empty and ExtraInfo null. The other constructors chain
        /// here first, and XmlSerializer needs a parameterless constructor to handle the type.
        /// </summary>
        public GeneralProgramInformation()
        {
            Company = string.Empty;
            SW_Name = string.Empty;
            SW_Version = string.Empty;
            SW_StartTime = string.Empty;
            SW_BuildDate = string.Empty;
        }

        public GeneralProgramInformation(string _company, string _programName, string _programVersion, DateTime _startTime, string _buildDate) : this()
        {
            Company = _company;
            SW_Name = _programName;
            SW_Version = _programVersion;
            // Uses a 24-hour clock with no zone marker, so a UTC and a local start time are
            // written the same way.
            SW_StartTime = _startTime.ToString("yyyy-MM-dd HH:mm:ss");
            SW_BuildDate = _buildDate;
        }

        public GeneralProgramInformation(string _company, string _programName, string _programVersion, DateTime _startTime, string _buildDate, string[] _extraInfo)
            : this()
        {
            Company = _company;
            SW_Name = _programName;
            SW_Version = _programVersion;
            SW_StartTime = _startTime.ToString("yyyy-MM-dd HH:mm:ss");
            SW_BuildDate = _buildDate;
            ExtraInfo = _extraInfo;
        }
    }
}
