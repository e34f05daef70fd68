/*
 * Converts a TELID311 usage block between fields and a byte layout: a programmed flag, a
 * programmed time, three 32-bit counters, a read time and a CRC16. The byte-array constructor
 * checks the length and CRC, then parses the block, and ToArray builds the same layout again. Both
 * times are stored as BCD byte arrays in reverse order, which getTimeOLD and getArrayFromTime
 * handle.
 */
using caltatra.DevTools;
using System;
using System.Collections.Generic;
using Converter = caltatra.DevTools.Converter;

namespace TELIDProtocol.TELID
{
  
  public class TELID311UsageData
  {

    #region Public Members

    public bool Programmed;
    public DateTime ProgrammedTime;
    public uint Counter_10s;
    public uint Counter_10_60s;
    public uint Counter_60s;
    public DateTime ReadTime;

    #endregion Public Members

    #region Constructor

    /// <summary>
    /// Gives an unprogrammed block with zero counters and default DateTime values for both times.
    /// </summary>
    public TELID311UsageData()
    {
      Programmed = false;
      ProgrammedTime = new DateTime();
      Counter_10s = 0;
      Counter_10_60s = 0;
      Counter_60s = 0;
      ReadTime = new DateTime();
    }

    /// <summary>
    /// Layout: byte 0 is the flag, bytes 1..7 the programmed time, bytes 16..27 the three
    /// big-endian counters, bytes 28..34 the read time and bytes 35..36 the CRC. Input longer than
    /// 37 bytes is accepted, and the extra bytes are ignored.
    /// </summary>
    public TELID311UsageData(byte[] _readData)
    {
      if (_readData.Length < 37)
      {
        throw new ArgumentException("Not enough bytes");
      }
      List<byte> data = new List<byte>();
      data.AddRange(_readData);
      // The CRC covers only the 19 bytes from offset 16, so the counters and read time are checked
      // but the flag and programmed time are not.
      byte[] crc = Checksum.GetCRC16(data.GetRange(16, 19).ToArray());
      if (crc[0] != data[35])
      {
        throw new ArgumentException("CRC Error");
      }
      if (crc[1] != data[36])
      {
        throw new ArgumentException("CRC Error");
      }

      
      // Only the value 1 counts as programmed, so 0x02 reads as false.
      Programmed = _readData[0] == 1;
      try
      {
        // If a time cannot be decoded, its raw bytes are logged and it falls back to a default
        // DateTime, and parsing goes on.
        ProgrammedTime = getTimeOLD(data.GetRange(1, 7).ToArray());
      }
      catch
      {
        Tracer.WriteLine("TELID usage data setBlock 0xF2. ProgrammedTime getTime Exception");
        Tracer.WriteLine(Converter.HEXString.FromByteArray(data.GetRange(1, 7).ToArray(), " "));
        ProgrammedTime = new DateTime();
      }
      // Big-endian read, for example bytes 00 00 01 2C give 256 + 44 = 300.
      Counter_10s = data[16] * 16777216U + data[17] * 65536U + data[18] * 256U + data[19];
      Counter_10_60s = data[20] * 16777216U + data[21] * 65536U + data[22] * 256U + data[23];
      Counter_60s = data[24] * 16777216U + data[25] * 65536U + data[26] * 256U + data[27];
      try
      {
        ReadTime = getTimeOLD(data.GetRange(28, 7).ToArray());
      }
      catch
      {
        Tracer.WriteLine("TELID usage data setBlock 0xF2. ReadTime getTime Exception");
        Tracer.WriteLine(Converter.HEXString.FromByteArray(data.GetRange(28, 7).ToArray(), " "));
        ReadTime = new DateTime();
      }
    }

    #endregion Constructor

    #region Public Methodes

    /// <summary>
    /// Writes bytes in the same order the byte-array constructor reads them, so its output can be
    /// parsed back.
    /// </summary>
    public byte[] ToArray(bool _fill64Bytes)
    {
      List<byte> data = new List<byte>();

      // -------------------------------------------------------
      // Format is always time + 3 counter
      // -------------------------------------------------------
      if (Programmed)
      {
        data.Add(0x01);                 // Programmed
      }
      else
      {
        data.Add(0x00);                 // Not programmed
      }
      data.AddRange(getArrayFromTime(ProgrammedTime));
      // Pads with zeros so the counters start at offset 16, matching the parser.
      while (data.Count < 16)
      {
        data.Add(0x00);                 // Reserved bytes before counters
      }
      // -------------------------------------------------------
      data.Add((byte)((Counter_10s & 0xFF000000) >> 24));       // MSByte TELID32 counter
      data.Add((byte)((Counter_10s & 0x00FF0000) >> 16));
      data.Add((byte)((Counter_10s & 0x0000FF00) >> 8));
      data.Add((byte)((Counter_10s & 0x000000FF) >> 0));
      // -------------------------------------------------------
      data.Add((byte)((Counter_10_60s & 0xFF000000) >> 24));       // MSByte TELID32 counter
      data.Add((byte)((Counter_10_60s & 0x00FF0000) >> 16));
      data.Add((byte)((Counter_10_60s & 0x0000FF00) >> 8));
      data.Add((byte)((Counter_10_60s & 0x000000FF) >> 0));
      // -------------------------------------------------------
      data.Add((byte)((Counter_60s & 0xFF000000) >> 24));       // MSByte TELID32 counter
      data.Add((byte)((Counter_60s & 0x00FF0000) >> 16));
      data.Add((byte)((Counter_60s & 0x0000FF00) >> 8));
      data.Add((byte)((Counter_60s & 0x000000FF) >> 0));
      // -------------------------------------------------------
      data.AddRange(getArrayFromTime(ReadTime));
      // -------------------------------------------------------
      data.AddRange(Checksum.GetCRC16(data.GetRange(16, 19).ToArray()));
      // -------------------------------------------------------
      if (_fill64Bytes)
      {
        // The CRC has just been appended over the 19 bytes from offset 16, and zero padding
        // follows only after it.
        while (data.Count < 64)
        {
          data.Add(0x00);
        }
      }
      return data.ToArray();
    }

    #endregion Public Methodes

    #region Internal Methodes

    // -------------------------------------------------------------
    // Old Version with wrong BCD (0-9 + A).
    // -------------------------------------------------------------
    private DateTime getTimeOLD(byte[] _data)
    {
      // Reverses in place, which is harmless because both callers pass a fresh array from
      // GetRange.
      Array.Reverse(_data);
      return Converter.BCD.ArrayToDateTime(_data);
    }

    private byte[] getArrayFromTime(DateTime time)
    {
      List<byte> BCDDATA = new List<byte>();
      // Reversed after conversion so the byte order matches what getTimeOLD reverses back when
      // reading.
      BCDDATA.AddRange(Converter.BCD.DateTimeToArray(time, true));
      BCDDATA.Reverse();
      return BCDDATA.ToArray();
    }

   

    #endregion Internal Methodes
  }
}
