/*
 * Splits raw read contents into NDEF records, builds the start-log command string, and patches a
 * ';'-separated status line to reflect a start or stop. The status fields it edits are 2 for
 * state, 3 for mode, and 9 and 10 for start and stop times. These are the same positions
 * Hfpro_NdefStatus parses.
 */
using caltatra.DevTools.Converter;
using caltatra.DevTools.DataStructures.NFC.TLV_Blocks;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELIDProtocol.TELID.MemMapPRO
{
    public class Hfpro_HelperFunctions
    {
        /// <summary>
        /// Copies the array into a new list because the list overload consumes its input.
        /// </summary>
        public static List<NdefMessageTlv.NDEF_Record> DecodeNdefRecordsFromReadContents(byte[] _data)
        {
            List<byte> helper = new List<byte>();
            helper.AddRange(_data);
            return DecodeNdefRecordsFromReadContents(helper);
        }

        /// <summary>
        /// The first byte gives the expected record count. Each record is taken as three header
        /// bytes plus the type and payload lengths in bytes 1 and 2, so D1 01 05 gives 9 bytes.
        /// Removing bytes as they are read empties the caller's list. Reading stops when the data
        /// runs out, or once the count is reached while bytes remain, so at least one record is
        /// read whenever bytes follow the count.
        /// </summary>
        public static List<NdefMessageTlv.NDEF_Record> DecodeNdefRecordsFromReadContents(List<byte> _data)
        { 
            int numRecords = _data[0];
            _data.RemoveAt(0); //remove numRecords byte

            List<NdefMessageTlv.NDEF_Record> records = new List<NdefMessageTlv.NDEF_Record>();
            while (_data.Count > 0)
            {
                //Records have max length of 255 bytes = 0xFF, see NDEF definition --> read until max length is read
                int length = 3 + _data[1] + _data[2];
                // Records are parsed as short records, so the short-record flag 0x10 is added only
                // when that bit is clear, which amounts to setting it.
                if ((_data[0] & 0x10) == 0) //IF != short record
                {
                    _data[0] += 0x10;     //THEN set flag manually
                }
                records.Add(new NdefMessageTlv.NDEF_Record(_data.GetRange(0, length).ToArray()));
                _data.RemoveRange(0, length);
                if (_data.Count > 0 && records.Count >= numRecords)
                {
                    break;
                }
            }

            // Any external-type record (TNF 0x04) whose type does not start with the expected
            // prefix rejects the whole answer.
            foreach (var rec in records)
            {
                if (rec.Tnf == 0x04 && !rec.GetTypeString().StartsWith("caltatra.de:25SQCMICSO"))
                {
                    throw new ArgumentException("SOMETHING WRONG WITH TELIDpro ANSWER");
                }
            }

            return records;
        }

        /// <summary>
        /// Times are compared against UtcNow regardless of their Kind. A start no more than one
        /// minute ahead is moved to two minutes from now with the seconds cut, and a stop not after
        /// the start becomes start plus one minute. For example, at 10:15:40 a past start becomes
        /// 10:17:00 and a past stop 10:18:00. The result is now, start and stop, each as date,
        /// two-digit day of week (Sunday 00) and time, joined by underscores.
        /// </summary>
        public static string GetStartLogCmd(DateTime _timeStart, DateTime _timeStop)
        {
            if (_timeStart.CompareTo(DateTime.UtcNow.AddMinutes(1.0)) <= 0) //if starttime in the past: override!
            {
                _timeStart = DateTime.UtcNow.AddMinutes(2.0);
                if (_timeStart.Second > 0)
                {
                    _timeStart = _timeStart.AddSeconds(-_timeStart.Second); //round to minutes
                }
            }
            if (_timeStop.CompareTo(_timeStart) <= 0) //if stoptime not after starttime: override!
            {
                _timeStop = _timeStart.AddMinutes(1.0);
            }
            DateTime dt = DateTime.UtcNow;
            string cmd = $@"CMD_STARTLOG_" +
                         $"{dt.ToString("yyyy-MM-dd")} {((int)dt.DayOfWeek).ToString("D2")} {dt.ToString("HH:mm:ss")}_" +
                         $"{_timeStart.ToString("yyyy-MM-dd")} {((int)_timeStart.DayOfWeek).ToString("D2")} {_timeStart.ToString("HH:mm:ss")}_" +
                         $"{_timeStop.ToString("yyyy-MM-dd")} {((int)_timeStop.DayOfWeek).ToString("D2")} {_timeStop.ToString("HH:mm:ss")}";
            return cmd;
        }

        /// <summary>
        /// Starting sets field 2 to "Wait" and field 3 to the mode, where "Limit" wins if both
        /// compressed and out-of-limits are set. Fields 9 and 10 take the start and stop parts of
        /// the command, with characters 10 to 13 (" DD ") replaced by one space. Stopping only sets
        /// field 2 to "Sleep". The status needs at least 11 fields when starting and 3 when
        /// stopping.
        /// </summary>
        public static string GetProgrammedStatusInfo(string _currentStatus, bool _starting, bool _compressed = false, bool _outOfLimits = false, string _startLogCmd = "")
        {
            var toks = _currentStatus.Split(';');
            string retValue;
            if (_starting)
            {
                var toks1 = _startLogCmd.Split('_')[3];
                toks1 = toks1.Substring(0, 10) + " " + toks1.Substring(14);
                toks[2] = "Wait";
                if (!_compressed && !_outOfLimits)
                {
                    toks[3] = "Continuous";
                }
                else
                {
                    if (_compressed)
                    {
                        toks[3] = "Compressed";
                    }
                    if (_outOfLimits)
                    {
                        toks[3] = "Limit";
                    }
                }
                toks[9] = toks1;
                var toks2 = _startLogCmd.Split('_')[4];
                toks2 = toks2.Substring(0, 10) + " " + toks2.Substring(14);
                toks[10] = toks2;
            }
            else //STOP
            {
                toks[2] = "Sleep";
            }
            retValue = "";
            foreach (var t in toks)
            {
                retValue = retValue + t + ";";
            }
            // Every token gets a trailing ';', so this removes exactly the last one.
            if (retValue.EndsWith(";"))
            {
                retValue = retValue.Substring(0, retValue.Length - 1);
            }
            Console.WriteLine(retValue);
            return retValue;
        }
    }
}
