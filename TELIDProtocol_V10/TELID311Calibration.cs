/*
 * Parses raw 16-byte calibration records into TELID311CalibrationDataset objects. The byte
 * constructor passes the buffer to SetBlocks, which walks it in 16-byte steps and keeps only
 * records whose state byte at offset 7 is 1. Each kept record is inserted at index 0, so the last
 * one in the buffer becomes CurrentCalibration. If a record has Value0 and Value1 both decoding to
 * zero, SetBlocks clears its state byte in the caller's array and stops with an
 * InvalidCalibrationException.
 */
using System;
using System.Collections.Generic;
using caltatra.DevTools.Converter;
using TELIDProtocol.Helpers;

namespace TELIDProtocol
{
    public class TELID311Calibration
    {
        /// <summary>
        /// These are the block addresses reported in the exception: Calib1 for a record in the
        /// first 64 bytes and Calib2 for a record at offset 64 or later.
        /// </summary>
        private readonly int TELID64_BlockAddr_Calib1 = 236;
        private readonly int TELID64_BlockAddr_Calib2 = 237;

        public List<TELID311CalibrationDataset> CalibrationList;
        /// <summary>
        /// Returns null when nothing was parsed. Otherwise it returns index 0, which SetBlocks
        /// fills with the valid record read last.
        /// </summary>
        public TELID311CalibrationDataset CurrentCalibration { get { if (CalibrationList.Count > 0) return CalibrationList[0]; else return null; } }

        public TELID311Calibration()
        {
            CalibrationList = new List<TELID311CalibrationDataset>();
        }

        public TELID311Calibration(byte[] _data)
            : this()
        {
            SetBlocks(_data);
        }

        private void SetBlocks(byte[] _data)
        {
            // At least 128 bytes (eight records) are required. The length should be a multiple of
            // 16, because each step copies a full 16 bytes and a trailing partial record makes
            // Array.Copy throw.
            if (_data.Length < 128) throw new Exception("Not enough bytes!");

            for (int i = 0; i < _data.Length; i += 16)
            {
                byte[] parser = new byte[16];
                Array.Copy(_data, i, parser, 0, 16);
                if (parser[7] == 1)
                {   //CalibrationState
                    TELID311CalibrationDataset insertItem = new TELID311CalibrationDataset();

                    try
                    {
                        // The three date bytes are reversed before ArrayToDate. An unparseable
                        // date is traced and falls back to DateTime.MinValue, so the record is
                        // still kept.
                        insertItem.CalibrationDate = new byte[3] { parser[2], parser[1], parser[0] }.ArrayToDate();
                    }
                    catch (Exception ex)
                    {
                        insertItem.CalibrationDate = new DateTime();
                        caltatra.DevTools.Tracer.WriteLine(ex.ToString());
                        caltatra.DevTools.Tracer.WriteLine(ex.Message);
                    }
                    insertItem.CalibrationCompanyCoded = parser[3];
                    insertItem.PhysicalSize = parser[4];
                    insertItem.Kind = parser[5];
                    insertItem.Condition = parser[6];
                    insertItem.CalibrationState = parser[7];
                    insertItem.Value0 = (double)TELID_MakeFromTemp(parser[8], parser[9]);
                    insertItem.Value1 = (double)TELID_MakeFromTemp(parser[10], parser[11]);
                    insertItem.CalibrationValue0 = (double)TELID_MakeFromTemp(parser[12], parser[13]);
                    // Kind 1 keeps bytes 14–15 raw as Reserved0/1, and Kind 2 decodes them as a
                    // second calibration value. Any other Kind leaves all three at the zeros set
                    // by the constructor.
                    switch (insertItem.Kind)
                    {
                        case 1:
                            insertItem.Reserved0 = parser[14];
                            insertItem.Reserved1 = parser[15];
                            insertItem.CalibrationValue1 = 0;
                            break;

                        case 2:
                            insertItem.Reserved0 = 0;
                            insertItem.Reserved1 = 0;
                            insertItem.CalibrationValue1 = (double)TELID_MakeFromTemp(parser[14], parser[15]);
                            break;
                    }

                    if ((insertItem.Value1 == 0) && (insertItem.Value0 == 0))
                    {
                        // This writes into the caller's own array, since _data still refers to it
                        // at this point. For a record in the upper half, the exception then
                        // receives a new 64-byte array holding only bytes 64–127.
                        _data[7 + i] = 0;
                        if(i >= 64)
                        {
                            byte[] tmp = _data;
                            _data = new byte[64];
                            Array.Copy(tmp, 64, _data, 0, _data.Length);
                        }

                        throw new Helpers.InvalidCalibrationException("Value0 and Value1 are ZERO!", (i < 64) ? TELID64_BlockAddr_Calib1 : TELID64_BlockAddr_Calib2, _data, insertItem);
                    }

                    CalibrationList.Insert(0, insertItem);
                }
            }
        }
        /// <summary>
        /// Decodes a 12-bit signed reading in 0.125 steps. The low seven bits of HiByte and the top
        /// nibble of LoByte form val, and bit 7 of HiByte selects -(256 - val*0.125). Example:
        /// 0x19,0x00 gives val 400 and returns 50.0; 0xE7,0x00 gives val 1648 and returns -(256 -
        /// 206) = -50.
        /// </summary>
        private decimal TELID_MakeFromTemp(byte HiByte, byte LoByte)
        {
            int val = Convert.ToInt16(((HiByte & 0x7f) * 256) + (LoByte & 0xF0)) >> 4;

            if (((HiByte & 128) != 0))
                return Convert.ToDecimal((((Decimal.Subtract(256, Convert.ToDecimal(val) * Convert.ToDecimal(0.125)))) * -1));
            else return Convert.ToDecimal(Convert.ToDecimal(val) * Convert.ToDecimal(0.125));
        }
    }
}
