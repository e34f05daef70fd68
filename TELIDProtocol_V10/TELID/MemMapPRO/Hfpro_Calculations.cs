/*
 * Converts between raw log bytes and scaled numbers. Each measurement is a big-endian two's
 * complement integer of up to 4 bytes, divided by 10 to the power of its decimal count.
 * GetValuesFromBytes walks a dataset, taking each measurement's byte length from its unit code.
 * GetBytesFromMagnitude is the inverse, used when writing parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELIDProtocol.TELID.DataStructures;

namespace TELIDProtocol.TELID.MemMapPRO
{
    //Also important is the case that multiple measurements are in the same log entry. Following formula shows how the number of decimals were considered:
    //Number of decimals 0: 12346 -> 12346
    //NumberOfDecimals 1: 12346 -> 1234.6
    //Number of decimals 2: 12346 -> 123.46
    //Number of decimals 3: 12346 -> 12.346

    internal class Hfpro_Calculations
    {
        public static TELIDValue GetTelidValueFromBytes(TELIDHeader _datasetInfo, DateTime _timestamp, List<byte> _dataBytes)
        {
            return new TELIDValue(_datasetInfo.DatasetNumber, _timestamp, GetValuesFromBytes(_datasetInfo.DataSizeBytes, _datasetInfo.MeasurementsProDataset, _datasetInfo.Decimals, _datasetInfo.Units, _dataBytes));
        }
        /// <summary>
        /// Offsets accumulate per measurement: units 0x01 then 0x14 read 2 bytes at offset 0 and 4
        /// bytes at offset 2. The unit and decimal arrays need at least _measProDataset entries,
        /// and each length comes from the unit code.
        /// </summary>
        public static Value[] GetValuesFromBytes(int _bytesPerMeas, int _measProDataset, byte[] _numDecimals, byte[] _units, List<byte> _dataBytes)
        {
            int offset = 0;
            List<Value> values = new List<Value>();
            for (int i = 0; i < _measProDataset; i++)
            {
                int singleMeasByteLength = Hfpro_Units.GetMeasByteLength(_units[i]);
                values.Add(new Value(GetMagnitudeFromBytes(singleMeasByteLength, _dataBytes.GetRange(offset, singleMeasByteLength), _numDecimals[i]), Hfpro_Units.GetUnitString(_units[i])));
                offset += singleMeasByteLength;
            }
            return values.ToArray();
        }

        /// <summary>
        /// Rebuilds the value with the top sign bit masked off, then subtracts that bit's weight if
        /// it was set. Example with 2 bytes FF 38 and 1 decimal: 0x7F * 256 + 0x38 = 32568, minus
        /// 0x8000 gives -200, divided by 10 gives -20.
        /// </summary>
        public static double GetMagnitudeFromBytes(int _bytesPerMeas, List<byte> _dataBytes, int _numDecimals)
        {
            if (_bytesPerMeas > 4)
            {
                throw new ArgumentException("int supports up to 32 bits = 4 bytes");
            }
            int retVal = 0;
            int _powTwoCalc = 1; //2^0
            int _bytemask = 0x7F; //sign bit masked out!
            for (int i = 0; i < _bytesPerMeas; i++)
            {
                int k = _bytesPerMeas - 1 - i;
                retVal += (_dataBytes[i] & _bytemask) * (_powTwoCalc << (k * 8)); //"normal value" (leading "0" byte set to 0)
                _bytemask = 0xFF;
            }
            int signBitInverterCalculation = 0x80 << ((_bytesPerMeas - 1) * 8);
            if ((_dataBytes[0] & 0x80) != 0) //2's complement --> convert to signed integer
            {
                retVal -= signBitInverterCalculation;
            }
            return (retVal / Math.Pow(10, _numDecimals));
        }

        public static byte[] GetBytesFromMagnitude(double _value, int _bytesPerMeas, int _numDecimals)
        {
            if (_bytesPerMeas > 4)
            {
                throw new ArgumentException("int supports up to 32 bits = 4 bytes");
            }
            // Rounds half away from zero after scaling, then keeps the low _bytesPerMeas bytes. So
            // -20.0 with 1 decimal and 2 bytes is -200 = 0xFFFFFF38, stored as FF 38; values
            // outside the field's range lose their upper bytes.
            int meas = (int)Math.Round(_value * Math.Pow(10, _numDecimals), MidpointRounding.AwayFromZero);
            byte[] retVal = new byte[_bytesPerMeas];
            for (int i = 0; i < retVal.Length; i++)
            {
                int offsetCalc = 8 * i;
                int maskCalc = 0xFF << offsetCalc;
                retVal[i] = (byte)((meas & maskCalc) >> offsetCalc);
            }
            // Bytes were built least significant first; reversing gives the big-endian order
            // GetMagnitudeFromBytes reads.
            Array.Reverse(retVal);
            return retVal;
        }
    }
}
