/*
 * Decodes and encodes a device data record made of a 4-byte product code, three initial X/Y/Z
 * values and six X/Y/Z offset and slope calibration values. Data_001 hands one read buffer to
 * every block constructor, and each block finds its own slice from the buffer length: lengths 12,
 * 20 and 24 mean the buffer starts with earlier blocks, which are skipped. toArrays goes the other
 * way, emitting 4-byte big-endian chunks in product, initial-value, calibration order, so a full
 * record is six chunks (24 bytes) laid out as the constructors expect. RO_Code is set by the
 * caller, since no constructor here assigns it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelriRa
{
    public class Data_001
    {
        public byte[] RO_Code;

        public ProductCodeBlock ProductCodeData;
        public InitialValueBlock InitialValue;
        public CurrentCalibrationBlock CurrentCalibration;

        /// <summary>
        /// Little-endian 24-bit number from RO_Code bytes 2 to 4; needs at least 5 bytes, else 0.
        /// </summary>
        public int SerialNumber
        {
            get
            {
                if ((RO_Code != null) && (RO_Code.Length > 4))
                {
                    // Example: bytes 2..4 = 0x01, 0x02, 0x03 give 0x030201 = 197121.
                    int serialNumber = (RO_Code[2] + 0x100 * RO_Code[3] + 0x10000 * RO_Code[4]);
                    return serialNumber;
                }
                return 0;
            }
        }

        /// <summary>
        /// All blocks are zeroed and their IsInitialized stays false, so ToString prints the
        /// not-initialized texts.
        /// </summary>
        public Data_001()
        {
            ProductCodeData = new ProductCodeBlock();
            InitialValue = new InitialValueBlock();
            CurrentCalibration = new CurrentCalibrationBlock();
        }

        /// <summary>
        /// Every block parses the same buffer and picks its own offset from its length.
        /// </summary>
        public Data_001(byte[] _readArray)
        {
            // Errors are swallowed, so blocks built before a failure stay set and later ones stay
            // null: an 8-byte buffer yields ProductCodeData and InitialValue, but
            // CurrentCalibration (needs 12) stays null; a null buffer leaves all three null.
            try
            {
                ProductCodeData = new ProductCodeBlock(_readArray);
                InitialValue = new InitialValueBlock(_readArray);
                CurrentCalibration = new CurrentCalibrationBlock(_readArray);
            }
            catch { }
        }

        /// <summary>
        /// Chunk order is product code (1 chunk), initial values (2), calibration (3); a null block
        /// is skipped, which shifts the later chunks.
        /// </summary>
        public List<byte[]> toArrays()
        {
            List<byte[]> arrays = new List<byte[]>();
            if (ProductCodeData != null)
            {
                arrays.Add(ProductCodeData.toArray()); // ProductCode
            }
            if (InitialValue != null)
            {
                arrays.AddRange(InitialValue.toArrays());
            }
            if (CurrentCalibration != null)
            {
                arrays.AddRange(CurrentCalibration.toArrays());
            }

            return arrays;
        }

        public override string ToString()
        {
            string status = "";
            // The serial line appears only when RO_Code was assigned.
            if (RO_Code != null)
            {
                status += string.Format("SerialNumber: {0}\n", SerialNumber);
            }
            if (ProductCodeData != null)
            {
                status += ProductCodeData.ToString() + "\n";
            }
            if (InitialValue != null)
            {
                status += InitialValue.ToString() + "\n";
            }
            if (CurrentCalibration != null)
            {
                status += CurrentCalibration.ToString();
            }
            return status + "\n";
        }
    }

    /// <summary>
    /// Always reads bytes 0 to 3 of the buffer, so in a 24-byte record it is the leading chunk.
    /// </summary>
    public class ProductCodeBlock
    {
        public byte ProductCode;
        public byte VersionCode;
        public byte SubVersionCode;
        public byte ApplicationCode;

        public ProductCodeBlock()
        {
            ProductCode = 0;
            VersionCode = 0;
            SubVersionCode = 0;
            ApplicationCode = 0;
        }

        public ProductCodeBlock(byte[] _readArray)
        {
            if (_readArray.Length < 4)
            {
                throw new Exception("Wrong length! Less than 4 bytes used to initialize InitialValueBlock!");
            }
            ProductCode = _readArray[0];
            VersionCode = _readArray[1];
            SubVersionCode = _readArray[2];
            ApplicationCode = _readArray[3];
        }

        public byte[] toArray()
        {
            List<byte> arrays = new List<byte>();
            arrays.Add(ProductCode);
            arrays.Add(VersionCode);
            arrays.Add(SubVersionCode);
            arrays.Add(ApplicationCode);
            return arrays.ToArray();
        }

        public override string ToString()
        {
            return string.Format("ProductCode: {0}, VersionCode: {1}, SubVersionCode: {2}, ApplicationCode: {3}",
                ProductCode, VersionCode, SubVersionCode, ApplicationCode);
        }
    }

    public class InitialValueBlock
    {
        public double InitialValueX;
        public double InitialValueY;
        public double InitialValueZ;

        /// <summary>
        /// False when all three values decode to exactly zero, and after the parameterless
        /// constructor.
        /// </summary>
        public bool IsInitialized;

        public InitialValueBlock()
        {
            InitialValueX = 0.0;
            InitialValueY = 0.0;
            InitialValueZ = 0.0;
        }

        public InitialValueBlock(byte[] _readArray)
        {
            if (_readArray.Length < 8)
            {
                throw new Exception("Wrong length! Less than 8 bytes used to initialize InitialValueBlock!");
            }
            List<byte> readArray = new List<byte>();
            readArray.AddRange(_readArray);
            // A 12-byte buffer (product code plus initial values) or a 24-byte full record begins
            // with the 4-byte product code, which is dropped; 8 or 20 bytes are read from index 0.
            if (readArray.Count == 12)
            {
                readArray.RemoveRange(0, 4);
            }
            if (readArray.Count == 24)
            {
                readArray.RemoveRange(0, 4);
            }
            // Each axis is a big-endian 16-bit word: if either bit in 0x3000 is set the value is
            // negative and 2048 is subtracted from the low 11 bits (0xFFF / 2 = 0x7FF), giving a
            // range of -2.048 to 2.047 in steps of 0.001.
            uint tmp = (uint)readArray[0] * 256 + (uint)readArray[1];
            int twosComplement = 0;
            if ((tmp & (uint)0x3000) == 0)
            {
                twosComplement = 0;
            }
            else
            {
                twosComplement = -(0x07FF + 1);
            }

            tmp = tmp & (0xFFF / 2);

            // Example: 0x01, 0xF4 is 500, sign bits clear, so 0.500; 0xFF, 0xFF has sign bits set,
            // 0x7FF = 2047, 2047 - 2048 = -1, so -0.001.
            InitialValueX = (((int)tmp + twosComplement)) * 0.001;

            tmp = (uint)readArray[2] * 256 + (uint)readArray[3];
            if ((tmp & (uint)0x3000) == 0)
            {
                twosComplement = 0;
            }
            else
            {
                twosComplement = -(0x07FF + 1);
            }

            tmp = tmp & (0xFFF / 2);

            InitialValueY = (((int)tmp + twosComplement)) * 0.001;

            tmp = (uint)readArray[4] * 256 + (uint)readArray[5];
            if ((tmp & (uint)0x3000) == 0)
            {
                twosComplement = 0;
            }
            else
            {
                twosComplement = -(0x07FF + 1);
            }

            tmp = tmp & (0xFFF / 2);

            InitialValueZ = (((int)tmp + twosComplement)) * 0.001;

            if ((InitialValueX == 0.0) && (InitialValueY == 0.0) && (InitialValueZ == 0.0))
            {
                IsInitialized = false;
                return;
            }
            IsInitialized = true;
        }

        /// <summary>
        /// Writes X and Y in the first 4-byte chunk and Z in the second, each as a big-endian
        /// 16-bit count of thousandths.
        /// </summary>
        public List<byte[]> toArrays()
        {
            List<byte[]> arrays = new List<byte[]>();
            List<byte> tmp = new List<byte>();
            // Convert.ToInt32 rounds to the nearest integer (halves to even); -0.001 becomes -1,
            // written as 0xFF 0xFF, which the constructor decodes back to -0.001.
            Int32 initialValueX = Convert.ToInt32(InitialValueX / 0.001);
            tmp.Add((byte)((initialValueX & 0xFF00) >> 8));
            tmp.Add((byte)(initialValueX & 0xFF));
            Int32 initialValueY = Convert.ToInt32(InitialValueY / 0.001);
            tmp.Add((byte)((initialValueY & 0xFF00) >> 8));
            tmp.Add((byte)(initialValueY & 0xFF));

            arrays.Add(tmp.ToArray());
            tmp.Clear();

            Int32 initialValueZ = Convert.ToInt32(InitialValueZ / 0.001);
            tmp.Add((byte)((initialValueZ & 0xFF00) >> 8));
            tmp.Add((byte)(initialValueZ & 0xFF));
            // Pads the Z chunk to the same 4-byte size as the other chunks.
            tmp.Add(0x00);
            tmp.Add(0x00);
            arrays.Add(tmp.ToArray());

            return arrays;
        }

        public override string ToString()
        {
            if (!IsInitialized)
            {
                return "Initial Values Not Initialized";
            }
            return string.Format("Initial X: {0:0.000}, Initial Y: {1:0.000}, Initial Z: {2:0.000}",
                InitialValueX, InitialValueY, InitialValueZ);
        }
    }

    /// <summary>
    /// Offsets are stored in thousandths and slopes in ten-thousandths, each as a signed big-endian
    /// 16-bit value.
    /// </summary>
    public class CurrentCalibrationBlock
    {
        public double X_offset;
        public double X_slope;
        public double Y_offset;
        public double Y_slope;
        public double Z_offset;
        public double Z_slope;
        public bool IsInitialized;

        public CurrentCalibrationBlock()
        {
            X_offset = 0.0;
            X_slope = 0.0;
            Y_offset = 0.0;
            Y_slope = 0.0;
            Z_offset = 0.0;
            Z_slope = 0.0;
        }

        public CurrentCalibrationBlock(byte[] _readArray)
        {
            if (_readArray.Length < 12)
            {
                throw new Exception("Wrong length! Less than 8 bytes used to initialize InitialValueBlock!");
            }
            List<byte> readArray = new List<byte>();
            readArray.AddRange(_readArray);
            // A 20-byte buffer (initial values plus calibration) skips 8 bytes and a 24-byte full
            // record skips 12, so calibration always starts at index 0 of what remains.
            if (readArray.Count == 20)
            {
                readArray.RemoveRange(0, 8);
            }
            if (readArray.Count == 24)
            {
                readArray.RemoveRange(0, 12);
            }

            // Cast to Int16 reinterprets the 16-bit word as signed: 0xFF, 0x38 is 65336, which
            // wraps to -200, so X_offset is -0.2.
            Int16 tmp = (Int16)(readArray[0] * 256 + readArray[1]);
            X_offset = tmp / 1000.0;
            tmp = (Int16)(readArray[2] * 256 + readArray[3]);
            Y_offset = tmp / 1000.0;
            tmp = (Int16)(readArray[4] * 256 + readArray[5]);
            Z_offset = tmp / 1000.0;

            // Wire order is all three offsets, then all three slopes; 0x27, 0x10 = 10000 gives a
            // slope of 1.0.
            tmp = (Int16)(readArray[6] * 256 + readArray[7]);
            X_slope = tmp / 10000.0;
            tmp = (Int16)(readArray[8] * 256 + readArray[9]);
            Y_slope = tmp / 10000.0;
            tmp = (Int16)(readArray[10] * 256 + readArray[11]);
            Z_slope = tmp / 10000.0;

            // Counts as uninitialized only when all six values are exactly zero.
            if ((X_offset == 0.0) && (Y_offset == 0.0) && (Z_offset == 0.0) &&
                (X_slope == 0.0) && (Y_slope == 0.0) && (Z_slope == 0.0))
            {
                IsInitialized = false;
                return;
            }
            IsInitialized = true;
        }

        /// <summary>
        /// Chunks are [X offset, Y offset], [Z offset, X slope], [Y slope, Z slope], matching the
        /// order the constructor reads.
        /// </summary>
        public List<byte[]> toArrays()
        {
            List<byte[]> arrays = new List<byte[]>();
            List<byte> tmp = new List<byte>();

            // Math.Round uses banker's rounding by default; -0.2 becomes -200, whose high and low
            // bytes are 0xFF and 0x38.
            Int16 offsetX = (Int16)Math.Round(X_offset * 1000.0);
            tmp.Add((byte)((offsetX & (uint)0xFF00) >> 8));
            tmp.Add((byte)(offsetX & (uint)0xFF));
            Int16 offsetY = (Int16)Math.Round(Y_offset * 1000.0);
            tmp.Add((byte)((offsetY & (uint)0xFF00) >> 8));
            tmp.Add((byte)(offsetY & (uint)0xFF));
            arrays.Add(tmp.ToArray());
            tmp.Clear();

            Int16 offsetZ = (Int16)Math.Round(Z_offset * 1000.0);
            tmp.Add((byte)((offsetZ & (uint)0xFF00) >> 8));
            tmp.Add((byte)(offsetZ & (uint)0xFF));

            Int16 slopeX = (Int16)Math.Round(X_slope * 10000.0);
            tmp.Add((byte)((slopeX & (uint)0xFF00) >> 8));
            tmp.Add((byte)(slopeX & (uint)0xFF));
            arrays.Add(tmp.ToArray());
            tmp.Clear();

            Int16 slopeY = (Int16)Math.Round(Y_slope * 10000.0);
            tmp.Add((byte)((slopeY & (uint)0xFF00) >> 8));
            tmp.Add((byte)(slopeY & (uint)0xFF));
            Int16 slopeZ = (Int16)Math.Round(Z_slope * 10000.0);
            tmp.Add((byte)((slopeZ & (uint)0xFF00) >> 8));
            tmp.Add((byte)(slopeZ & (uint)0xFF));
            arrays.Add(tmp.ToArray());

            return arrays;
        }
        /// <summary>
        /// Slopes print with three decimals, so their fourth stored decimal is hidden here.
        /// </summary>
        public override string ToString()
        {
            if (!IsInitialized)
            {
                return "Calibration not initialized";
            }

            return string.Format("X_Slope: {0:0.000}, X_offset: {1:0.000}\nY_Slope: {2:0.000}, Y_offset: {3:0.000}\nZ_Slope: {4:0.000}, Z_offset: {5:0.000}",
                X_slope, X_offset, Y_slope, Y_offset, Z_slope, Z_offset);
        }
    }
}
