/*
 * Reports the same fixed coordinates with status 1 on every read, and stamps only the creation
 * time with the current clock. Its packet count rises at most once per second, so a caller that
 * polls it sees new data at that rate. Start, stop and suspend do nothing, so calls need no set
 * order.
 */
using System;
using selnovia.common.gps;

namespace selnovia.gps
{
    public partial class ConstantGPSReader : IGPSReader
    {
        internal int m_packetCount;
        /// <summary>
        /// Starts at 0, so the first getPacketCount call always advances the count, because the
        /// current time is far more than 1000 ms past zero.
        /// </summary>
        internal long m_lastTime;
        public ConstantGPSReader()
        {

        }

        public virtual void start(int threadPriority)
        {
        }

        public virtual void stop()
        {
        }

        public virtual int getStatus()
        {
            return 1;
        }

        public virtual int getGPSData(GPSPacket packet)
        {
            packet.reset();
            packet.m_status = 1;
            packet.m_lat = 51385460; // 51385460
            packet.m_lon = -348850; // -348850

            packet.m_creationTime = (System.DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond);
            // Returns the count without advancing it, so reads between ticks get the same number.
            return this.m_packetCount;
        }

        public virtual int getPacketCount()
        {
            long nowTime = System.DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            // Strictly more than 1000 ms is needed, so polling every 100 ms advances the count
            // roughly every eleventh call.
            if (nowTime - this.m_lastTime > 1000)
            {
                this.m_packetCount++;
                this.m_lastTime = nowTime;
            }
            return this.m_packetCount;
        }

        public virtual int getType()
        {
            return 2;
        }

        public virtual void destroy()
        {
            stop();
        }

        public virtual void suspend(bool suspend)
        {

        }
    }
}
