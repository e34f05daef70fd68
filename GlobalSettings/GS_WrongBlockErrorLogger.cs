/*
 * Appends wrong-block errors as semicolon-separated records to a UTF-8 log file, but only when
 * Platform.IsLORREVEXComputer is true. Initialize opens the shared static writer, writes a header
 * if the file is new, and adds a start record. LogError adds error records, and Dispose writes a
 * closing record and closes the writer. If Initialize returns early or fails, the writer stays
 * null and every write is dropped.
 */
using caltatra.DevTools;
using System;
using System.IO;
using System.Text;

namespace GlobalSettings
{
    public class WrongBlockErrorLogger
    {
        private static StreamWriter m_streamWriter = null;
        private static string m_AppName = "";

        public static void Initialize(string _appName, string _appVersion)
        {
            if (!Platform.IsLORREVEXComputer)
                return;

            try
            {
                string path = caltatra.DevTools.Folder.SpecialFolders.CaltatraSettings + "Logging\\TELID®soft 6\\";
                string file = "WrongBlockError.log";

                m_AppName = _appName;

                // remove possible path in string appName
                int idxBackslash = 0;
                // Strips everything up to the last backslash, so C:\Apps\Tool.exe becomes
                // Tool.exe. The loop ends once IndexOf finds no backslash.
                while (idxBackslash != -1)
                {
                    idxBackslash = m_AppName.IndexOf("\\");
                    if (idxBackslash != -1)
                        m_AppName = m_AppName.Substring(idxBackslash + 1);
                }

                if (!caltatra.DevTools.Folder.Exists(path))
                    caltatra.DevTools.Folder.Create(path);

                // This is checked before opening because FileMode.Append creates a missing file,
                // and the header must be written only when the file is first created.
                bool new_file = !caltatra.DevTools.File.Exists(path + file);

                m_streamWriter = new StreamWriter(System.IO.File.Open(path + file, FileMode.Append), Encoding.UTF8);
                // AutoFlush writes each record at once, so lines are kept even if Dispose is never
                // called.
                m_streamWriter.AutoFlush = true;

                if (new_file)
                {
                    WriteLine("******************************************");
                    WriteLine("Initialized: " + DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss"));
                    WriteLine("******************************************");
                    WriteLine("");
                    WriteLine("Timestamp;AppName;TELID;Received Block;Expected Block");
                }

                // The start record keeps the five-column header layout by leaving the last three
                // fields empty.
                WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + ";" + m_AppName + " Ver: " + _appVersion + ";;;");
            }
            catch (System.Exception ex)
            {
                Tracer.WriteLine("Exception initializing WrongBlockErrorLogger");
                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace);

                // The writer is cleared so later writes become no-ops instead of throwing.
                m_streamWriter = null;
            }
        }

        public static void Dispose()
        {
            // This record is written before the writer is closed and is dropped if the writer is
            // null.
            WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + ";" + m_AppName + " Dispose;;;");

            if (m_streamWriter != null)
            {
                try
                {
                    m_streamWriter.Flush();
                    m_streamWriter.Close();
                }
                catch
                {
                }

                m_streamWriter = null;
            }
        }

        private static void Write(string message)
        {
            if (m_streamWriter != null)
                m_streamWriter.Write(message);
        }

        private static void WriteLine(string message)
        {
            if (m_streamWriter != null)
                m_streamWriter.WriteLine(message);
        }

        /// <summary>
        /// A null TELID leaves the third column empty. Any exception from writing is swallowed, so
        /// logging never stops the caller.
        /// </summary>
        public static void LogError(string _TELID, string _received, string _expected)
        {
            try
            {
                if (_TELID != null)
                    WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + ";" + m_AppName + ";" + _TELID + ";" + _received + ";" + _expected);
                else
                    WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + ";" + m_AppName + ";;" + _received + ";" + _expected);
            }
            catch
            {
            }
        }
    }
}
