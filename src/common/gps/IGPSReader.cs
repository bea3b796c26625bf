namespace selnovia.common.gps
{
    /// <summary>
    /// A source of positions. The host polls getPacketCount and, when the count has grown, reads
    /// the newest packet with getGPSData.
    /// </summary>
    public interface IGPSReader
    {
        void start(int threadPriority);

        void stop();

        int getStatus();

        /// <summary>
        /// Fills the packet with the newest position and returns the packet count.
        /// </summary>
        int getGPSData(GPSPacket packet);

        int getPacketCount();

        int getType();

        void destroy();

        void suspend(bool suspend);
    }
}
