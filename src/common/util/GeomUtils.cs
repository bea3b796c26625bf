using System;

namespace selnovia.common.util
{
    /// <summary>
    /// Geometry on polylines in meters: x east, y north.
    /// </summary>
    public static class GeomUtils
    {
        /// <summary>
        /// Walks the polyline from its first point (forward) or its last (backward) and returns
        /// the index of the point that ends the piece in which dist falls: 1..n-1 forward,
        /// n-2..0 backward. Returns -1 when dist is longer than the polyline.
        /// </summary>
        public static int distanceOnPolyline(int[] xs, int[] ys, int n, int dist, bool forward)
        {
            int step = forward ? 1 : -1;
            double walked = 0;
            for (int i = forward ? 1 : n - 2; i >= 0 && i < n; i += step)
            {
                walked += length(xs[i - step], ys[i - step], xs[i], ys[i]);
                if (dist <= walked)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Heading from point 1 to point 2 in whole degrees 0..359, clockwise from north.
        /// </summary>
        public static int calculateAzimuth(int x1, int y1, int x2, int y2)
        {
            double degrees = Math.Atan2(x2 - x1, y2 - y1) * 180 / Math.PI;
            return ((int)Math.Round(degrees) + 360) % 360;
        }

        internal static double length(int x1, int y1, int x2, int y2)
        {
            double dx = x2 - x1;
            double dy = y2 - y1;
            return Math.Sqrt(dx * dx + dy * dy);
        }
    }
}
