using Autodesk.Connectivity.Extensibility.Framework;

namespace Autodesk.Connectivity.WebServicesTools
{
    /// <summary>
    /// Container for all the security related information needed to make web service calls, letting the client
    /// say who they are, and provide information about how to take relevant action.  Using an instance of this
    /// object is meant to be the preferred way of providing credentials for a user on a per-service or per-request basis.
    /// </summary>
    public class SecurityHeaderInfo
    {
        /// <summary>
        /// Creates a new object representing a non-anonymous user.  Most often this describes an actual user in the system.
        /// </summary>
        /// <param name="userId">The user's internal ID, not the user's login ID</param>
        /// <param name="ticket">The ticket of the user, sometimes also called the session ID</param>
        public SecurityHeaderInfo(long userId, string ticket)
        {
            this.UserId = userId;
            this.Ticket = ticket;
            // Set explicitly rather than inferred from the values, so a zero user ID or a null
            // ticket still counts as a non-anonymous user.
            this.IsAnonymous = false;
        }

        /// <summary>
        /// Creates a new object representing an anonymous user.
        /// </summary>
        public SecurityHeaderInfo()
        {
            // UserId stays 0 and Ticket stays null here; check IsAnonymous rather than those
            // values to tell the two cases apart.
            this.IsAnonymous = true;
        }

        /// <summary>
        /// The user ID, not login ID.
        /// </summary>
        public long UserId { get; private set; }

        /// <summary>
        /// The ticket, sometimes called the session ID
        /// </summary>
        public string Ticket { get; private set; }

        /// <summary>
        /// Whether the user is anonymous
        /// </summary>
        public bool IsAnonymous { get; private set; }
    }
}
