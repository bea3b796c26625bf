namespace selnovia.common.repository
{
    /// <summary>
    /// A link of the route: the link that follows it (0 for none) and the meters and seconds from
    /// the link's start to the destination.
    /// </summary>
    public class Link
    {
        public int m_nextLink;
        public int m_distanceToDestination;
        public int m_timeToDestination;

        public virtual void copyTo(Link other)
        {
            other.m_nextLink = this.m_nextLink;
            other.m_distanceToDestination = this.m_distanceToDestination;
            other.m_timeToDestination = this.m_timeToDestination;
        }
    }
}
