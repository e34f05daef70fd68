/*
 * XORs two byte arrays element by element into a new array of the same length.
 */
namespace TELIDProtocol.Helpers
{
    public class SecurityFunctions
    {
        /// <summary>
        /// perform Xor comparison, both parameters ought to have the same length
        /// </summary>
        public static byte[] CalculateXor(byte[] _first, byte[] _second)
        {
            if (_first != null)
            {
                if (_second != null)
                {
                    if (_first.Length == _second.Length)
                    {
                        byte[] returnBytes = new byte[_first.Length];
                        for (int i = 0; i < returnBytes.Length; i++)
                        {
                            returnBytes[i] = (byte)(_first[i] ^ _second[i]);
                        }
                        return returnBytes;
                    }
                }
            }
            // Null means a null argument or differing lengths. Two empty arrays give an empty
            // array, and {0x0F} with {0xFF} gives {0xF0}.
            return null;
        }
    }
}
