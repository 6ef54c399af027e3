using Facebook.Unity;

namespace MideRel.Facebook.DataTypes.Requests
{
	/// <summary>
	/// Defines a App Invite and Request call to the Facebook API.
	/// </summary>
	public class FacebookAppInviteRequest
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="FacebookAppInviteRequest"/> class.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="targetIds">Target I.</param>
        /// <param name="title">Title.</param>
        /// <param name="data">Data.</param>
        public FacebookAppInviteRequest(
            string message,
            string[] targetIds,
            string title,
            string data )
		{
		    // The values are stored as given, with no null or empty check. Every property can be
		    // reassigned after construction.
		    Message = message;
		    TargetIds = targetIds;
		    Title = title;
		    Data = data;
		}

        public string Data { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// The array is held by reference, so caller changes to it show up here.
        /// </summary>
        public string[] TargetIds { get; set; }

        public string Title { get; set; }
	}

    /// <summary>
    /// This is a requests that invites facebook users to apps.
    /// It allows you to choose OpenGraph actions as invite buttons.
    /// </summary>
	public class FacebookOGActionInviteRequest : FacebookAppInviteRequest
	{
        /// <summary>
        /// Adds an Open Graph action type and object id to the plain invite fields. The other
        /// fields are passed to the base unchanged.
        /// </summary>
        public FacebookOGActionInviteRequest(
            OGActionType ogActionType,
            string objectId,
            string message,
            string[] targetIds,
            string title,
            string data)
            : base(message, targetIds, title, data)
        {
            OGActionType = ogActionType;
            ObjectId = objectId;
	    }

        /// <summary>
        /// Gets or sets the open graph action type.
        /// </summary>
        /// <value>The open graph action type.</value>
        public OGActionType OGActionType { get; set; }

        /// <summary>
        /// Gets or sets the object identifier.
        /// </summary>
        /// <value>The object identifier.</value>
        public string ObjectId { get; set; }
	}
}
