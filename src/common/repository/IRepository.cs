namespace selnovia.common.repository
{
    /// <summary>
    /// The host's route. A link ID's sign is the direction of travel: a negative ID is the same
    /// link driven backward, and the repository answers for both.
    /// </summary>
    public interface IRepository
    {
        /// <summary>
        /// The link the route starts on; 0 when there is no route.
        /// </summary>
        int getOriginLinkID();

        /// <summary>
        /// Meters from the origin link's start to the origin.
        /// </summary>
        int getOriginLinkPosition();

        /// <summary>
        /// Fills the link's route data; returns 1 on success.
        /// </summary>
        int fillLink(int linkID, Link link);

        /// <summary>
        /// Fills the link's polyline; returns 1 on success.
        /// </summary>
        int fillSegment(int linkID, Segment segment);

        bool isDestinationLink(int linkID);
    }
}
