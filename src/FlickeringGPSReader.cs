/*
 * Simulates a receiver that keeps gaining and losing its position. Each read resets the packet and
 * then, by where the count falls in a 60-step cycle, fills fixed coordinates with status 1 or sets
 * status 2 with no position. The count moves only through getPacketCount, so the pattern follows
 * how often that is polled, not elapsed time.
 */
using System;
using selnovia.common.gps;

namespace selnovia.gps
{
    public partial class FlickeringGPSReader : IGPSReader
    {
        internal int m_packetCount;
        public FlickeringGPSReader()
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
            // With a 60-step cycle, counts 0..19 report a fix and 20..59 report status 2 with no
            // position; for example a count of 75 gives 15, which is a fix.
            if (this.m_packetCount % 60 < 20)
            {
                packet.m_status = 1;
                
                packet.m_lat = 51385460; // 51385460
                packet.m_lon = -348850; // -348850

                packet.m_creationTime = (System.DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond);
            }
            else
            {
                packet.m_status = 2;   
                packet.m_creationTime = (System.DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond);
            }
            return this.m_packetCount;
        }

        public virtual int getPacketCount()
        {
            // The post-increment returns the old value, so the first call gives 0 and a following
            // getGPSData sees 1.
            return this.m_packetCount++;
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
