namespace caltatra.DevTools.Communication.InterfaceControl.CommandInfo
{
    /// <summary>
    /// Command Wait Time specifier
    /// </summary>
    public abstract class BaseWait
    {
    }

    /// <summary>
    /// Command Wait Time specified by Token in Answer
    /// </summary>
    public class Compare
    {
        /// <summary>
        /// Byte array to compare with Answer of Device.
        /// </summary>
        public byte[] ToCompare;
        /// <summary>
        /// Beginning of command answer (non used parts) BEFORE interpretation of answer may take place.
        /// </summary>
        public int AnswerPointer;

        /// <summary>
        /// Constructor for Command Wait Time specified by Token in Answer
        /// </summary>
        /// <param name="_toCompare">Byte array to compare with Answer of Device.</param>
        /// <param name="_pointer">Beginning of command answer (non used parts) BEFORE interpretation of answer may take place.</param>
        public Compare(byte[] _toCompare, int _pointer)
        {
            // Only the array reference is stored, so later changes to the caller's array also
            // change what the device answer is compared with.
            ToCompare = _toCompare;
            AnswerPointer = _pointer;
        }
        /// <summary>
        /// Constructor for Command Wait Time specified by Token in Answer
        /// </summary>
        /// <param name="_toCompare">Byte array to compare with Answer of Device.</param>
        public Compare(byte[] _toCompare) : this(_toCompare, 0) { }
    }

    /// <summary>
    /// Defines Error Handling for Command
    /// </summary>
    public class ErrorHandling
    {
        /// <summary>
        /// Operation is cancelled on Error
        /// </summary>
        public bool CancelOnRepeatedErrors;

        /// <summary>
        /// Operation continues with next command on Success
        /// </summary>
        public bool NextOnSuccess;

        /// <summary>
        /// Operation continues with next command on Failure
        /// </summary>
        public bool NextOnFail;

        /// <summary>
        /// Constructor for Error Handling Definition
        /// </summary>
        /// <param name="_cancelOnError">Operation is cancelled on Error</param>
        /// <param name="_nextOK">Operation continues with next command on Success</param>
        /// <param name="_nextFail">Operation continues with next command on Failure</param>
        public ErrorHandling(bool _cancelOnError, bool _nextOK, bool _nextFail)
        {
            // The shorter constructors fill the missing flags as cancel = true, next on success =
            // true and next on failure = false.
            CancelOnRepeatedErrors = _cancelOnError;

            NextOnSuccess = _nextOK;

            NextOnFail = _nextFail;
        }

        /// <summary>
        /// Constructor for Error Handling Definition
        /// </summary>
        /// <param name="_nextOK">Operation continues with next command on Success</param>
        /// <param name="_nextFail">Operation continues with next command on Failure</param>
        public ErrorHandling(bool _nextOK, bool _nextFail) : this(true, _nextOK, _nextFail) { }

        /// <summary>
        /// Constructor for Error Handling Definition
        /// </summary>
        /// <param name="_cancelOnError">Operation is cancelled on Error</param>
        public ErrorHandling(bool _cancelOnError) : this(_cancelOnError, true, false) { }

        /// <summary>
        /// Constructor for Error Handling Definition
        /// </summary>
        public ErrorHandling() : this(true, true, false) { }
    }

    /// <summary>
    /// Command Wait Time specified by fixed value
    /// </summary>
    public class FixedWaitTime : BaseWait
    {
        /// <summary>
        /// 0x0064 is 100 ms; the only constructor assigns over it, since field initializers run
        /// before the constructor body.
        /// </summary>
        public int Value = 0x0064;

        /// <summary>
        /// Constructor for Command Wait Time specified by fixed value
        /// </summary>
        /// <param name="_value">Fixed value in ms</param>
        public FixedWaitTime(int _value)
        {
            Value = _value;
        }
    }
    /// <summary>
    /// Command Wait Time specified by maximum listening time
    /// </summary>
    public class MaxWaitTime : BaseWait
    {
        /// <summary>
        /// 0x01F4 is 500 ms and is likewise replaced by _value in the constructor.
        /// </summary>
        public int Value = 0x01F4;
        /// <summary>
        /// Constructor for Command Wait Time specified by maximum listening time
        /// </summary>
        /// <param name="_value">Maximum listening time specified in ms</param>
        public MaxWaitTime(int _value)
        {
            Value = _value;
        }
    }

    /// <summary>
    /// Command Wait Time specified by range (min/max)
    /// </summary>
    public class MinMaxWaitTime : BaseWait
    {
        /// <summary>
        /// Initial range is 100 to 500 ms (0x0064, 0x01F4); the constructor overwrites both.
        /// </summary>
        public int MinValue = 0x0064;
        public int MaxValue = 0x01F4;
        /// <summary>
        /// Constructor for  Command Wait Time specified by range (min/max)
        /// </summary>
        /// <param name="_minValue">Minimum value in ms</param>
        /// <param name="_maxValue">Maximum value in ms</param>
        public MinMaxWaitTime(int _minValue, int _maxValue)
        {
            // Stored as given, in ms, with no clamping and no swap when _minValue is above
            // _maxValue.
            MinValue = _minValue;
            MaxValue = _maxValue;
        }
    }
}
