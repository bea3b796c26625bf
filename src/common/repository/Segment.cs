namespace selnovia.common.repository
{
    /// <summary>
    /// A link's polyline in meters: x east, y north, m_nPoints points.
    /// </summary>
    public class Segment
    {
        public int[] m_xPoints;
        public int[] m_yPoints;
        public int m_nPoints;
    }
}
