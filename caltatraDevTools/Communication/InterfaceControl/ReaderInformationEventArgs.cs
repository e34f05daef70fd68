namespace caltatra.DevTools.Communication.InterfaceControl {
  using System;

  /// <summary>
  /// Class that holds ReaderInformation - Status / ReaderID / Hardware/Software configuration.
  /// This class is returned with the event once a ReaderInformation command / event appears.
  /// </summary>
  public class ReaderInformationEventArgs : EventArgs {
    public ReaderState readerState;

    //ReaderInfo - cmd 0x50
    public int readerIDAsInteger;
    /// <summary>
    /// Holds three bytes when parsed from a raw answer, even for a 2-byte ID, and is null when only
    /// the state or integer ID is passed in.
    /// </summary>
    public byte[] readerIDAsByteArray;
    public byte hardwareConfig;
    public byte hardwareIndex;
    public byte firmwareConfig;
    public byte firmwareIndex;
    public byte reservedLast;

    //BatStatus - cmd 0x51
    public BatStatus batStatus;

    /// <summary>
    /// Initializes a new instance of the <see cref="ReaderInformationEventArgs"/> class.
    /// This initializer is called when all informations are in.
    /// </summary>
    /// <param name="_readerState">State of the reader: ready or sleeping.</param>
    /// <param name="_readerIDAsInteger">Reader identifier.</param>
    /// <param name="_readerIDAsByteArray">Reader identifier 3 bytes.</param>
    /// <param name="_hardwareConfig">The hardware configuration.</param>
    /// <param name="_hardwareIndex">Index of the hardware.</param>
    /// <param name="_firmwareConfig">The firmware configuration.</param>
    /// <param name="_firmwareIndex">Index of the firmware.</param>
    public ReaderInformationEventArgs(ReaderState _readerState, int _readerIDAsInteger, byte[] _readerIDAsByteArray, byte _hardwareConfig, byte _hardwareIndex, byte _firmwareConfig, byte _firmwareIndex) {
      readerState = _readerState;
      readerIDAsInteger = _readerIDAsInteger;
      readerIDAsByteArray = _readerIDAsByteArray;
      hardwareConfig = _hardwareConfig;
      hardwareIndex = _hardwareIndex;
      firmwareConfig = _firmwareConfig;
      firmwareIndex = _firmwareIndex;
      reservedLast = 0;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ReaderInformationEventArgs"/> class.
    /// This initializer is called when all informations are in.
    /// </summary>
    /// <param name="_readerState">State of the reader: ready or sleeping.</param>
    /// <param name="_readerIDAsInteger">Reader identifier.</param>
    /// <param name="_readerIDAsByteArray">Reader identifier 3 bytes.</param>
    public ReaderInformationEventArgs(ReaderState _readerState, int _readerIDAsInteger, byte[] _readerIDAsByteArray)
      : this(_readerState, _readerIDAsInteger, _readerIDAsByteArray, 0, 0, 0, 0) {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ReaderInformationEventArgs"/> class.
    /// This initializer is called when only the Reader ID is in - without hardware configuration and so on.
    /// Normaly only the ReaderState and the ReaderID is set, the null pointers forces the compiler to choose the
    /// right constructor.
    /// </summary>
    /// <param name="_readerState">State of the reader: ready or sleeping.</param>
    /// <param name="_readerIDAsInteger">Reader identifier.</param>
    public ReaderInformationEventArgs(ReaderState _readerState, int _readerIDAsInteger) 
      : this(_readerState, _readerIDAsInteger, null) {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ReaderInformationEventArgs"/> class.
    /// This initializer is called when there is no useful information in - normaly only the ReaderState is set.
    /// Normaly only the ReaderState is set, the 0 pointer forces the compiler to choose the right constructor.
    /// </summary>
    /// <param name="_readerState">State of the reader: ready or sleeping.</param>
    public ReaderInformationEventArgs(ReaderState _readerState)
      : this(_readerState, 0) {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ReaderInformationEventArgs"/> class.
    /// If the user only has the raw answer, this initializer can be used. It is assumed that the raw answer is
    /// the return value of a reader information answer - so there are at least 8 bytes to get the .
    /// </summary>
    /// <param name="_readerState">State of the reader: ready or sleeping.</param>
    /// <param name="_readerDataAnswer">The byte array of the reader answer (ReaderInfo).</param>
    /// <exception cref="System.Exception">communication error -> not enough ReaderID bytes</exception>
    public ReaderInformationEventArgs(ReaderState _readerState, byte[] _readerDataAnswer) 
      : this(_readerState, _readerDataAnswer, null) {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ReaderInformationEventArgs"/> class.
    /// If the user only has the raw answer, this initializer can be used. It is assumed that the raw answer is
    /// the return value of a reader information answer - so there are at least 8 bytes to get the .
    /// </summary>
    /// <param name="_readerState">State of the reader: ready or sleeping.</param>
    /// <exception cref="System.Exception">communication error -> not enough ReaderID bytes</exception>
    public ReaderInformationEventArgs(ReaderState _readerState, byte[] _readerDataAnswer, byte[] _batStatusAnswer) {
      readerState = _readerState;

      // A null answer leaves the ID, the config bytes and the battery status at their defaults,
      // and the battery answer is not read.
      if (_readerDataAnswer != null) {
        // Only the first 8 bytes are read; any extra bytes are ignored.
        if (_readerDataAnswer.Length < 8) {
          throw new Exception("communication error -> not enough ReaderID bytes");
        } else {
          readerIDAsByteArray = new byte[3];
          readerIDAsByteArray[0] = _readerDataAnswer[0];
          readerIDAsByteArray[1] = _readerDataAnswer[1];
          readerIDAsByteArray[2] = _readerDataAnswer[2];
          hardwareConfig = _readerDataAnswer[3];
          hardwareIndex = _readerDataAnswer[4];
          firmwareConfig = _readerDataAnswer[5];
          firmwareIndex = _readerDataAnswer[6];
          reservedLast = _readerDataAnswer[7];


          //we need to check if the ReaderID is actually 3 or only 2bytes long - based on the 0x80 flag
          //(with 0x40 cleared) in the last byte
          if ((reservedLast & 0xC0) == 0x80) {
            readerIDAsInteger = _readerDataAnswer[0] + _readerDataAnswer[1] * 256 + _readerDataAnswer[2] * 65536;
          } else {
            readerIDAsInteger = _readerDataAnswer[0] + _readerDataAnswer[1] * 256;
          }

          if (_batStatusAnswer != null) {
            // A battery answer shorter than 5 bytes is ignored without an error; byte 0 is never
            // read.
            if (_batStatusAnswer.Length >= 5) {
              // Each value arrives high byte first, so the pair is swapped to suit BitConverter on
              // a little-endian host.
              byte[] bytes = new byte[2];
              bytes[0] = _batStatusAnswer[2];
              bytes[1] = _batStatusAnswer[1];

              // ToInt16 is signed, so raw values of 0x8000 and above become negative.
              Double Vbat = BitConverter.ToInt16(bytes, 0);

              bytes[0] = _batStatusAnswer[4];
              bytes[1] = _batStatusAnswer[3];

              Double Vref = BitConverter.ToInt16(bytes, 0);

              // Example: Vbat 850 and Vref 800 give 850 / 920 * 100 = 92.4, which is GOOD.
              Double batLv = ((Vbat / (Vref * 1.15)) * 100.0);
              // Only the upper end is clamped; negative levels fall through to LOW. A zero Vref
              // with a positive Vbat gives infinity, which is clamped to 100. If both are zero the
              // result is NaN, which fails every comparison and ends as LOW.
              if (batLv > 100) batLv = 100;

              if (batLv > 95.0) {
                batStatus = BatStatus.PERFECT;
              } else if (batLv > 90.0) {
                batStatus = BatStatus.GOOD;
              } else if (batLv > 86.0) {
                batStatus = BatStatus.MEDIUM;
              } else {
                batStatus = BatStatus.LOW;
              }

            }
          }


        }
      }
    }

    /// <summary>
    /// Converts to string.
    /// </summary>
    /// <returns>String representation of the ReaderInformation.</returns>
    public override string ToString() {
      string s = "";
      s += string.Format("readerState: {0}\n", readerState);
      s += string.Format("readerIDAsInteger: {0}\n", readerIDAsInteger);
      if (readerIDAsByteArray != null) {
        s += string.Format("readerIDAsByteArray: {0}\n", caltatra.DevTools.Converter.HEXString.FromByteArray(readerIDAsByteArray, " "));
      }
      s += string.Format("hardwareConfig: {0:X2}\n", hardwareConfig);
      s += string.Format("hardwareIndex: {0:X2}\n", hardwareIndex);
      s += string.Format("firmwareConfig: {0:X2}\n", firmwareConfig);
      s += string.Format("firmwareIndex: {0:X2}\n", firmwareIndex);
      s += string.Format("reservedLast: {0:X2}\n", reservedLast);

      // The battery line is left out only for NOSUPPORT.
      if (this.batStatus != BatStatus.NOSUPPORT) {
        s += string.Format("batStatus: {0}\n", batStatus);
      }



      return s;

    }

  }
}
