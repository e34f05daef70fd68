using System;

namespace TELIDProtocol
{
    /// <summary>
    /// Event payload that carries progress in percent. The value is stored as given, without a
    /// range check.
    /// </summary>
    public class ProgressEventArgs : System.EventArgs
    {
        /// <summary>
        /// Allows Setting, Getting the Progress in Percent
        /// </summary>
        public int Progress;

        /// <summary>
        /// Creates the ProgressEventObject and sets Progress Percent
        /// </summary>
        /// <param name="_progress"></param>
        public ProgressEventArgs(int _progress)
        {
            this.Progress = _progress;
        }
    }
}
