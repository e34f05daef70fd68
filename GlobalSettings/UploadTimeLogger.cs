/*
 * Keeps one static StreamWriter on a monthly upload-timing log file and writes semicolon-separated
 * lines to it. Initialize must run first: it opens or creates the current month's file, writes a
 * header if the file is new, and adds a version line. LogTime then adds one line per timed upload,
 * and Dispose writes a closing line and releases the writer. Before Initialize succeeds, after it
 * fails, and after Dispose, writes are dropped because the writer is null.
 */
using System.IO;
using System.Text;
using System.Diagnostics;
using caltatra.DevTools;

namespace GlobalSettings
{
    public class UploadTimeLogger
    {
        /// <summary>
        /// The writer is shared by all static calls; null means it is not initialised or is already
        /// closed.
        /// </summary>
        private static StreamWriter m_streamWriter = null;

        public static void Initialize(string _appVersion)
        {
            try
            {
                string SaveFilenamePath = Folder.SpecialFolders.CaltatraSettings + "Logging\\TELID®soft 6\\";
                // The file name comes from the month at the time Initialize runs, in the pattern
                // "UploadTimeLog_yyyy-MM.log". A writer kept open past a month change keeps
                // writing to the earlier month's file.
                string SaveFilename = "UploadTimeLog_" + System.DateTime.Now.ToString(@"yyyy-MM") + ".log";

                if (!Folder.Exists(SaveFilenamePath))
                {
                    Folder.Create(SaveFilenamePath);
                }

                // Checked before opening because FileMode.Append creates a missing file, which
                // would hide that a header is needed.
                bool NewCreated = !caltatra.DevTools.File.Exists(SaveFilenamePath + SaveFilename);
                m_streamWriter = new StreamWriter(
                    System.IO.File.Open(SaveFilenamePath + SaveFilename, FileMode.Append),
                    Encoding.UTF8);
                m_streamWriter.AutoFlush = true;

                if (NewCreated)
                {
                    WriteLine("******************************************");
                    WriteLine("Initialized: " + System.DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss"));
                    WriteLine("******************************************");
                    WriteLine("");
                    WriteLine("Timestamp;App;Path;Elapsed(ms);Content");
                } // if NewCreated
                // The version line leaves the Path, Elapsed and Content columns empty so that it
                // still has the header's five fields.
                UploadTimeLogger.WriteLine(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + ";Ver: " + _appVersion + ";;;");
            }
            catch (System.Exception _exception)
            {
                Tracer.WriteLine("Exception initializing UploadTimeLogger");
                Tracer.WriteLine(_exception.ToString());
                Tracer.WriteLine(_exception.StackTrace);
                // Reset to null so that later WriteLine calls skip writing instead of using a
                // failed writer.
                m_streamWriter = null;
            }
        } // public static void Initialize()

        public static void Dispose()
        {
            // Written before the writer is closed. If Initialize never succeeded, this line is
            // silently skipped.
            WriteLine(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "; Dispose;;;");
            if (m_streamWriter != null)
            {
                try
                {
                    m_streamWriter.Flush();
                    m_streamWriter.Close();
                }
                catch { } // catch during streamwriter closing
                m_streamWriter = null;
            }
        } // public static void Dispose()

        private static void Write(string message)
        {
            if (m_streamWriter != null) m_streamWriter.Write(message);
        }

        private static void WriteLine(string message)
        {
            if (m_streamWriter != null) m_streamWriter.WriteLine(message);
        }

        public static void LogTime(string _path, string _elapsed, string _contents)
        {
            try
            {
                // The App column stays empty here because the version appears only on the
                // Initialize line. Any exception from writing is swallowed.
                UploadTimeLogger.WriteLine(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + ";;" + _path + ";" + _elapsed + ";" + _contents);
            }
            catch { } // catch errors in case files not found -> just ignore
        } // public static void LogTime()
    } // public class UploadTimeLogger
}
