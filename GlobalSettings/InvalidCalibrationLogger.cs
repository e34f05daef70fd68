/*
 * Appends one semicolon-separated record per call to a shared log file of invalid-calibration
 * events, creating the folder and a header block when the file does not exist yet. Each call
 * opens, writes and closes the file itself, so no setup or teardown call is needed. Failures are
 * caught and written to Tracer instead of being thrown.
 */
using System.IO;
using System.Text;
using System.Diagnostics;
using caltatra.DevTools;

namespace GlobalSettings
{
    public class InvalidCalibrationLogger
    {
        public static void InitAndLogError(string _appName, string _appVersion, string _TELID, string _serNo, string _calibrationInfo, string _overwritten)
        {
            try
            {
                string SaveFilenamePath = Folder.SpecialFolders.CaltatraSettings + "Logging\\TELID®soft_6\\";
                string SaveFilename = "InvalidCalibrationLogger.log";
                int pos = 0;
                // Strips everything up to and including the last backslash, one segment per pass.
                // For example, "C:\Apps\Tool.exe" becomes "Apps\Tool.exe" and then "Tool.exe", and
                // the loop ends once IndexOf returns -1.
                while (pos != -1)
                {
                    pos = _appName.IndexOf("\\");
                    if (pos != -1) _appName = _appName.Substring(pos + 1);
                }

                // Normalises the version prefix: "6.1" becomes "v6.1", while "v6.1" and "V6.1"
                // stay as they are.
                if (!_appVersion.StartsWith("v") && !_appVersion.StartsWith("V")) _appVersion = "v" + _appVersion;

                if (!Folder.Exists(SaveFilenamePath))
                {
                    Folder.Create(SaveFilenamePath);
                }

                // Checked before opening because FileMode.Append creates a missing file, so
                // afterwards it would always exist and the header would never be written.
                bool NewCreated = !caltatra.DevTools.File.Exists(SaveFilenamePath + SaveFilename);
                StreamWriter _streamWriter = new StreamWriter(
                    System.IO.File.Open(SaveFilenamePath + SaveFilename, FileMode.Append),
                    Encoding.UTF8);
                _streamWriter.AutoFlush = true;

                using(_streamWriter)
                {
                    if (NewCreated)
                    {
                        _streamWriter.WriteLine("******************************************");
                        _streamWriter.WriteLine("Initialized: " + System.DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss"));
                        _streamWriter.WriteLine("******************************************");
                        _streamWriter.WriteLine("");
                        _streamWriter.WriteLine("Timestamp;AppName;Version;TELID;SerNo;CalibInfo;Solved");
                    } // if NewCreated
                    // Newlines in the calibration info become "_" so that each record stays on one
                    // line under the seven-column header.
                    _streamWriter.WriteLine(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")+";"+_appName+";"+_appVersion+";"+_TELID+";"+_serNo+";"+(_calibrationInfo.Replace("\n","_"))+";"+_overwritten);

                    // The inner catch keeps a failure while closing from reaching the outer
                    // handler, because the record line has already been written by then.
                    try
                    {
                        _streamWriter.Flush();
                        _streamWriter.Close();
                    }
                    catch { } // catch during streamwriter closing
                } // using(_streamWriter)

            }
            catch (System.Exception _exception)
            {
                Tracer.WriteLine("Exception initializing/writing InvalidCalibrationLogger");
                Tracer.WriteLine(_exception.ToString());
                Tracer.WriteLine(_exception.StackTrace);
            }
        } // public static void InitAndLogError
    } // public class InvalidCalibrationLogger
}
