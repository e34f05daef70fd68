namespace TELIDProtocol.TELID
{
    /// <summary>
    /// Total memory sizes in bytes. As these are const, other assemblies keep the old values after
    /// a change until they are recompiled.
    /// </summary>
    public class MaxMemSizes
    {
        public const int T311_Standard = 256;

        //752 Byte gesamt
        /// <summary>
        /// 752Byte / 5.50Byte = 136,7 rounded down => 136 * 5.50Byte = 748Byte
        /// </summary>
        public const int T311_x2 = 752;

        //1776Byte gesamt
        /// <summary>
        /// 1776Byte / 11.00Byte = 161.4 rounded down => 161 * 11.00Byte = 1771Byte
        /// </summary>
        public const int T311_x4 = 1776;

        /// <summary>
        /// 1017Byte / 3.0Byte = 339 => 339 * 3.00Byte = 1017Byte
        /// </summary>
        public const int T3x2_Standard = 1017;

        /// <summary>
        /// 507Byte / 3.0Byte = 169 => 169 * 3.00Byte = 507Byte
        /// </summary>
        public const int T300pro_Standard = 507;
    }
}
