/*
 * Feeds raw NMEA text to NMEAParser and checks the packet fields and counts it produces. Each test
 * covers cycles of GGA, GSA and RMC sentences, sentences with and without checksums, void fixes,
 * hemispheres, other talkers and short sentences.
 */
using System.Text;
using selnovia.common.gps;
using Xunit;

namespace selnovia.gps.tests
{
    public class NMEAParserTests
    {
        /// <summary>
        /// The first two sentences are a GGA and a GSA, and the RMC after them completes the first
        /// packet.
        /// </summary>
        private const string CYCLE =
            "$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47\r\n" +
            "$GPGSA,A,3,04,05,,09,12,,,24,,,,,2.5,1.3,2.1*39\r\n" +
            "$GPRMC,123519.500,A,5123.1276,N,00020.9310,W,022.4,084.4,230394,003.1,W*6F\r\n";

        private static void feed(NMEAParser parser, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            parser.parseNMEA((sbyte[])(object)bytes, bytes.Length);
        }

        [Fact]
        public void ParsesOneCycleIntoAPacket()
        {
            NMEAParser parser = new NMEAParser();
            feed(parser, CYCLE);

            GPSPacket packet = new GPSPacket();
            Assert.Equal(1, parser.getGPSData(packet));
            // The RMC time 12:35:19.500 gives 12*3600 + 35*60 + 19.5 = 45319.5 s, which is
            // 45319500 ms.
            Assert.Equal(45319500, packet.m_time);
            Assert.Equal(1, packet.m_status);
            // 51 degrees 23.1276 minutes is 51 + 23.1276/60 = 51.38546, which gives 51385460.
            // 20.9310 minutes west is -0.34885, which gives -348850.
            Assert.Equal(51385460, packet.m_lat);
            Assert.Equal(-348850, packet.m_lon);
            Assert.Equal(115, packet.m_velocity);
            Assert.Equal(84, packet.m_heading);
            Assert.Equal(8, packet.m_numberOfSatellites);
            // GGA altitude 545.4 becomes 545, and the later -12.5 becomes -12.
            Assert.Equal(545, packet.m_altitude);
            Assert.Equal(1, packet.m_HDOP);
            Assert.Equal(0, packet.m_posAccuracy);
        }

        [Fact]
        public void StatusHemispheresAccuracyCodeAndOtherTalkers()
        {
            NMEAParser parser = new NMEAParser();
            GPSPacket packet = new GPSPacket();
            feed(parser, CYCLE);

            // GGA and GSA of this cycle; a void RMC in the southern and eastern hemispheres.
            feed(parser, "$GPGGA,123520,4807.038,N,01131.000,E,1,08,0.9,-12.5,M,46.9,M,,*56\r\n");
            feed(parser, "$GPGSA,A,3,04,05,,09,12,,,24,,,,,2.5,10250,2.1*23\r\n");
            feed(parser, "$GPRMC,123520.500,V,4000.0000,S,01000.0000,E,000.0,000.0,230394,003.1,W*7E\r\n");
            // The second cycle raises the count to 2.
            Assert.Equal(2, parser.getPacketCount());
            parser.getGPSData(packet);
            // The void V status gives 2, against 1 for A.
            Assert.Equal(2, packet.m_status);
            // South makes the latitude negative, and east keeps the longitude positive.
            Assert.Equal(-40000000, packet.m_lat);
            Assert.Equal(10000000, packet.m_lon);
            Assert.Equal(-12, packet.m_altitude);
            // A GSA that reads 10250 where the first cycle had 1.3 gives HDOP -1 and posAccuracy
            // 250.
            Assert.Equal(-1, packet.m_HDOP);
            Assert.Equal(250, packet.m_posAccuracy);

            // Another talker is ignored, and the GGA of the last cycle does not carry over.
            feed(parser, "$GNRMC,123521.000,A,4000.0000,S,01000.0000,E,010.0,090.0,230394,003.1,W*7F\r\n");
            // A GNRMC sentence from another talker leaves the count at 2.
            Assert.Equal(2, parser.getPacketCount());
            feed(parser, "$GPRMC,123519.500,A,5123.1276,N,00020.9310,W,022.4,084.4,230394,003.1,W*6F\r\n");
            Assert.Equal(3, parser.getGPSData(packet));
            Assert.Equal(1, packet.m_status);
            // An RMC alone still makes packet 3, with altitude 0 because the previous GGA is not
            // reused.
            Assert.Equal(0, packet.m_altitude);
        }

        [Fact]
        public void SentencesWithoutChecksumsInOneBufferAndMissingFields()
        {
            NMEAParser parser = new NMEAParser();
            GPSPacket packet = new GPSPacket();
            // Two sentences without checksums in one buffer, and an RMC cut off after its
            // longitude hemisphere, still give packet 1.
            feed(parser, "$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,\r\n" +
                "$GPRMC,123519.500,A,5123.1276,N,00020.9310,W\r\n");
            Assert.Equal(1, parser.getGPSData(packet));
            Assert.Equal(545, packet.m_altitude);
            Assert.Equal(-348850, packet.m_lon);

            // A shorter RMC without E/W does not take the W of the one before.
            feed(parser, "$GPRMC,123520.500,A,5123.1276,N,00020.9310\r\n");
            Assert.Equal(2, parser.getGPSData(packet));
            // With no E/W field the longitude stays positive rather than taking the previous W.
            Assert.Equal(348850, packet.m_lon);
        }
    }
}
