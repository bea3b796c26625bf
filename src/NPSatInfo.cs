namespace selnovia.gps
{
    /// <summary>
    /// This class represents a satellite's information
    /// The class is used by the NMEA Parser.
    /// \n\n
    /// NP_GSV cmd in NMEA-0183 specification includes one or multiple sentences about satellite statistics 
    /// and they are parsed and structured as an array of NpSatInfo class.
    /// </summary>
    public class NPSatInfo
    {
        /// <summary>
        /// satellite's PRN
        /// </summary>
        public int m_wPRN;

        /// <summary>
        /// satellite's signal-to-noise ratio in unit of dB.
        /// </summary>
        public int m_wSignalQuality;

        /// <summary>
        /// True when this satellite is used in the position fix.
        /// </summary>
        public bool m_bUsedInSolution;
        // return true if this satellite is used in making GPS position

        /// <summary>
        /// satellite's relevant location information transmitted from NMEA
        /// </summary>
        public int m_wAzimuth;
        /// <summary>
        /// The parser's GSV handling ignores GSV sentences, so these entries keep their default
        /// values.
        /// </summary>
        public int m_wElevation;
    }
}
