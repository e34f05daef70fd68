using caltatra.DevTools;
using System;
using System.Collections.Generic;

namespace GlobalSettings
{
    /// <summary>
    /// Settings that are used when TELID®soft apps are started and check, if specific exe is present
    /// </summary>
    public class StartUpSettings
    {
        #region App Constants

        public string Status_StartupPath;
        public string Status_ApplicationName;
        public bool Status_Present;

        public string Programming_StartupPath;
        public string Programming_ApplicationName;
        public bool Programming_Present;

        public string ReadData_StartupPath;
        public string ReadData_ApplicationName;
        public bool ReadData_Present;

        public string SensorInit_StartupPath;
        public string SensorInit_ApplicationName;
        public bool SensorInit_Present;

        public string Report_StartupPath;
        public string Report_ApplicationName;
        public bool Report_Present;

        public string Upload_StartupPath;
        public string Upload_ApplicationName;
        public bool Upload_Present;

        #endregion

        /// <summary>
        /// Basic class constructor
        /// </summary>
        public StartUpSettings()
        {
            // setup default values 
            Status_ApplicationName = "TELIDState_WPF.exe";
            SensorInit_ApplicationName = "TELIDSensorInit_WPF.exe";
            Programming_ApplicationName = "TELIDProgram_WPF.exe";
            ReadData_ApplicationName = "TELIDReadLog_WPF.exe";
            Report_ApplicationName = "TELIDReport.exe";
            Upload_ApplicationName = "TELIDUploadCloud_WPF.exe";

            // check if we are in test environment, by checking for specific folder that is only present in testsystem
            if (Folder.Exists(Folder.SpecialFolders.Application,"Apps"))
            {
                // planet of testversion -> take app from that independant folder
                string _testFolder = Folder.SpecialFolders.Application + "Apps";

                // Collects the DLL names found in the Apps folder. The test-system overload
                // decides presence from this list.
                List<string> _dllFiles = new List<string>();
                _dllFiles.AddRange(File.GetFileNames(_testFolder, "*.dll", false));

                Status_StartupPath = _testFolder;
                Programming_StartupPath = _testFolder;
                ReadData_StartupPath = _testFolder;
                SensorInit_StartupPath = _testFolder;
                Report_StartupPath = _testFolder;
                Upload_StartupPath = _testFolder;

                // The list overload only ever sets flags to true. Any app it does not reach keeps
                // the field default false.
                CheckEachExePresent(_dllFiles);
            }
            else
            {
                // normal environment, that is installed in program files, where all apps are in same folder
                Status_StartupPath = Folder.SpecialFolders.Application;
                SensorInit_StartupPath = Folder.SpecialFolders.Application;
                Programming_StartupPath = Folder.SpecialFolders.Application;
                ReadData_StartupPath = Folder.SpecialFolders.Application;
                Report_StartupPath = Folder.SpecialFolders.Application;
                Upload_StartupPath = Folder.SpecialFolders.Application;

                CheckEachExePresent();
            }


        } // public StartUpSettings()

        /// <summary>
        /// Check for each App, if exe can be found at startup path.
        /// With this it is possible not to display Apps that are not present at all.
        /// </summary>
        private void CheckEachExePresent()
        {
            // Each flag is set explicitly to true or false, so the result always reflects the
            // files found now.
            if (File.Exists(Status_StartupPath + @"\" + Status_ApplicationName)) Status_Present = true;
            else Status_Present = false;

            if (File.Exists(Programming_StartupPath + @"\" + Programming_ApplicationName)) Programming_Present = true;
            else Programming_Present = false;

            if (File.Exists(ReadData_StartupPath + @"\" + ReadData_ApplicationName)) ReadData_Present = true;
            else ReadData_Present = false;

            if (File.Exists(SensorInit_StartupPath + @"\" + SensorInit_ApplicationName)) SensorInit_Present = true;
            else SensorInit_Present = false;

            if (File.Exists(Report_StartupPath + @"\" + Report_ApplicationName)) Report_Present = true;
            else Report_Present = false;

            if (File.Exists(Upload_StartupPath + @"\" + Upload_ApplicationName)) Upload_Present = true;
            else Upload_Present = false;
        }

        // Overloaded function for checks in test system where apps are in separate folder.
        private void CheckEachExePresent(List<string> _dllFiles)
        {
            // Returns at the first missing requirement, so the order of these checks decides which
            // apps can become present. Names must match exactly, because List.IndexOf is
            // case-sensitive for strings.
            if (_dllFiles.Count < 3)  return;
            if (_dllFiles.IndexOf("GlobalSettings.dll") < 0) return;
            if (_dllFiles.IndexOf("caltatraDevTools.dll") < 0) return;
            if (_dllFiles.IndexOf("TELIDProtocol_V10.dll") < 0) return;

            // Report and Upload also need at least 10 DLLs in the folder besides their exe.
            if (File.Exists(Report_StartupPath + @"\" + Report_ApplicationName) && _dllFiles.Count >= 10) Report_Present = true;

            // Upload also needs all four of these libraries. If any one is missing, its flag is
            // set to false.
            if (File.Exists(Upload_StartupPath + @"\" + Upload_ApplicationName) && _dllFiles.Count >= 10) 
                Upload_Present = _dllFiles.IndexOf("System.Text.Json.dll") >= 0 &&
                    _dllFiles.IndexOf("System.Threading.Tasks.Extensions.dll") >= 0 && _dllFiles.IndexOf("Microsoft.IdentityModel.JsonWebTokens.dll") >= 0 &&
                    _dllFiles.IndexOf("Microsoft.Bcl.AsyncInterfaces.dll") >= 0;

            // Status and ReadData additionally require WorkFlowControl_WPF.dll.
            if (_dllFiles.IndexOf("WorkFlowControl_WPF.dll") < 0) return;

            if (File.Exists(Status_StartupPath + @"\" + Status_ApplicationName)) Status_Present = true;
            if (File.Exists(ReadData_StartupPath + @"\" + ReadData_ApplicationName)) ReadData_Present = true;

            // Programming and SensorInit also require Xceed.Wpf.Toolkit.dll. SensorInit
            // additionally needs SensorParameterControls_WPF.dll.
            if (_dllFiles.IndexOf("Xceed.Wpf.Toolkit.dll") < 0) return;
            if (File.Exists(Programming_StartupPath + @"\" + Programming_ApplicationName)) Programming_Present = true;
            if (File.Exists(SensorInit_StartupPath + @"\" + SensorInit_ApplicationName))
            {
                if (_dllFiles.IndexOf("SensorParameterControls_WPF.dll") < 0) return;
                SensorInit_Present = true;
            }
        }
    }
}
