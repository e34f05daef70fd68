/*
 * Event data carrying one string that names the current operation, passed to progress event
 * handlers.
 */
using System;

namespace TELIDReport.PDF
{
    public class PDFProgressEventArgs : EventArgs
    {
        public string CurrentOperation;
        
        public PDFProgressEventArgs(string _currentName)
        {
            CurrentOperation = _currentName;
        }
    }
}
