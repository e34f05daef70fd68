/*
 * Builds one XML document incrementally and streams it to rolling files. Callers queue indented
 * lines into m_tempList under lockObjectTempList. A copy thread moves them to m_resultList under
 * lockObjectResultList, and a writing thread turns them into UTF-16 bytes written to a file named
 * with an "_inUse" suffix. On a size, duration, day or write-failure rollover, the writer closes
 * that file with the pending closing tags, strips the suffix and opens a new file that repeats the
 * document start and the still-open elements. StartDocument must precede elements, StartLogging or
 * the first AddObject starts both threads, and Dispose makes the writer flush, close and rename
 * the last file.
 */
using caltatra.DevTools;
using caltatra.DevTools.DataStructures;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace caltatra.DevTools.Logging
{
    /// <summary>
    /// An instance cannot be restarted after Dispose: every public entry point checks m_dispose
    /// first, and StartThreads never recreates the threads.
    /// </summary>
    public class XmlFileLogger
    {
        #region Fields
        /// <summary>
        /// Number of errors after which to raise the <see cref="LogFailingEvent"/>
        /// </summary>
        private const int NumErrors_RaiseLogFailingEvent = 15;
        /// <summary>
        /// Object used to lock objects and pieces of code
        /// </summary>
        private readonly object lockObjectTempList = new object();
        /// <summary>
        /// Object used to lock objects and pieces of code
        /// </summary>
        private readonly object lockObjectResultList = new object();
        /// <summary>
        /// Temporary list used to read the opened elements lists, result lists, etc...
        /// </summary>
        private List<string> m_tempList = new List<string>();
        /// <summary>
        /// Thread used to write logs to a file
        /// </summary>
        private Thread m_WritingThread = null;
        /// <summary>
        /// Field with information about whether logging has been started or not
        /// </summary>
        private bool m_started = false;
        /// <summary>
        /// Dispose
        /// </summary>
        internal volatile bool m_dispose = false;
        /// <summary>
        /// File stream to the current file being filled
        /// </summary>
        private FileStream m_fileStream = null;
        /// <summary>
        /// Binary writer used to write chunks of bytes to the current file being filled
        /// </summary>
        private BinaryWriter m_fileWriter = null;
        /// <summary>
        /// Information about the current folder
        /// </summary>
        private DirectoryInfo m_currentDirectoryInfo = null;
        /// <summary>
        /// Information about whether the log file is open in a writing state
        /// </summary>
        private bool m_writeActive = false;
        /// <summary>
        /// UTC start time of log to file
        /// </summary>
        private DateTime m_fileStartTime_UTC;
        /// <summary>
        /// Established the current day
        /// </summary>
        private int m_currentDay = 0;
        /// <summary>
        /// List with the opened elements to be built
        /// </summary>
        private List<string> m_openElements = null;
        /// <summary>
        /// List with the closing elements to be built
        /// </summary>
        private List<string> m_closingElements = null;
        /// <summary>
        /// Document end string
        /// </summary>
        private string m_documentClose = null;
        /// <summary>
        /// Document start string
        /// </summary>
        private string m_documentStart = null;
        /// <summary>
        /// Current indent
        /// </summary>
        private int m_indent = 0;
        /// <summary>
        /// List with the results of the built elements
        /// </summary>
        private List<string> m_resultList;
        /// <summary>
        /// Document started
        /// </summary>
        private bool m_documentStarted = false;
        /// <summary>
        /// Thread used to copy elements from one list to the other
        /// </summary>
        private Thread m_CopyThread = null;
        /// <summary>
        /// Number of elements in the result list
        /// </summary>
        private volatile int m_resultListCount = 0;
        /// <summary>
        /// Number of elements in the temporary list
        /// </summary>
        private volatile int m_tempListCount = 0;
        /// <summary>
        /// Information about whether old opened files should be renamed while the writing stage is on idle or not
        /// </summary>
        /// <remarks>This behavior will allow changing to new directories while new opened log files are being created several time a day</remarks>
        public volatile bool RenameOldFilesWhileIdle = true;
        #endregion

        #region public properties
        /// <summary>
        /// Maximum file length
        /// </summary>
        /// <remarks>
        /// 0 : no length limit, 
        /// 1-n : maximum length in bytes
        /// </remarks>
        public int File_MAXLENGTH = 0;
        /// <summary>
        /// Maximum folder size
        /// </summary>
        /// <remarks>
        /// 0 : no size limit, 
        /// 1-n : maximum size in bytes
        /// </remarks>
        public int Folder_MAXSIZE = 0;
        /// <summary>
        /// Overwrite option on max size
        /// </summary>
        public bool Folder_OverwriteWhenFull = false;
        /// <summary>
        /// Maximum time duration for the file
        /// </summary>
        /// <remarks>
        /// 0 : no time limit, 
        /// TimeSpan : maximum duration in time
        /// </remarks>
        public TimeSpan FileMaxTimeDuration;
        /// <summary>
        /// Logging path
        /// </summary>
        public string LoggingPath;
        /// <summary>
        /// Thread idle time
        /// </summary>
        public int ThreadIdleTime_ms;
        /// <summary>
        /// Information about whether a new folder will be created for each day in the logging path
        /// </summary>
        public bool FolderNewEachDay;
        /// <summary>
        /// Name to the file format string
        /// </summary>
        public string FileNameStrFormat;
        /// <summary>
        /// Date time format to the file string
        /// </summary>
        public string FileDateTimeStrFormat;
        /// <summary>
        /// Information about whether the time set for the logging file is taken as UTC time or not (in which case is local time)
        /// </summary>
        public bool FileDateTimeUseUtc;
        /// <summary>
        /// The log file extension
        /// </summary>
        public string FileExtension;
        /// <summary>
        /// The name to the xml document
        /// </summary>
        public string DocumentName;
        /// <summary>
        /// General program information
        /// </summary>
        public GeneralProgramInformation GeneralInfo = null;
        /// <summary>
        /// Buffer count. Temp list count + result list count
        /// </summary>
        private int m_BufferCount
        {
            get
            {
                // Sum of the two volatile counts published by the copy and writing threads.
                // Reading it takes no lock, so it is a snapshot that may trail the lists by one
                // pass of either thread.
                return m_resultListCount + m_tempListCount;
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Event that is fired when the logger has been disposed
        /// </summary>
        public event LoggingEventHandlerDefinition.LoggerDispossedEventHandler LoggerDisposedEvent = null;
        /// <summary>
        /// Logger has become idle event (waiting phase ot it's processing cycle)
        /// </summary>
        public event LoggingEventHandlerDefinition.LoggerIdleEventHandler LoggerIdleEvent = null;
        /// <summary>
        /// Event that is raised when logging fails
        /// </summary>
        /// <remarks>
        /// Don not use logger class functions inside it's events to avoid deadlocks
        /// </remarks>
        public event LoggingEventHandlerDefinition.LogFailingEventHandler LogFailingEvent = null;
        /// <summary>
        /// Event that is raised when the logging failing has been resolved
        /// </summary>
        /// <remarks>
        /// Don not use logger class functions inside it's events to avoid deadlocks
        /// </remarks>
        public event LoggingEventHandlerDefinition.LogFailingEventHandler LogFailingResolvedEvent = null;
        /// <summary>
        /// Event that is raised when the folder information has been read
        /// </summary>
        public event LoggingEventHandlerDefinition.LoggingFolderInfoReadEventHandler LoggingFolderInfoReadEvent = null;
        /// <summary>
        /// Event raised when the logging has been closed to a file, not being written into
        /// </summary>
        public event LoggingEventHandlerDefinition.LoggingFileClosedEventHandler LoggingFileClosed;
        #endregion

        #region GeneralInformation
        /// <summary>
        /// Returns a string with the xml atributes with the current general information
        /// </summary>
        private string GeneralInfoLine
        {
            get
            {
                // Empty when GeneralInfo is null. Otherwise the result is the serialized object as
                // a single string, prefixed with one indent level deeper than the current one.
                string _result = string.Empty;

                if (this.GeneralInfo != null)
                {
                    // A StringWriter reports UTF-16, so the declaration XmlTextWriter emits
                    // carries encoding="utf-16", exactly the text the first Replace removes. The
                    // second Replace removes the namespace attributes XmlSerializer adds, which
                    // the root element from StartDocument already declares.
                    XmlSerializer _XSer = new XmlSerializer(this.GeneralInfo.GetType());
                    StringWriter _textWriter = new StringWriter();
                    XmlTextWriter _xmlWriter = new XmlTextWriter(_textWriter);

                    _XSer.Serialize(_xmlWriter, this.GeneralInfo);
                    string _temp = _textWriter.ToString();
                    _temp = _temp.Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", string.Empty);
                    _temp = _temp.Replace(" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"", string.Empty);
                    // The increment and decrement restore m_indent, so only this line is indented
                    // one level deeper and later element output is unaffected.
                    this.IncIndent();
                    _temp = this.GetIndent() + _temp;
                    this.DecIndent();
                    _result = _temp;

                }

                return _result;
            }
        }
        #endregion

        #region LoggingMethods

        #region constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="XmlFileLogger" /> class.
        /// </summary>
        public XmlFileLogger()
        {
            this.m_openElements = new List<string>();
            this.m_closingElements = new List<string>();
            this.m_resultList = new List<string>();
            // Folder and file names are appended to LoggingPath by plain concatenation, so it must
            // end with a backslash, as this default does.
            this.LoggingPath = Folder.SpecialFolders.Application + "\\log\\";
            // How long the writing thread waits in its idle branch when it has nothing to write.
            this.ThreadIdleTime_ms = 1000;
            this.File_MAXLENGTH = 0;
            this.Folder_MAXSIZE = 0;
            this.Folder_OverwriteWhenFull = false;
            // A zero duration disables the time-based rollover, because the writing thread checks
            // it only when TotalSeconds is above 0.
            this.FileMaxTimeDuration = TimeSpan.FromSeconds(0);
            this.FolderNewEachDay = false;
            // Used as string.Format(FileNameStrFormat + FileExtension, timestamp) with "_inUse"
            // appended. With these defaults a file is first named log_<timestamp>.xml_inUse and
            // becomes log_<timestamp>.xml when closed.
            this.FileNameStrFormat = "log_{0}";
            // The year comes first, so sorting file names as text, as the overwrite cleanup in
            // SetNewWriter does, orders them by creation time.
            this.FileDateTimeStrFormat = "yyyy_MM_dd__HH_mm_ss";
            this.FileDateTimeUseUtc = false;
            this.FileExtension = ".xml";
            // This constructor does not call StartDocument, so StartElement, CloseElement and
            // EndDocument are ignored until StartDocument runs.
            this.DocumentName = "NewDocument";            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlFileLogger" /> class.
        /// </summary>
        /// <param name="_path">Path of the logging</param>
        /// <param name="_fileNameStrFormat">File name string format</param>
        /// <param name="_fileExtension">File extension</param>
        /// <param name="_xmlMainTag">Main Xml atribute</param>
        public XmlFileLogger(string _path, string _fileNameStrFormat, string _fileExtension, string _xmlMainTag)
            : this()
        {
            // _path must end with a backslash, because daily folder and file names are appended to
            // it directly.
            this.LoggingPath = _path;
            this.FileNameStrFormat = _fileNameStrFormat;
            this.FileExtension = _fileExtension;
            this.DocumentName = _xmlMainTag;
            // Unlike the parameterless constructor, this opens the document immediately. The
            // writing threads still start only with StartLogging or the first AddObject or
            // AddObjects call.
            this.StartDocument(this.DocumentName);
        }
        #endregion

        #region public functions
        /// <summary>
        /// Disposes the logging
        /// </summary>
        public void Dispose()
        {
            // Only raises the flag. The writing thread then collects the queued lines, closes the
            // file with the pending closing tags, renames it and raises LoggerDisposedEvent, all
            // on its own thread; the copy thread ends on its next pass. If the threads were never
            // started, nothing is written.
            this.m_dispose = true;
        }

        /// <summary>
        /// Starts an element
        /// </summary>
        /// <param name="_elementName">Element name</param>
        public void StartElement(string _elementName)
        {
            // Ignored after Dispose or while no document is open.
            if (!this.m_dispose)
            {
                if (!this.m_documentStarted)
                {
                    return;
                }

                if ((this.m_openElements == null) || (this.m_closingElements == null))
                {
                    return;
                }

                // Start and end tags share the new indent depth. For example, in a fresh document
                // StartElement("A") then StartElement("B") queue <A> after one tab and <B> after
                // two tabs. m_closingElements then holds </B> with two tabs followed by </A> with
                // one tab.
                this.IncIndent();
                string _startingElement = this.GetIndent() + "<" + _elementName + ">";
                string _endingElement = this.GetIndent() + "</" + _elementName + ">";
                try
                {
                    // Monitor.Enter sits inside the outer try, and the inner catch swallows list
                    // errors, so Monitor.Exit is reached whenever the lock was taken.
                    Monitor.Enter(this.lockObjectTempList);

                    try
                    {
                        // The start tag goes to m_openElements so later files can repeat it, and
                        // to m_tempList so it is written now. The end tag is inserted at the front
                        // so the innermost element closes first.
                        this.m_openElements.Add(_startingElement);
                        this.m_closingElements.Insert(0, _endingElement);
                        this.m_tempList.Add(_startingElement);
                    }
                    catch
                    { }

                    Monitor.Exit(this.lockObjectTempList);
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Closes an element
        /// </summary>
        public void CloseElement()
        {
            if (!this.m_dispose)
            {
                if (!this.m_documentStarted)
                {
                    return;
                }

                // Does nothing when no element is open, so surplus calls cannot close the root;
                // only EndDocument and the file endings write the root end tag.
                if (this.m_closingElements.Count > 0)
                {
                    try
                    {
                        Monitor.Enter(this.lockObjectTempList);

                        try
                        {
                            // Takes the innermost end tag, already indented at its element's
                            // depth, then pops both stacks and steps the indent back out.
                            this.m_tempList.Add(this.m_closingElements[0]);
                            this.DecIndent();
                            this.m_closingElements.RemoveAt(0);
                            this.m_openElements.RemoveAt(this.m_openElements.Count - 1);
                        }
                        catch
                        { }

                        Monitor.Exit(this.lockObjectTempList);
                    }
                    catch
                    { }
                }
            }
        }

        /// <summary>
        /// Starts a document
        /// </summary>
        /// <param name="_rootObjectName">Root name of the element</param>
        public void StartDocument(string _rootObjectName)
        {
            // DocumentName is assigned before the checks, so it changes even when the call is then
            // ignored because the logger is disposed or a document is already open.
            this.DocumentName = _rootObjectName;
            // Under Encoding.Unicode this character becomes the UTF-16 little-endian byte order
            // mark, matching the encoding="utf-16" declaration. Encoding.GetBytes never adds a
            // preamble itself.
            char _unicode = (char)0xFEFF;
            if (!this.m_dispose)
            {
                if (this.m_documentStarted)
                {
                    return;
                }

                try
                {
                    Monitor.Enter(this.lockObjectTempList);
                    try
                    {
                        // Lines queued but not yet moved by the copy thread are discarded when a
                        // new document starts.
                        this.m_tempList.Clear();
                    }
                    catch
                    { }

                    Monitor.Exit(this.lockObjectTempList);
                }
                catch
                { }

                string _documentStart;
                // m_documentStart holds the mark, the declaration, a newline and the root start
                // tag. It is not queued: the writing thread writes it when it opens the first
                // file, and GetStartingBytes repeats it for every later file.
                _documentStart = _unicode + "<?xml version=\"1.0\" encoding=\"utf-16\"?>";
                this.m_documentStart = _documentStart + "\n";
                _documentStart = "<" + _rootObjectName + " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">";
                this.m_documentStart += _documentStart;
                // While the document stays open, GetEndingBytes appends this tag as well, so each
                // rolled file is closed with the root end tag.
                this.m_documentClose = "</" + _rootObjectName + ">";
                this.m_documentStarted = true;
            }
        }

        /// <summary>
        /// End the document
        /// </summary>
        public void EndDocument()
        {
            // Ignored after Dispose or while no document is open.
            if (!this.m_dispose)
            {
                if (!this.m_documentStarted)
                {
                    return;
                }

                try
                {
                    Monitor.Enter(this.lockObjectTempList);

                    try
                    {
                        // Queues every still-open end tag, innermost first, then the root end tag,
                        // and empties the closing stack.
                        foreach (string _elem in this.m_closingElements)
                        {
                            this.m_tempList.Add(_elem);
                        }

                        this.m_closingElements.Clear();
                        this.m_tempList.Add(this.m_documentClose);

                        // With m_documentStarted false and the closing stack empty, later file
                        // endings from GetEndingBytes add nothing, because these tags now travel
                        // in the queued data itself. A later StartDocument can then begin a new
                        // document.
                        this.m_documentStarted = false;
                    }
                    catch
                    { }

                    Monitor.Exit(this.lockObjectTempList);
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Increments the indentation
        /// </summary>
        private void IncIndent()
        {
            this.m_indent++;
        }

        /// <summary>
        /// Decrements the indentation
        /// </summary>
        private void DecIndent()
        {
            this.m_indent--;
        }

        /// <summary>
        /// Returns the current inedentation
        /// </summary>
        /// <returns>Indentation string</returns>
        private string GetIndent()
        {
            // One tab per level. At zero or below, the loop does not run and the result is empty.
            string _result = string.Empty;
            for (int _i = 0; _i < this.m_indent; _i++)
            {
                _result += "\t";
            }

            return _result;
        }

        /// <summary>
        /// Adds an object as XMl to the file that is being logged
        /// </summary>
        /// <param name="obj">Object to add to log</param>
        public void AddObject(object obj)
        {
            // After Dispose the object is dropped without being serialized.
            if (this.m_dispose)
            {
                return;
            }

            // The first object added starts the copy and writing threads.
            if (!this.m_started)
            {
                this.StartLogging();
            }

            // Serialization runs outside the lock, and its exceptions reach the caller; a null obj
            // throws at GetType. Unlike the element methods, no open document is required here.
            XmlSerializer _XmlSer = new XmlSerializer(obj.GetType());
            StringWriter _textWriter = new StringWriter();
            XmlTextWriter _xmlWriter = new XmlTextWriter(_textWriter);

            _XmlSer.Serialize(_xmlWriter, obj);
            // XmlTextWriter's default Formatting.None keeps the object on one line, so the single
            // indent prefix added below covers all of it. The Replace calls strip the declaration
            // and namespace attributes that the document and its root already carry.
            string _tmp = _textWriter.ToString();
            _tmp = _tmp.Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", string.Empty);
            _tmp = _tmp.Replace(" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"", string.Empty);

            // Checked again so that an object serialized while Dispose was running is not queued.
            if (!this.m_dispose)
            {
                try
                {
                           Monitor.Enter(this.lockObjectTempList);
                    try
                    {
                        // One level deeper than the current element; the indent is restored right
                        // after.
                        this.IncIndent();
                        this.m_tempList.Add(this.GetIndent() + _tmp);
                        this.DecIndent();
                    }
                    catch {}

                    Monitor.Exit(this.lockObjectTempList);                    
                }
                catch
                {}
            }
        }

        /// <summary>
        /// Adds an array of object as Xml to the file that is being logged as a whole
        /// </summary>
        /// <param name="_objectsToAdd">Objects to be added to log</param>
        public void AddObjects(object[] _objectsToAdd)
        {
            if (this.m_dispose)
            {
                return;
            }

            if (!this.m_started)
            {
                this.StartLogging();
            }

            XmlSerializer _XmlSer;
            List<string> _serializedObjectString = new List<string>();

            // Every object is serialized before the lock is taken. A null array or element throws
            // here, before anything from the batch is queued.
            foreach (object _eachObject in _objectsToAdd)
            {
                _XmlSer = new XmlSerializer(_eachObject.GetType());
                StringWriter _textWriter = new StringWriter();
                XmlTextWriter _xmlWriter = new XmlTextWriter(_textWriter);

                _XmlSer.Serialize(_xmlWriter, _eachObject);
                string _tmp = _textWriter.ToString();
                _tmp = _tmp.Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", string.Empty);
                _tmp = _tmp.Replace(" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"", string.Empty);

                // Empty serialization results are skipped.
                if (!string.IsNullOrEmpty(_tmp))
                {
                    _serializedObjectString.Add(_tmp);
                }
            }

            if (_serializedObjectString.Count > 0)
            {
                if (!this.m_dispose)
                {
                    try
                    {
                        // All strings go in under one hold of the lock, so lines from other
                        // threads cannot fall between objects of the same batch.
                        Monitor.Enter(this.lockObjectTempList);

                        try
                        {
                            this.IncIndent();

                            foreach (string _eachString in _serializedObjectString)
                            {
                                if (!string.IsNullOrEmpty(_eachString))
                                {
                                    this.m_tempList.Add(this.GetIndent() + _eachString);
                                }
                            }

                            this.DecIndent();
                        }
                        catch { }

                        Monitor.Exit(this.lockObjectTempList);
                    }
                    catch
                    { }
                }
            }
        }

        /// <summary>
        /// Gets the result bytes to be included
        /// </summary>
        /// <returns>Array of bytes that will be included in the log file additions</returns>
        private byte[] GetStartingBytes()
        {
            // Header for a file opened after a rollover: document start, a newline, then each open
            // start tag on its own line, encoded as UTF-16. For example, with <A> open the text is
            // the mark, declaration, newline, root tag, newline, one tab, <A> and a newline.
            string _bytesString = string.Empty;
            _bytesString += this.m_documentStart;
            _bytesString += "\n";
            foreach (string _tmpOpen in this.m_openElements)
            {
                _bytesString = _bytesString + _tmpOpen + "\n";
            }

            return Encoding.Unicode.GetBytes(_bytesString);
        }

        /// <summary>
        /// Gets the closing bytes to be included
        /// </summary>
        /// <returns>Array of bytes that will be included in the log file additions</returns>
        private byte[] GetEndingBytes()
        {
            // Null when m_resultList is empty. The writing thread calls this only after checking
            // that the list is not empty.
            if (this.m_resultList.Count <= 0)
            {
                return null;
            }
            else
            {
                var _tempListClosings = new List<string>();
                // End tags go innermost first, then the root end tag only while the document is
                // open. After EndDocument both parts are empty, so the result is an empty array
                // rather than null.
                foreach (string _tmpClose in this.m_closingElements)
                {
                    _tempListClosings.Add(_tmpClose);
                }
                if (this.m_documentStarted)
                {
                    _tempListClosings.Add(this.m_documentClose);
                }

                string _endingBytes = string.Empty;
                foreach (string _tmpClose in _tempListClosings)
                {
                    _endingBytes = _endingBytes + _tmpClose + "\n";
                }

                return Encoding.Unicode.GetBytes(_endingBytes);
            }
        }

        /// <summary>
        /// Gets the string with the result
        /// </summary>
        /// <returns>String result</returns>
        private string GetResult()
        {
            // Each queued line is followed by a newline, including the last one.
            string _result = string.Empty;
            foreach (string _tmpResult in this.m_resultList)
            {
                _result = _result + _tmpResult + "\n";
            }

            return _result;
        }

        /// <summary>
        /// Gets the result as bytes
        /// </summary>
        /// <returns>Array of bytes with the result</returns>
        private byte[] GetBytes()
        {
            // Encoding.Unicode is UTF-16 little-endian with no preamble here; the byte order mark
            // comes only from the U+FEFF character in m_documentStart.
            return Encoding.Unicode.GetBytes(this.GetResult());
        }

        /// <summary>
        /// Starts logging
        /// </summary>
        public void StartLogging()
        {
            // Starts the threads once. Later calls, and calls after Dispose, do nothing.
            if (!m_dispose && !this.m_started)
            {
                this.StartThreads();
            }
        }

        /// <summary>
        /// Sets a new Binary writer 
        /// </summary>
        /// <param name="_previousFileWritten">Informs if the previous file was written to or not</param>
        /// <returns>True - success | False - otherwise</returns>
        private bool SetNewWriter(bool _previousFileWritten)
        {
            // Closes the current file, applies the folder size limit and opens a new "_inUse"
            // file. Returns false when disposed, when the folder is full and overwriting is off,
            // or on any exception; the writing thread then waits a second and tries again.
            if (!this.m_dispose)
            {
                try
                {
                    try
                    {
                        if (this.m_fileWriter != null)
                        {
                            // BinaryWriter.Close also closes the FileStream beneath it, so the
                            // file is complete on disk before RenameCurrentFile moves it.
                            this.m_fileWriter.Close();
                        }
                    }
                    catch
                    { }

                    // close and rename the current file
                    this.RenameCurrentFile(_previousFileWritten);

                    if (!Folder.Exists(this.LoggingPath))
                    {
                        Folder.Create(this.LoggingPath);
                    }

                    // The size limit is checked only here, when a file is opened, so the folder
                    // can grow past Folder_MAXSIZE by the contents of the file being written.
                    if ((this.Folder_MAXSIZE > 0) && (Folder.GetDirectorySize(this.LoggingPath) >= this.Folder_MAXSIZE))
                    {
                        if (this.Folder_OverwriteWhenFull)
                        {
                            // Deletes one file per pass. The loop ends when the folder size is at
                            // or below the limit, or when m_dispose is set.
                            while (Folder.GetDirectorySize(this.LoggingPath) > this.Folder_MAXSIZE)
                            {
                                if (this.m_dispose)
                                {
                                    return false;
                                }

                                List<string> _fileName = new List<string>();
                                if (this.FolderNewEachDay)
                                {
                                    // Daily folders are named yyyy_MM_dd, so the first name after
                                    // sorting is the oldest day. Its first file by name is
                                    // deleted, or the whole folder is deleted when it holds no
                                    // files matching the extension.
                                    List<string> _folderNames = Folder.GetDirectoryNames(this.LoggingPath);
                                    _folderNames.Sort();
                                    if (_folderNames.Count > 0)
                                    {
                                        string _nameOfDirectory = _folderNames[0];
                                        _fileName.AddRange(File.GetFileNames(this.LoggingPath + _nameOfDirectory, "*" + this.FileExtension, false));
                                        _fileName.Sort();
                                        if (_fileName.Count > 0)
                                        {
                                            System.IO.File.Delete(this.LoggingPath + _nameOfDirectory + "\\" + _fileName[0]);
                                        }
                                        else
                                        {
                                            System.IO.Directory.Delete((this.LoggingPath + _nameOfDirectory), true);
                                        }
                                    }
                                    else
                                    {
                                        // When no daily folder exists, the first file of the root
                                        // by name is deleted, whatever its extension.
                                        _fileName.AddRange(File.GetFileNames(this.LoggingPath, "*.*", false));
                                        _fileName.Sort();
                                        if (_fileName.Count > 0)
                                        {
                                            System.IO.File.Delete(this.LoggingPath + _fileName[0]);
                                        }
                                    }
                                }
                                else
                                {
                                    // The first file by name goes first, which follows creation
                                    // order when FileDateTimeStrFormat sorts like the default.
                                    _fileName.AddRange(File.GetFileNames(this.LoggingPath, "*" + this.FileExtension, false));
                                    _fileName.Sort();
                                    if (_fileName.Count > 0)
                                    {
                                        System.IO.File.Delete(this.LoggingPath + _fileName[0]);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The folder is full and overwriting is off, so no new file is opened.
                            // The writing thread keeps retrying and counting failures.
                            return false;
                        }
                    }

                    // This time sets m_currentDay and names the daily folder. m_currentDay is only
                    // a day of the month, which the writing thread compares to detect a day
                    // change.
                    DateTime _now = DateTime.Now;
                    if (this.FileDateTimeUseUtc)
                    {
                        _now = DateTime.UtcNow;
                    }

                    this.m_currentDay = _now.Day;
                    string _tmpfilename;
                    if (this.FolderNewEachDay)
                    {
                        // Creates one subfolder per day, named yyyy_MM_dd, under LoggingPath.
                        string _currentPath = this.LoggingPath + string.Format("{0}\\", _now.ToString("yyyy_MM_dd"));

                        if (!Folder.Exists(_currentPath))
                        {
                            Folder.Create(_currentPath);
                        }

                        // The "_inUse" suffix marks the file as still being written until
                        // RenameCurrentFile or the idle rename strips it.
                        _tmpfilename = _currentPath + string.Format(this.FileNameStrFormat + this.FileExtension, _now.ToString(this.FileDateTimeStrFormat)) + "_inUse";
                        // m_currentDirectoryInfo feeds LoggingFolderInfoReadEvent and the idle
                        // rename of leftover "_inUse" files.
                        this.m_currentDirectoryInfo = new DirectoryInfo(_currentPath);
                    }
                    else
                    {
                        _tmpfilename = this.LoggingPath + string.Format(this.FileNameStrFormat + this.FileExtension, DateTime.Now.ToString(this.FileDateTimeStrFormat)) + "_inUse";
                        this.m_currentDirectoryInfo = new DirectoryInfo(this.LoggingPath);
                    }

                    try
                    {
                        // FileMode.Create truncates any existing file with the same name.
                        this.m_fileStream = new FileStream(_tmpfilename, FileMode.Create);
                    }
                    catch (System.Exception)
                    {
                        // If the open fails, any file left under that name is deleted and false is
                        // returned.
                        if (File.Exists(_tmpfilename))
                        {
                            System.IO.File.Delete(_tmpfilename);
                        }

                        return false;
                    }

                    this.m_fileWriter = new BinaryWriter(this.m_fileStream);
                    return true;
                }
                catch (System.Exception)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Renames the current file to the proper one
        /// </summary>
        /// <param name="_previousFileWritten">Information about whether the previous file was written to or not</param>
        private void RenameCurrentFile(bool _previousFileWritten)
        {
            // Does nothing before the first file has been opened.
            if (this.m_fileStream != null)
            {
                try
                {
                    if (_previousFileWritten)
                    {
                        string _prevfilename = this.m_fileStream.Name;
                        // Cuts everything from the last "_inUse" onward. A file that no longer
                        // exists is skipped without raising LoggingFileClosed.
                        string _newfilename = _prevfilename.Substring(0, _prevfilename.LastIndexOf("_inUse"));
                        if (!File.Exists(_prevfilename))
                        {
                            return;
                        }

                        System.IO.File.Move(_prevfilename, _newfilename);
                        // Handler exceptions are swallowed, so a throwing subscriber cannot break
                        // the rollover.
                        if (this.LoggingFileClosed != null)
                        {
                            try { LoggingFileClosed.Invoke(this, _newfilename); }
                            catch { }
                        }
                        return;
                    }
                    else
                    {
                        // A file whose header write never succeeded is deleted instead of kept.
                        if (File.Exists(this.m_fileStream.Name))
                        {
                            System.IO.File.Delete(this.m_fileStream.Name);
                        }
                    }
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Starts the logger threads
        /// </summary>
        /// <returns>True - success | False - otherwise</returns>
        private bool StartThreads()
        {
            if (!this.m_dispose)
            {
                // A second call returns false because the writing thread already exists. The
                // threads are never recreated, even after Dispose.
                if (this.m_WritingThread != null)
                {
                    return false;
                }

                try
                {
                    // These are foreground threads, the default for new Thread, so the process
                    // keeps running until Dispose lets both loops end.
                    this.m_WritingThread = new Thread(new ThreadStart(() => { this.Thread_SaveFileLogging(); }));
                    this.m_WritingThread.Priority = ThreadPriority.Normal;
                    this.m_WritingThread.Name = "XmlFileLoggingThread";
                    this.m_WritingThread.Start();

                    this.m_CopyThread = new Thread(new ThreadStart(() => { this.Thread_CopyLists(); }));
                    this.m_CopyThread.Priority = ThreadPriority.Normal;
                    this.m_CopyThread.Name = "XmlCopyListsThread";
                    this.m_CopyThread.Start();
                    // m_started is set only after both threads have started; StartLogging,
                    // AddObject and AddObjects check it.
                    this.m_started = true;
                }
                catch
                {
                    return false;
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Thread method to write the results of the built list of xml to the result list in a sequencial and thread safe way
        /// </summary>
        private void Thread_CopyLists()
        {
            // Moves queued lines from m_tempList to m_resultList until m_dispose is set. Both
            // locks are taken with TryEnter, the temp list first and then the result list, the
            // same order the writing thread uses at shutdown. When either lock is busy, the pass
            // is skipped rather than blocking callers or the writer.
            bool _dispose = false;
            bool _jobDone = false;
            while (!_dispose)
            {
                if (m_dispose)
                {
                    _dispose = true;
                    break;
                }
                _jobDone = false;
                try
                {
                    if (Monitor.TryEnter(lockObjectTempList))
                    {
                        try
                        {
                            if (this.m_tempList.Count > 0)
                            {
                                if (Monitor.TryEnter(this.lockObjectResultList))
                                {
                                    try
                                    {
                                        // The whole batch moves at once, so lines keep their order
                                        // and the writer never sees only part of a caller's
                                        // update.
                                        this.m_resultList.AddRange(this.m_tempList);
                                        this.m_resultListCount = this.m_resultList.Count;
                                        this.m_tempList.Clear();
                                        this.m_tempList.TrimExcess();
                                        _jobDone = true;
                                    }
                                    catch
                                    { }

                                    Monitor.Exit(this.lockObjectResultList);
                                }
                            }

                            // Updated even when nothing moved, so m_BufferCount stays current.
                            this.m_tempListCount = this.m_tempList.Count;
                        }
                        catch
                        { }

                        Monitor.Exit(lockObjectTempList);

                        // After a move, the thread waits 400 ms plus the trailing 100 ms, about
                        // half a second; otherwise about 200 ms. When the temp lock was busy, it
                        // waits only the trailing 100 ms.
                        if (_jobDone)
                        {
                            Thread.Sleep(400);
                        }
                        else
                        {
                            Thread.Sleep(100);
                        }
                    }
                }
                catch
                { }

                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Thread responsible to write newly added xml data to files in the logging path
        /// </summary>
        private void Thread_SaveFileLogging()
        {
            DateTime _lastWriteCompleted;
            // _data holds UTF-16 bytes taken from m_resultList but not yet written. It persists
            // across passes and rollovers.
            List<byte> _data = new List<byte>();
            // At most this many bytes are written per pass. For example, 10000 pending bytes go
            // out as 4096, 4096 and 1808 over three passes.
            int _transferredBytes = 4096;
            // _ending and _starting are snapshots taken at each drain of m_resultList: the closing
            // tags that finish the current file and the header that opens the next one.
            byte[] _ending = null;
            byte[] _starting = null;
            bool _setNewWriter = false;
            bool _previousFileWritten = false;
            int _loggingAttemptCount = 0;
            // A write is retried until it succeeds or fails 11 times, since the attempt count must
            // exceed 10 to stop.
            int _loggingMaxNumberOfAttempts = 10;
            // Counts failed file opens and failed chunk writes; a successful chunk write resets
            // it.
            int _consecutiveExceptionsCnt = 0;
            bool _logFailing = false;
            this.m_fileStartTime_UTC = DateTime.UtcNow;
            this.m_currentDay = DateTime.Now.Day;
            // Before the first file, the open start tags are already in the queued data, so the
            // first header is only m_documentStart.
            bool _firstTime = true;
            bool _dispose = false;

            while (!_dispose)
            {
                #region LogFailingControl
                // Once more than 15 consecutive failures have accumulated, LogFailingEvent is
                // raised on every pass until a chunk write succeeds. _logFailing makes that
                // success raise LogFailingResolvedEvent once.
                if (_consecutiveExceptionsCnt > NumErrors_RaiseLogFailingEvent)
                {
                    try
                    {
                        if (this.LogFailingEvent != null)
                        {
                            this.LogFailingEvent(this);
                        }
                    }
                    catch
                    { }

                    if (!_logFailing)
                    {
                        _logFailing = true;
                    }
                }
                #endregion

                if (_setNewWriter)
                {
                    // add bytes to write
                    if (!_firstTime)
                    {
                        // On a rollover after the first file, the pending data and the closing
                        // tags go to the old file before it is replaced.
                        if (_ending != null)
                        {
                            _data.AddRange(_ending);
                        }

                        _loggingAttemptCount = 0;
                        bool _positionWritten = false;
                        if (_data.Count > 0)
                        {
                            // Each failure waits 500 ms, so a failing file can hold the thread for
                            // about 5.5 s. The bytes are cleared afterwards whether or not they
                            // were written.
                            while (!_positionWritten)
                            {
                                if (this.m_fileWriter == null)
                                {
                                    break;
                                }

                                try
                                {
                                    this.m_fileWriter.Write(_data.ToArray());
                                    this.m_fileWriter.Flush();
                                    _positionWritten = true;
                                }
                                catch (System.Exception)
                                {
                                    _loggingAttemptCount++;
                                    Thread.Sleep(500);
                                    if (_loggingAttemptCount > _loggingMaxNumberOfAttempts)
                                    {
                                        break;
                                    }
                                }
                            }

                            _data.Clear();
                            _data.TrimExcess();
                        }
                    }

                    // Disposal is checked before a new file is opened, so shutdown does not create
                    // one; the code after the loop finishes the old file.
                    if (this.m_dispose)
                    {
                        _dispose = true;
                        break;
                    }

                    // A failed open leaves _setNewWriter set, so the next pass retries after this
                    // one-second wait and counts another failure.
                    this.m_writeActive = this.SetNewWriter(_previousFileWritten);
                    if (!this.m_writeActive)
                    {
                        Thread.Sleep(1000);
                        _consecutiveExceptionsCnt++;
                    }
                    else
                    {
                        // The duration limit counts from the moment the new file was opened.
                        this.m_fileStartTime_UTC = DateTime.UtcNow;
                        Thread.Sleep(100);
                        // Reset so that RenameCurrentFile later deletes this file if even the
                        // header cannot be written.
                        _previousFileWritten = false;

                        // _starting stays null until m_resultList has been drained once, so a file
                        // opened before any data arrived gets no header.
                        if (_starting != null)
                        {
                            _loggingAttemptCount = 0;
                            bool _positionWritten = false;
                            while (!_positionWritten)
                            {
                                if (this.m_fileWriter == null)
                                {
                                    break;
                                }

                                try
                                {
                                    // The first file gets only m_documentStart, because its open
                                    // start tags are already in _data. Later files repeat the
                                    // document start and open elements through _starting.
                                    this.m_fileWriter.Write(_firstTime ? Encoding.Unicode.GetBytes(this.m_documentStart + "\n") : _starting);
                                    this.m_fileWriter.Flush();
                                    _positionWritten = true;
                                    _previousFileWritten = true;
                                }
                                catch (System.Exception)
                                {
                                    _loggingAttemptCount++;
                                    Thread.Sleep(500);
                                    if (_loggingAttemptCount > _loggingMaxNumberOfAttempts)
                                    {
                                        break;
                                    }
                                }
                            }
                        }

                        if (_firstTime)
                        {
                            _firstTime = false;
                        }

                        _setNewWriter = false;
                    }
                }
                else
                {
                    // Only the day of the month is compared with m_currentDay, using UTC or local
                    // time as SetNewWriter does.
                    if (this.FolderNewEachDay)
                    {
                        DateTime _nowTime = DateTime.Now;
                        if (this.FileDateTimeUseUtc)
                        {
                            _nowTime = DateTime.UtcNow;
                        }

                        if (this.m_currentDay != _nowTime.Day)
                        {
                            _setNewWriter = true;
                            continue;
                        }
                    }

                    // No open file but data pending: schedule opening one. This is how the first
                    // file is created, only once data exists.
                    if (!this.m_writeActive && !this.m_dispose && _data.Count > 0)
                    {
                        _setNewWriter = true;
                        Thread.Sleep(500);
                    }
                    else if (this.FileMaxTimeDuration.TotalSeconds > 0 && ((DateTime.UtcNow - this.m_fileStartTime_UTC) > this.FileMaxTimeDuration))
                    {
                        // Time rollover, measured from the UTC open time. It fires even when no
                        // new data is pending.
                        _setNewWriter = true;
                    }
                    else
                    {
                        try
                        {
                            // Only the result lock is taken, so callers holding the temp lock are
                            // never blocked by the writer.
                            Monitor.Enter(this.lockObjectResultList);
                            try
                            {
                                if (this.m_resultList.Count > 0)
                                {
                                    try
                                    {
                                        // Drains all moved lines into _data and refreshes both
                                        // snapshots within the same hold of the lock.
                                        _data.AddRange(this.GetBytes());
                                        _ending = this.GetEndingBytes();
                                        _starting = this.GetStartingBytes();
                                        this.m_resultList.Clear();
                                        _data.TrimExcess();
                                        this.m_resultList.TrimExcess();
                                        this.m_resultListCount = this.m_resultList.Count;

                                    }
                                    catch { }
                                }
                            }
                            catch { }
                            Monitor.Exit(this.lockObjectResultList);
                        }
                        catch { }

                        // Dispose ends the loop here; the code after the loop does the remaining
                        // work.
                        if (this.m_dispose)
                        {
                            _dispose = true;
                            break;
                        }

                        // Log info about about the current directory
                        if (this.m_currentDirectoryInfo != null)
                        {
                            try
                            {
                                // Folder statistics are read and reported on every pass that
                                // reaches here, including every chunk write. A NaN free percentage
                                // is reported as -1.
                                double _freePercentage = Folder.GetDirectoryFreePercentage(this.m_currentDirectoryInfo.FullName);
                                if (double.IsNaN(_freePercentage))
                                {
                                    _freePercentage = -1;
                                }

                                if (this.LoggingFolderInfoReadEvent != null)
                                {
                                    LoggingFolderInfo _folderInfo = new LoggingFolderInfo();
                                    _folderInfo.DirectoryObject = this.m_currentDirectoryInfo;
                                    _folderInfo.Path = this.m_currentDirectoryInfo.FullName;
                                    // Bytes become MB by dividing by 1024 twice and rounding; for
                                    // example, 5368709120 bytes gives 5120.
                                    _folderInfo.Capacity_MB = Math.Round(Folder.GetDirectoryCapacity(this.m_currentDirectoryInfo.FullName) / 1024.0 / 1024.0);
                                    _folderInfo.Free_MB = Math.Round(Folder.GetDirectoryFreeSpace(this.m_currentDirectoryInfo.FullName) / 1024.0 / 1024.0);
                                    _folderInfo.Free_Percentage = Math.Round(_freePercentage, 1);
                                    this.LoggingFolderInfoReadEvent(this, _folderInfo);
                                }
                            }
                            catch
                            { }
                        }
                        else
                        {
                            try
                            {
                                if (this.LoggingFolderInfoReadEvent != null)
                                {
                                    // Before any file has been opened, the event still fires, with
                                    // null information.
                                    this.LoggingFolderInfoReadEvent(this, null);
                                }
                            }
                            catch
                            { }
                        }

                        // Writes one chunk per pass. An exception here counts a failure and forces
                        // a rollover.
                        if (this.m_writeActive && _data.Count > 0)
                        {
                            try
                            {
                                if (_data.Count > _transferredBytes)
                                {
                                    this.m_fileWriter.Write(_data.GetRange(0, _transferredBytes).ToArray());
                                    this.m_fileWriter.Flush();
                                    _data.RemoveRange(0, _transferredBytes);
                                }
                                else
                                {
                                    this.m_fileWriter.Write(_data.ToArray());
                                    this.m_fileWriter.Flush();
                                    _data.Clear();
                                }

                                if (!_previousFileWritten)
                                {
                                    _previousFileWritten = true;
                                }

                                // A successful write resets the failure count and, if failure had
                                // been reported, raises LogFailingResolvedEvent once.
                                _consecutiveExceptionsCnt = 0;
                                if (_logFailing)
                                {
                                    try
                                    {
                                        if (this.LogFailingResolvedEvent != null)
                                        {
                                            this.LogFailingResolvedEvent(this);
                                        }
                                    }
                                    catch
                                    { }

                                    _logFailing = false;
                                }

                                _data.TrimExcess();
                                // The size is checked after the write, so a file can pass
                                // File_MAXLENGTH by part of a chunk before its closing tags are
                                // added. continue skips the 20 ms sleep.
                                if ((this.File_MAXLENGTH > 0) && (this.m_fileStream.Length > this.File_MAXLENGTH))
                                {
                                    _setNewWriter = true;
                                    continue;
                                }

                                Thread.Sleep(20);
                            }
                            catch
                            {
                                // A write error counts toward LogFailingEvent and triggers a
                                // rollover, which first retries writing the pending data to the
                                // old file.
                                _consecutiveExceptionsCnt++;
                                if (!m_dispose)
                                {
                                    _setNewWriter = true;
                                }
                            }
                        }
                        else
                        {
                            // Idle branch, reached when no file is open or nothing is pending.
                            // LoggerIdleEvent fires, then the thread waits ThreadIdleTime_ms and
                            // leaves early on Dispose.
                            _lastWriteCompleted = DateTime.Now;
                            try
                            {
                                if (this.LoggerIdleEvent != null)
                                {
                                    this.LoggerIdleEvent(this);
                                }
                            }
                            catch
                            { }

                            // The buffer is trimmed only when its capacity has grown above 1000
                            // bytes.
                            if (_data.Capacity > 1000)
                            {
                                _data.TrimExcess();
                            }

                            if (!this.m_dispose)
                            {
                                bool _hasBeenDone = false;
                                while ((DateTime.Now - _lastWriteCompleted).TotalMilliseconds < this.ThreadIdleTime_ms)
                                {
                                    // Once per idle period, every other "_inUse" file in the
                                    // current directory, such as one whose earlier rename failed,
                                    // is renamed and reported through LoggingFileClosed. The file
                                    // still being written is skipped by comparing it with the
                                    // stream's name.
                                    if (this.RenameOldFilesWhileIdle)
                                    {
                                        try
                                        {
                                            if (!_hasBeenDone)
                                            {
                                                if (this.m_currentDirectoryInfo != null)
                                                {
                                                    string _mainDirectoryFullname = this.m_currentDirectoryInfo.FullName;
                                                    if (!_mainDirectoryFullname.EndsWith("\\"))
                                                    {
                                                        _mainDirectoryFullname += "\\";
                                                    }

                                                    List<string> _filesNamesInUse = File.GetFileNames(_mainDirectoryFullname, this.FileExtension + "_inUse", false);
                                                    if ((_filesNamesInUse != null) && (_filesNamesInUse.Count > 0))
                                                    {
                                                        foreach (string _eachFile in _filesNamesInUse)
                                                        {
                                                            if (this.m_fileStream == null || string.IsNullOrEmpty(this.m_fileStream.Name) || !this.m_fileStream.Name.EndsWith(_eachFile))
                                                            {
                                                                try
                                                                {
                                                                    System.IO.File.Move(_mainDirectoryFullname + _eachFile, (_mainDirectoryFullname + _eachFile).Substring(0, (_mainDirectoryFullname + _eachFile).LastIndexOf("_inUse")));
                                                                    if (this.LoggingFileClosed != null)
                                                                    {
                                                                        this.LoggingFileClosed(this, (_mainDirectoryFullname + _eachFile).Substring(0, (_mainDirectoryFullname + _eachFile).LastIndexOf("_inUse")));
                                                                    }
                                                                }
                                                                catch { }
                                                            }
                                                        }
                                                    }
                                                }

                                                _hasBeenDone = true;
                                            }
                                        }
                                        catch
                                        { }
                                    }


                                    // Sleeps 100 ms while 500 ms or more remain, and 10 ms after
                                    // that. With the default 1000 ms, that is about five 100 ms
                                    // sleeps, then 10 ms sleeps for the last half second.
                                    if (this.ThreadIdleTime_ms - (DateTime.Now - _lastWriteCompleted).TotalMilliseconds >= 500)
                                    {
                                        Thread.Sleep(100);
                                    }
                                    else
                                    {
                                        Thread.Sleep(10);
                                    }

                                    if (this.m_dispose)
                                    {
                                        break;
                                    }
                                }

                                if (_transferredBytes > 4096)
                                {
                                    _transferredBytes = 4096;
                                }
                            }
                        }
                    }
                }
            }

            // Shutdown: everything still queued is collected, including lines the stopped copy
            // thread never moved. Both locks are taken in the temp-then-result order the copy
            // thread uses.
            if (this.m_fileWriter != null)
            {
                if (m_writeActive)
                {
                    _loggingAttemptCount = 0;
                    bool _positionWritten = false;
                    lock (this.lockObjectTempList)
                    {
                        lock (this.lockObjectResultList)
                        {
                            this.m_resultList.AddRange(this.m_tempList);
                            this.m_tempList.Clear();
                            if (this.m_resultList.Count > 0)
                            {
                                _data.AddRange(this.GetBytes());
                                _ending = this.GetEndingBytes();
                                this.m_resultList.Clear();
                            }
                        }
                    }
                    // If nothing new arrived, the closing tags captured at the last drain are
                    // used; they are not yet in the file, because closing tags are written only at
                    // a rollover or here.
                    if (_ending != null)
                    {
                        _data.AddRange(_ending);
                    }

                    // Up to 11 attempts with no wait between them; data that still fails to write
                    // is dropped.
                    while (!_positionWritten)
                    {
                        try
                        {
                            this.m_fileWriter.Write(_data.ToArray());
                            this.m_fileWriter.Flush();
                            _positionWritten = true;
                            _previousFileWritten = true;
                        }
                        catch
                        {
                            _loggingAttemptCount++;
                            if (_loggingAttemptCount > _loggingMaxNumberOfAttempts)
                            {
                                break;
                            }
                        }
                    }
                }
                try
                {
                    this.m_fileWriter.Close();
                }
                catch
                { }

                // Strips "_inUse", or deletes the file if nothing was ever written to it.
                this.RenameCurrentFile(_previousFileWritten);
            }

            try
            {
                // Raised last, after the final file is closed and renamed, and also when no file
                // was ever opened.
                if (this.LoggerDisposedEvent != null)
                {
                    this.LoggerDisposedEvent(this);
                }
            }
            catch
            { }

            return;
        }
        #endregion
        
        #endregion
    }
}
