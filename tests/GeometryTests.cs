/*
 * Checks the azimuth, polyline and projection helpers against small hand-worked numbers.
 */
using selnovia.common.repository;
using selnovia.common.util;
using Xunit;

namespace selnovia.gps.tests
{
    public class GeometryTests
    {
        [Fact]
        public void AzimuthInTheFourDirections()
        {
            Assert.Equal(0, GeomUtils.calculateAzimuth(5, 5, 5, 9));
            Assert.Equal(90, GeomUtils.calculateAzimuth(5, 5, 9, 5));
            Assert.Equal(180, GeomUtils.calculateAzimuth(5, 5, 5, 1));
            // West gives atan2(-4, 0) = -90 degrees, and adding 360 before the modulo maps it to
            // 270.
            Assert.Equal(270, GeomUtils.calculateAzimuth(5, 5, 1, 5));
        }

        [Fact]
        public void PointAlongAPolylineForwardAndBackward()
        {
            // 10 m north, then 30 m east.
            Segment segment = new Segment();
            segment.m_xPoints = new[] { 0, 0, 30 };
            segment.m_yPoints = new[] { 0, 10, 10 };
            segment.m_nPoints = 3;

            Assert.Equal(new[] { 0, 4 }, TopologyUtil.getPositionFromLinkDistance(segment, true, 4));
            // Distance 25 passes the first 10 m piece, leaving 15 of the 30 m piece, so the factor
            // is 0.5 and the point is (15, 10).
            Assert.Equal(new[] { 15, 10 }, TopologyUtil.getPositionFromLinkDistance(segment, true, 25));
            Assert.Equal(new[] { 30, 10 }, TopologyUtil.getPositionFromLinkDistance(segment, true, 99));
            Assert.Equal(2, GeomUtils.distanceOnPolyline(segment.m_xPoints, segment.m_yPoints, 3, 25, true));
            Assert.Equal(-1, GeomUtils.distanceOnPolyline(segment.m_xPoints, segment.m_yPoints, 3, 99, true));

            // Backward starts at (30,10). Distance 10 on the 30 m piece gives factor 1/3, so x =
            // 30 - 10 = 20.
            Assert.Equal(new[] { 20, 10 }, TopologyUtil.getPositionFromLinkDistance(segment, false, 10));
            Assert.Equal(new[] { 0, 5 }, TopologyUtil.getPositionFromLinkDistance(segment, false, 35));
            // Walked 30 at index 1 and 40 at index 0, and 35 falls in the second piece, so the
            // result is index 0.
            Assert.Equal(0, GeomUtils.distanceOnPolyline(segment.m_xPoints, segment.m_yPoints, 3, 35, false));
        }

        [Fact]
        public void ProjectsMetersNorthAndEast()
        {
            int[] geo = new int[2];
            // At about 8.993 microdegrees per meter, 1112 m gives 10000.45, which rounds to 10000.
            // Dividing by cos 60 = 0.5 gives 20000.9, which rounds to 20001.
            new TopologyUtil(60000000, 10000000).projectMetersToGeo(1112, 1112, geo);
            // About 111.2 km a degree of latitude, half that a degree of longitude at 60 degrees.
            Assert.Equal(60010000, geo[0]);
            Assert.Equal(10020001, geo[1]);
        }
    }
}
