/*
 * Keeps one shared append-mode writer to a trace file for each program, and writes timestamped
 * lines tagged with the managed thread id. Every access to the writer goes through one lock, so
 * Initialize, WriteLine and Dispose may be called from any thread. Initialize must come first, and
 * calling it again closes the old file before opening the new one. Failures to open or write go
 * only to Debug output and never reach the caller.
 */
using System;
using System.IO;
using System.Text;

namespace caltatra.DevTools
{
    /// <summary>
    /// Program trace: timestamped lines in CaltatraSettings\Logging\&lt;app sub folder&gt;.log.
    /// Lines may come from any thread; before <see cref="Initialize"/> they go nowhere.
    /// </summary>
    public static class Tracer
    {
        #region Fields
        private static readonly object m_lock = new object();
        private static StreamWriter m_writer = null;
        #endregion

        #region Methods
        /// <summary>
        /// Opens (appends to) the trace file of the program, e.g. "TELID®soft 6\TELIDReadLog".
        /// </summary>
        public static void Initialize(string _appSubFolder)
        {
            lock (m_lock)
            {
                // Closing the earlier writer first keeps only one trace file open at a time.
                CloseWriter();
                string fileName = Folder.SpecialFolders.CaltatraSettings + "Logging\\" + _appSubFolder + ".log";
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                    // AutoFlush writes each line through at once, so lines are not held in the
                    // buffer if the process ends without Dispose.
                    m_writer = new StreamWriter(fileName, true, Encoding.UTF8) { AutoFlush = true };
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine("Tracer: " + ex.Message);
                    m_writer = null;
                }
            }
            // If opening failed, the writer is null and this start marker is dropped silently.
            WriteLine("---- Trace started ----");
        }

        public static void WriteLine(string _text)
        {
            lock (m_lock)
            {
                // Before Initialize or after Dispose, lines are discarded.
                if (m_writer == null) { return; }
                try
                {
                    m_writer.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, Environment.CurrentManagedThreadId, _text));
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine("Tracer: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Traces the result of a reader command (0 = OK).
        /// </summary>
        public static void WriteCMD_Result(byte _result, string _operationName)
        {
            // For example, result 5 for "Read" gives "CMD Read: result 5 (0x05)", and result 0
            // appends " OK".
            WriteLine(string.Format("CMD {0}: result {1} (0x{1:X2}){2}", _operationName, _result, _result == 0 ? " OK" : ""));
        }

        public static void Dispose()
        {
            lock (m_lock)
            {
                CloseWriter();
            }
        }

        private static void CloseWriter()
        {
            if (m_writer != null)
            {
                m_writer.Dispose();
                // Setting the writer to null turns later WriteLine calls into no-ops until
                // Initialize runs again.
                m_writer = null;
            }
        }
        #endregion
    }
}
