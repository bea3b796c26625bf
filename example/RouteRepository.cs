using System;
using selnovia.common.repository;

namespace selnovia.example
{
    /// <summary>
    /// The host's route, about 200 m: link 10 north then north-east (90 m), link 20 driven
    /// backward (-20) east (60 m), and link 30 south (50 m), with the destination at its end.
    /// </summary>
    public class RouteRepository : IRepository
    {
        private static readonly int[] LINKS = { 10, -20, 30 };
        private static readonly int[] DISTANCES = { 200, 110, 50 };
        private static readonly int[] SECONDS = { 20, 11, 5 };
        private static readonly int[][] XS = { new[] { 0, 0, 30 }, new[] { 90, 30 }, new[] { 90, 90 } };
        private static readonly int[][] YS = { new[] { 0, 40, 80 }, new[] { 80, 80 }, new[] { 80, 30 } };

        public virtual int getOriginLinkID()
        {
            return LINKS[0];
        }

        public virtual int getOriginLinkPosition()
        {
            return 0;
        }

        public virtual int fillLink(int linkID, Link link)
        {
            int i = Array.IndexOf(LINKS, linkID);
            if (i < 0)
            {
                return 0;
            }
            link.m_nextLink = i + 1 < LINKS.Length ? LINKS[i + 1] : 0;
            link.m_distanceToDestination = DISTANCES[i];
            link.m_timeToDestination = SECONDS[i];
            return 1;
        }

        /// <summary>
        /// A link's polyline is the same in both directions; the sign tells the reader which end
        /// to start from.
        /// </summary>
        public virtual int fillSegment(int linkID, Segment segment)
        {
            int i = Array.FindIndex(LINKS, id => Math.Abs(id) == Math.Abs(linkID));
            if (i < 0)
            {
                return 0;
            }
            segment.m_xPoints = XS[i];
            segment.m_yPoints = YS[i];
            segment.m_nPoints = XS[i].Length;
            return 1;
        }

        public virtual bool isDestinationLink(int linkID)
        {
            return linkID == LINKS[LINKS.Length - 1];
        }
    }
}
