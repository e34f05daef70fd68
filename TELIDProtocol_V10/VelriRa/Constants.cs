/*
 * Holds the library-wide version string, currently "0.1".
 */
namespace VelriRa
{
    public static class CONSTANTS
    {

        public static readonly string VERSION = "0.1";

    }
}
