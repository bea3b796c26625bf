/*
 * Tests DemoGPSReader by driving it in real time over a small fixed route and checking the
 * positions, headings, velocities and statuses it reports. Expected positions are projected with
 * the same TopologyUtil the reader gets, so they match to the microdegree. The tests sleep between
 * polls, so they take seconds and depend on the reader's own clock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using selnovia.common.gps;
using selnovia.common.repository;
using selnovia.common.util;
using Xunit;

namespace selnovia.gps.tests
{
    public class DemoGPSReaderTests
    {
        /// <summary>
        /// The host's route: link 1 north, link 2 driven backward (-2) east, link 3 south with
        /// the destination 10 m along it.
        /// </summary>
        private class RouteRepository : IRepository
        {
            /// <summary>
            /// The route in meters: link 1 runs from (0,0) to (0,20). Link 2's polyline runs from
            /// (20,20) to (0,20), and as -2 it is driven from (0,20) eastward. Link 3 runs from
            /// (20,20) to (20,0). DISTANCES follow from this: 20 + 20 + 10 = 50 from link 1's
            /// start, 20 + 10 = 30 from link -2's start, and 10 on link 3.
            /// </summary>
            private static readonly int[] IDS = { 1, -2, 3 };
            private static readonly int[] DISTANCES = { 50, 30, 10 };
            private static readonly int[] TIMES = { 5, 3, 1 };
            private static readonly int[][] XS = { new[] { 0, 0 }, new[] { 20, 0 }, new[] { 20, 20 } };
            private static readonly int[][] YS = { new[] { 0, 20 }, new[] { 20, 20 }, new[] { 20, 0 } };

            /// <summary>
            /// Public so a test can set the origin to 0, the no-route value, and back to 1.
            /// </summary>
            public int m_originLinkID = 1;
            /// <summary>
            /// False makes every fillSegment call fail, which gives a route with no polylines.
            /// </summary>
            public bool m_hasSegments = true;

            public virtual int getOriginLinkID()
            {
                return this.m_originLinkID;
            }

            public virtual int getOriginLinkPosition()
            {
                // Puts the origin 5 m along link 1, at grid point (0, 5).
                return 5;
            }

            public virtual int fillLink(int linkID, Link link)
            {
                int i = Array.IndexOf(IDS, linkID);
                if (i < 0)
                {
                    return 0;
                }
                link.m_nextLink = i + 1 < IDS.Length ? IDS[i + 1] : 0;
                link.m_distanceToDestination = DISTANCES[i];
                link.m_timeToDestination = TIMES[i];
                return 1;
            }

            public virtual int fillSegment(int linkID, Segment segment)
            {
                if (!this.m_hasSegments)
                {
                    return 0;
                }
                // Matching on the absolute ID lets -2 and 2 find the same polyline.
                int i = Array.FindIndex(IDS, id => Math.Abs(id) == Math.Abs(linkID));
                segment.m_xPoints = XS[i];
                segment.m_yPoints = YS[i];
                segment.m_nPoints = XS[i].Length;
                return 1;
            }

            public virtual bool isDestinationLink(int linkID)
            {
                return linkID == 3;
            }
        }

        private readonly TopologyUtil m_topoUtil = new TopologyUtil(51385460, -348850);

        /// <summary>
        /// Gives the expected lat and lon of a grid point in millionths of a degree.
        /// </summary>
        private int[] geo(int x, int y)
        {
            int[] result = new int[2];
            this.m_topoUtil.projectMetersToGeo(x, y, result);
            return result;
        }

        private static void assertAt(int[] expected, GPSPacket packet)
        {
            Assert.Equal(expected[0], packet.m_lat);
            Assert.Equal(expected[1], packet.m_lon);
        }

        [Fact]
        public void DrivesTheRouteToTheDestination()
        {
            DemoGPSReader reader = new DemoGPSReader(new RouteRepository(), this.m_topoUtil);
            GPSPacket packet = new GPSPacket();
            Assert.True(reader.initRoute());
            // Before any time passes, the reader has one packet at the origin with status 1 and
            // heading 0, north along link 1.
            Assert.Equal(1, reader.getGPSData(packet));
            Assert.Equal(1, packet.m_status);
            Assert.Equal(0, packet.m_heading);
            assertAt(this.geo(0, 5), packet);

            // A 1 Hz host: the car speeds up by 5 each second and turns east, then south.
            List<int> headings = new List<int>();
            bool moved = false;
            // Ends after 15 polls, or once the car has moved and stopped again.
            for (int poll = 0; poll < 15 && !(moved && packet.m_velocity == 0); poll++)
            {
                Thread.Sleep(1000);
                int count = reader.getPacketCount();
                Assert.Equal(count, reader.getGPSData(packet));
                Assert.Equal(1, packet.m_status);
                moved |= packet.m_velocity > 0;
                headings.Add(packet.m_heading);
            }
            // Heading 90 shows that link -2 was driven east. The end at (20, 10) facing 180 is 10
            // m along link 3, where DISTANCES puts the destination.
            Assert.Contains(90, headings);
            Assert.Equal(180, packet.m_heading);
            Assert.Equal(3, packet.m_source);
            Assert.Equal(0, packet.m_velocity);
            assertAt(this.geo(20, 10), packet);
        }

        [Fact]
        public void AHostPollingEvery100MillisecondsSpeedsUpAndMoves()
        {
            DemoGPSReader reader = new DemoGPSReader(new RouteRepository(), this.m_topoUtil);
            GPSPacket packet = new GPSPacket();
            Assert.True(reader.initRoute());
            for (int poll = 0; poll < 15; poll++)
            {
                Thread.Sleep(100);
                reader.getGPSData(packet);
            }
            // About 1.5 s of 100 ms polls must already give a velocity above 30 and a latitude
            // north of the origin, since link 1 runs north.
            Assert.True(packet.m_velocity > 30);
            Assert.True(packet.m_lat > this.geo(0, 5)[0]);
        }

        [Fact]
        public void NoRouteBadOriginMissingSegmentAndCancel()
        {
            RouteRepository broken = new RouteRepository();
            broken.m_hasSegments = false;
            DemoGPSReader brokenReader = new DemoGPSReader(broken, this.m_topoUtil);
            GPSPacket packet = new GPSPacket();
            // Without polylines the route cannot be set up, and the test expects status 6.
            brokenReader.initRoute();
            brokenReader.getGPSData(packet);
            Assert.Equal(6, packet.m_status);

            RouteRepository repository = new RouteRepository();
            DemoGPSReader reader = new DemoGPSReader(repository, this.m_topoUtil);
            // A reader that never ran initRoute returns count 0 and status 5.
            Assert.Equal(0, reader.getGPSData(packet));
            Assert.Equal(5, packet.m_status);

            repository.m_originLinkID = 0;
            // Origin link 0 means no route, so initRoute returns false and status 6 follows.
            Assert.False(reader.initRoute());
            reader.getGPSData(packet);
            Assert.Equal(6, packet.m_status);

            repository.m_originLinkID = 1;
            Assert.True(reader.initRoute());
            Thread.Sleep(1000);
            reader.getGPSData(packet);
            Assert.Equal(50, packet.m_velocity);
            // Time counts from the failed route, not from -1.
            Assert.InRange(packet.m_time, 1000, 5000);
            // After cancelRoute the car stands at the origin with velocity 0, yet packets keep
            // coming: the count grows by one over the next 150 ms.
            reader.cancelRoute();
            Thread.Sleep(150);
            int count = reader.getGPSData(packet);
            Assert.Equal(0, packet.m_velocity);
            assertAt(this.geo(0, 5), packet);
            Thread.Sleep(150);
            Assert.Equal(count + 1, reader.getGPSData(packet));
            assertAt(this.geo(0, 5), packet);
        }
    }
}
