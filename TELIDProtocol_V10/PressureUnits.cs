namespace TELIDProtocol
{
    /// <summary>
    /// Enumeration of available TELID-pressure units.
    /// <para>! Parameter set only.</para>
    /// </summary>
    public enum PressureUnits
    {
        /// <summary>
        /// Millibar [mbar] parameter ID = 0
        /// </summary>
        mbar = 0,

        /// <summary>
        /// PSI [psi] parameter ID = 1
        /// </summary>
        psi = 1,

        /// <summary>
        /// Kilopascal [kPa] parameter ID = 2
        /// </summary>
        kPa = 2,

        /// <summary>
        /// Atmosphere [atm] parameter ID = 3
        /// </summary>
        atm = 3,

        /// <summary>
        /// Millimeter mercury [mmHg] parameter ID = 4
        /// </summary>
        mmHg = 4,
    }
}
