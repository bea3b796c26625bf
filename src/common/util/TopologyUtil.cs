using System;
using selnovia.common.repository;

namespace selnovia.common.util
{
    /// <summary>
    /// Turns the host's meter grid into geographic positions, in millionths of a degree as in
    /// GPSPacket, around the point where the grid has x = 0, y = 0.
    /// </summary>
    public class TopologyUtil
    {
        private const double EARTH_RADIUS = 6371000; // meters
        private const double MICRODEGREES_PER_RADIAN = 180000000 / Math.PI;

        public int m_originLat;
        public int m_originLon;

        public TopologyUtil(int originLat, int originLon)
        {
            this.m_originLat = originLat;
            this.m_originLon = originLon;
        }

        /// <summary>
        /// Fills geo[0] with the latitude and geo[1] with the longitude of the point x meters east
        /// and y meters north of the origin (a local equirectangular projection on a sphere).
        /// </summary>
        public virtual void projectMetersToGeo(int x, int y, int[] geo)
        {
            double cosLat = Math.Cos(this.m_originLat / MICRODEGREES_PER_RADIAN);
            geo[0] = this.m_originLat + (int)Math.Round(y / EARTH_RADIUS * MICRODEGREES_PER_RADIAN);
            geo[1] = this.m_originLon + (int)Math.Round(x / (EARTH_RADIUS * cosLat) * MICRODEGREES_PER_RADIAN);
        }

        /// <summary>
        /// Returns {x, y}, the point dist meters along the polyline from its first point (forward)
        /// or its last (backward); a distance past the end gives the end point, and a segment
        /// with no points gives null.
        /// </summary>
        public static int[] getPositionFromLinkDistance(Segment segment, bool forward, int dist)
        {
            int n = segment.m_nPoints;
            if (n < 1)
            {
                return null;
            }

            int[] xs = segment.m_xPoints;
            int[] ys = segment.m_yPoints;
            int step = forward ? 1 : -1;
            double left = dist;
            for (int end = forward ? 1 : n - 2; end >= 0 && end < n; end += step)
            {
                int start = end - step;
                double pieceLength = GeomUtils.length(xs[start], ys[start], xs[end], ys[end]);
                if (left <= pieceLength)
                {
                    double part = pieceLength > 0 ? left / pieceLength : 0;
                    return new int[]
                    {
                        xs[start] + (int)Math.Round((xs[end] - xs[start]) * part),
                        ys[start] + (int)Math.Round((ys[end] - ys[start]) * part)
                    };
                }
                left -= pieceLength;
            }

            int last = forward ? n - 1 : 0;
            return new int[] { xs[last], ys[last] };
        }
    }
}
