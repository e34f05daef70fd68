/*
 * Parses calibration data read from a 322 tag into datasets of three offset/factor groups.
 * TELID322Calibration checks the block header bytes, strips them, then cuts the rest into 44-byte
 * records and keeps only those whose state byte passes a check. Each kept record is decoded by
 * TELID322CalibrationDataset, whose shared header fields come from Base_TELIDCalibration. Format
 * errors raise Exception, while a bad date is traced and replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using caltatra.DevTools.Converter;
using TELIDProtocol.TELID.MemMapHf001v2;

namespace TELIDProtocol {

    /// <summary>
    /// Header fields common to a calibration record; ToString prints one field per line.
    /// </summary>
    public abstract class Base_TELIDCalibration {
        public DateTime CalibrationDate;
        public byte CalibrationCompanyCoded;
        public string CalibrationCompanyName;
        public byte PhysicalSize;
        public byte Kind;
        public byte Condition;
        public byte CalibrationState;

        public override string ToString() {
            string strOut = "";
            strOut += $"Date: {CalibrationDate.ToString("yyyy-MM-dd HH:mm:ss")}\n";
            strOut += $"Company code: {CalibrationCompanyCoded}\n";
            strOut += $"Company name: {CalibrationCompanyName}\n";
            strOut += $"Physical size: {PhysicalSize}\n";
            strOut += $"Kind: {Kind}\n";
            strOut += $"Condition: {Condition}\n";
            strOut += $"State: {CalibrationState}\n";
            return strOut;
        }
    }

    public class TELID322Calibration {
        public List<TELID322CalibrationDataset> CalibrationList;

        /// <summary>
        /// Index 0 holds the dataset inserted last, i.e. the last accepted record in the data,
        /// because SetBlocks inserts at the front; the getter returns null when no record was
        /// accepted.
        /// </summary>
        public TELID322CalibrationDataset CurrentCalibration {
            get {
                if (CalibrationList.Count > 0) {
                    return CalibrationList[0];
                } else {
                    return null;
                }
            }
        }

        public TELID322Calibration() {
            CalibrationList = new List<TELID322CalibrationDataset>();
        }

        /// <summary>
        /// Exceptions from SetBlocks on short or malformed data propagate out of the constructor,
        /// so no object is returned.
        /// </summary>
        public TELID322Calibration(byte[] _data) : this() {
            SetBlocks(_data);
        }

        private void SetBlocks(byte[] _data) {
            // Needs at least 128 bytes, with bytes 0 to 2 equal to 0, 3 and 4; when more than 128
            // bytes are given, bytes 128 and 129 must also be 0 and 4.
            if (_data.Length < 128) { throw new Exception("Not enough bytes!"); }
            if (_data[0] != 0) { throw new Exception("CalibrationBlockID Error"); }
            if (_data[1] != 3) { throw new Exception("CalibrationBlockID Error"); }
            if (_data[2] != 4) { throw new Exception("CalibrationBlockID Error"); }
            if (_data.Length > 128) {
                if (_data[128] != 0) { throw new Exception("CalibrationBlockID Error"); }
                if (_data[129] != 4) { throw new Exception("CalibrationBlockID Error"); }
            }

            List<byte> list = new List<byte>();
            list.AddRange(Hf001v2_BlockFunctions.RemoveFirstBytesBlock(_data));//remove ID of Block
            // The first byte left after the block ID is dropped as a length byte; its value is not
            // used to limit the parse.
            list.RemoveAt(0);//remove length byte

            // Reads whole 44-byte records from the front and ignores fewer than 44 trailing bytes;
            // for example, 120 remaining bytes give two records and 32 bytes left over.
            while (list.Count >= 44) {
                // Byte 7 of a record is its CalibrationState: 0xFF is skipped, and otherwise bit 0
                // must be set, so 0x01 is kept while 0x02 is skipped.
                if (list[7] != 255 && ((list[7] & 0x01) != 0)) {//ctrl != FF, ctrl is checked
                    this.CalibrationList.Insert(0, new TELID322CalibrationDataset(list.GetRange(0, 44).ToArray()));
                }

                // The record is removed whether or not it was kept, so each pass of the loop
                // advances by 44 bytes.
                if (list.Count >= 44) { list.RemoveRange(0, 44); } else { list.Clear(); }
            }
        }
    }

    public class TELID322CalibrationDataset : Base_TELIDCalibration {
        public List<T322CalibValues> FactorsList;

        public TELID322CalibrationDataset(byte[] _data) {
            // Exactly 44 bytes: bytes 0 to 2 are the date, byte 3 the company code, bytes 4 to 7
            // the header bytes, then three 12-byte groups.
            if (_data.Length != 44) { throw new Exception("T322CalibrationDataset constructor. Wrong number of Bytes."); }

            FactorsList = new List<T322CalibValues>();
            //dataset
            try {
                // The date is three BCD bytes; if conversion throws, the date becomes 1 January
                // 2000 and the exception is traced instead of propagated.
                CalibrationDate = BCD.ArrayToDate(new byte[3] { _data[0], _data[1], _data[2] });
            } catch (Exception e) {
                CalibrationDate = new DateTime(2000, 1, 1);
                caltatra.DevTools.Tracer.WriteLine(e.ToString());
                caltatra.DevTools.Tracer.WriteLine(e.Message);
            }
            CalibrationCompanyCoded = _data[3];
            // A name is set only for company code 0; any other code leaves CalibrationCompanyName
            // null.
            if (CalibrationCompanyCoded == 0) { CalibrationCompanyName = "Sample Devices Ltd"; }
            PhysicalSize = _data[4];
            Kind = _data[5];
            Condition = _data[6];
            CalibrationState = _data[7];

            //first factorslist
            T322CalibValues factorsCalibrated = new T322CalibValues(0);
            // Each value is a big-endian unsigned 16-bit number; offsets are divided by 1000 and
            // factors by 10000. Bytes 0x03 0xE8 give offset 1.0 and 0x27 0x10 give factor 1.0;
            // values cannot be negative and reach at most 65.535 and 6.5535.
            uint value = (uint)(_data[8] * 256 + _data[9]);
            factorsCalibrated.offsets[0] = value / 1000.0;
            value = (uint)(_data[10] * 256 + _data[11]);
            factorsCalibrated.offsets[1] = value / 1000.0;
            value = (uint)(_data[12] * 256 + _data[13]);
            factorsCalibrated.offsets[2] = value / 1000.0;
            value = (uint)(_data[14] * 256 + _data[15]);
            factorsCalibrated.factors[0] = value / 10000.0;
            value = (uint)(_data[16] * 256 + _data[17]);
            factorsCalibrated.factors[1] = value / 10000.0;
            value = (uint)(_data[18] * 256 + _data[19]);
            factorsCalibrated.factors[2] = value / 10000.0;
            FactorsList.Add(factorsCalibrated);

            //second factorslist
            factorsCalibrated = new T322CalibValues(1);
            // Groups two and three repeat the same layout starting at bytes 20 and 32, tagged with
            // format 1 and 2.
            value = (uint)(_data[20] * 256 + _data[21]);
            factorsCalibrated.offsets[0] = value / 1000.0;
            value = (uint)(_data[22] * 256 + _data[23]);
            factorsCalibrated.offsets[1] = value / 1000.0;
            value = (uint)(_data[24] * 256 + _data[25]);
            factorsCalibrated.offsets[2] = value / 1000.0;
            value = (uint)(_data[26] * 256 + _data[27]);
            factorsCalibrated.factors[0] = value / 10000.0;
            value = (uint)(_data[28] * 256 + _data[29]);
            factorsCalibrated.factors[1] = value / 10000.0;
            value = (uint)(_data[30] * 256 + _data[31]);
            factorsCalibrated.factors[2] = value / 10000.0;
            FactorsList.Add(factorsCalibrated);

            //third factorslist
            factorsCalibrated = new T322CalibValues(2);
            value = (uint)(_data[32] * 256 + _data[33]);
            factorsCalibrated.offsets[0] = value / 1000.0;
            value = (uint)(_data[34] * 256 + _data[35]);
            factorsCalibrated.offsets[1] = value / 1000.0;
            value = (uint)(_data[36] * 256 + _data[37]);
            factorsCalibrated.offsets[2] = value / 1000.0;
            value = (uint)(_data[38] * 256 + _data[39]);
            factorsCalibrated.factors[0] = value / 10000.0;
            value = (uint)(_data[40] * 256 + _data[41]);
            factorsCalibrated.factors[1] = value / 10000.0;
            value = (uint)(_data[42] * 256 + _data[43]);
            factorsCalibrated.factors[2] = value / 10000.0;
            FactorsList.Add(factorsCalibrated);
        }

        public override string ToString() {
            string strOut = "TELID322Calibration\n" + base.ToString();
            foreach (T322CalibValues values in FactorsList) {
                strOut += $"Format: {values.HeaderFormatByte}\n";
                for (int i = 0; i < values.offsets.Length; i++) {
                    strOut += $"Offset[{i}]: {values.offsets[i]}\n";
                }
                for (int i = 0; i < values.factors.Length; i++) {
                    strOut += $"Factor[{i}]: {values.factors[i]}\n";
                }
            }
            return strOut;
        }
    }

    public class T322CalibValues {
        public byte HeaderFormatByte;
        public double[] offsets;
        public double[] factors;

        public T322CalibValues(byte _format) {
            HeaderFormatByte = _format;
            offsets = new double[3];
            factors = new double[3];
        }
    }
}
