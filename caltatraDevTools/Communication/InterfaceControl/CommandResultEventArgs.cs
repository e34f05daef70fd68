namespace caltatra.DevTools.Communication.InterfaceControl {
  using System;
  using System.Collections.Generic;
  using System.Linq;

  /// <summary>
  /// Class that holds a command result which is calculated with the answer parser
  /// </summary>
  public class CommandResultEventArgs : EventArgs {
    public int index;
    public string OperationName;
    public int Result;
    public string ResultText;
    public List<byte> Data;
    public byte[] RawAnswer;
    public bool CompareOK;
    public TimeSpan ReceiveTime;

    /// <summary>
    /// Initializes a new instance of the <see cref="CommandResultEventArgs"/> class.
    /// </summary>
    /// <param name="_index">On multi cards commands, the number of the card is set here.</param>
    /// <param name="_operation">The Operation name.</param>
    /// <param name="_result">The card result.</param>
    /// <param name="_resulttext">The card result as text.</param>
    /// <param name="_data">The answer data.</param>
    /// <param name="_rawAnswer">The raw answer.</param>
    /// <param name="_resultCompare">On verify commands, this value should be true.</param>
    /// <param name="_receiveTime">The receive time. From the moment, when the receipt timeout timer is started until an answer is received.</param>
    public CommandResultEventArgs(int _index, string _operation, int _result, string _resulttext, byte[] _data, byte[] _rawAnswer, bool _resultCompare, TimeSpan _receiveTime) {
      index = _index;
      OperationName = _operation;
      Result = _result;
      ResultText = _resulttext;

      // Data is a copy of _data, so later changes to the caller's array do not show here. A null
      // _data leaves Data null rather than empty, so readers must check for null.
      if (_data != null) {
        Data = new List<byte>();
        Data.AddRange(_data);
      }

      // RawAnswer keeps the caller's array reference, not a copy.
      RawAnswer = _rawAnswer;
      CompareOK = _resultCompare;
      ReceiveTime = _receiveTime;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CommandResultEventArgs"/> class.
    /// </summary>
    /// <param name="_index">On multi cards commands, the number of the card is set here.</param>
    /// <param name="_operation">The Operation name.</param>
    /// <param name="_result">The card result.</param>
    /// <param name="_data">The answer data.</param>
    /// <param name="_rawAnswer">The raw answer.</param>
    /// <param name="compareSuccessful">On verify commands, this value should be true.</param>
    /// <param name="_receiveTime">The receive time. From the moment, when the receipt timeout timer is started until an answer is received.</param>
    public CommandResultEventArgs(int _index, string _operation, int _result, byte[] _data, byte[] _rawAnswer, bool compareSuccessful, TimeSpan _receiveTime) 
      : this(_index, _operation, _result, "", _data, _rawAnswer, compareSuccessful, _receiveTime) {
    
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CommandResultEventArgs"/> class, without all parameters.
    /// </summary>
    /// <param name="_index">On multi cards commands, the number of the card is set here.</param>
    /// <param name="_operation">The Operation name.</param>
    /// <param name="_result">The card result.</param>
    /// <param name="_receiveTime">The receive time. From the moment, when the receipt timeout timer is started until an answer is received.</param>
    public CommandResultEventArgs(int _index, string _operation, int _result, TimeSpan _receiveTime)
      : this(_index, _operation, _result, "", null, null, false, _receiveTime) {

    }


    /// <summary>
    /// Converts to string.
    /// </summary>
    /// <returns>String representation of the CommandResultEventArgs.</returns>
    public override string ToString() {
      string s = "";
      s += string.Format("index: {0}\n", index);
      s += string.Format("OperationName: {0}\n", OperationName);
      // X2 prints at least two hex digits, for example 10 becomes "0A". A negative value prints as
      // eight digits.
      s += string.Format("Result: {0:X2}\n", Result);
      s += string.Format("ResultText: {0}\n", ResultText);
      if (Data != null) {
        s += string.Format("Data: {0}\n", caltatra.DevTools.Converter.HEXString.FromByteArray(Data.ToArray<byte>(), " "));
      }
      s += string.Format("CompareOK: {0}\n", CompareOK);
      s += string.Format("ReceiveTime: {0}\n", ReceiveTime);

      return s;
    }

  }
}
