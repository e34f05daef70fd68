namespace TELIDProtocol.TELID.MemMapPRO
{
    /// <summary>
    /// TELID.pro block 4 (limits): the programs read it, none of its values is used.
    /// </summary>
    public class Hfpro_Block4Limits
    {
        /// <summary>
        /// The argument is neither checked nor kept.
        /// </summary>
        public Hfpro_Block4Limits(byte[] _readData)
        {
        }
    }
}
