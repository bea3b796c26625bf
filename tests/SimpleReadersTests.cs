/*
 * Checks the fixed-output readers by how their counts and packets behave over repeated polls.
 */
using System.Threading;
using selnovia.common.gps;
using Xunit;

namespace selnovia.gps.tests
{
    public class SimpleReadersTests
    {
        [Fact]
        public void ConstantReaderGivesTheSameFixOnceASecond()
        {
            IGPSReader reader = new ConstantGPSReader();
            GPSPacket packet = new GPSPacket();
            Assert.Equal(1, reader.getPacketCount());
            Assert.Equal(1, reader.getGPSData(packet));
            Assert.Equal(1, packet.m_status);
            Assert.Equal(51385460, packet.m_lat);
            Assert.Equal(-348850, packet.m_lon);
            Assert.Equal(1, reader.getPacketCount());
            // After 1.1 s the constant reader's count has grown to 2.
            Thread.Sleep(1100);
            Assert.Equal(2, reader.getPacketCount());
        }

        [Fact]
        public void FlickeringReaderGivesTwentyFixesThenFortyWithout()
        {
            IGPSReader reader = new FlickeringGPSReader();
            GPSPacket packet = new GPSPacket();
            for (int poll = 0; poll < 120; poll++)
            {
                Assert.Equal(poll, reader.getPacketCount());
                reader.getGPSData(packet);
                // Read number n, counting from 1, has a fix when n % 60 < 20. So reads 1 to 19 and
                // 60 to 79 have status 1 and the fixed latitude, and reads 20 to 59 have status 2
                // and latitude 0.
                bool fix = (poll + 1) % 60 < 20;
                Assert.Equal(fix ? 1 : 2, packet.m_status);
                Assert.Equal(fix ? 51385460 : 0, packet.m_lat);
            }
        }

        [Fact]
        public void NullReaderHasNoFix()
        {
            IGPSReader reader = new NullGPSReader();
            GPSPacket packet = new GPSPacket();
            packet.m_status = 1;
            packet.m_lat = 51385460;
            // The preset status and latitude are overwritten with 0, so the reader writes a no-fix
            // packet instead of leaving old data.
            Assert.Equal(0, reader.getGPSData(packet));
            Assert.Equal(0, packet.m_status);
            Assert.Equal(0, packet.m_lat);
            Assert.Equal(0, reader.getPacketCount());
        }
    }
}
