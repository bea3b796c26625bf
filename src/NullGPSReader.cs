/*
 * Acts as a reader that never produces data: each read resets the caller's packet to status 0, and
 * the count stays 0, so a poller that compares counts never sees a new packet.
 */
using selnovia.common.gps;

namespace selnovia.gps
{
    public partial class NullGPSReader : IGPSReader
    {
        public NullGPSReader()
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
            packet.m_status = 0;
            return 0;
        }

        public virtual int getPacketCount()
        {
            return 0;
        }

        public virtual int getType()
        {
            return 4;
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
