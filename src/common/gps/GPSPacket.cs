namespace selnovia.common.gps
{
    /// <summary>
    /// One position report of a GPS source. Latitude and longitude are in millionths of a degree,
    /// time in milliseconds and the creation time in milliseconds of the local clock.
    /// </summary>
    public class GPSPacket
    {
        public int m_status;
        public int m_lat;
        public int m_lon;
        public int m_time;
        public int m_source;
        public int m_numberOfSatellites;
        public int m_velocity;
        public int m_heading;
        public int m_altitude;
        public int m_HDOP;
        public int m_posAccuracy;
        public long m_creationTime;

        /// <summary>
        /// Clears every field but the source, which names the reader that owns the packet.
        /// </summary>
        public virtual void reset()
        {
            this.m_status = 0;
            this.m_lat = 0;
            this.m_lon = 0;
            this.m_time = 0;
            this.m_numberOfSatellites = 0;
            this.m_velocity = 0;
            this.m_heading = 0;
            this.m_altitude = 0;
            this.m_HDOP = 0;
            this.m_posAccuracy = 0;
            this.m_creationTime = 0;
        }

        /// <summary>
        /// Copies every field of the other packet into this one.
        /// </summary>
        public virtual void fillData(GPSPacket other)
        {
            this.m_status = other.m_status;
            this.m_lat = other.m_lat;
            this.m_lon = other.m_lon;
            this.m_time = other.m_time;
            this.m_source = other.m_source;
            this.m_numberOfSatellites = other.m_numberOfSatellites;
            this.m_velocity = other.m_velocity;
            this.m_heading = other.m_heading;
            this.m_altitude = other.m_altitude;
            this.m_HDOP = other.m_HDOP;
            this.m_posAccuracy = other.m_posAccuracy;
            this.m_creationTime = other.m_creationTime;
        }
    }
}
