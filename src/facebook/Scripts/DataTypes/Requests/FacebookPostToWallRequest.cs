using System;

namespace MideRel.Facebook.DataTypes.Requests
{
	/// <summary>
	/// Defines a Post To Wall Request.
	/// </summary>
	public class FacebookPostToWallRequest
	{

	    /// <summary>
	    /// Leaves every property null, while the other constructor defaults the optional fields to
	    /// empty strings.
	    /// </summary>
	    public FacebookPostToWallRequest()
	    {
	    }

        /// <summary>
        /// Initializes a new instance of the <see cref="FacebookPostToWallRequest"/> class.
        /// </summary>
        /// <param name="friendId">Friend I.</param>
        /// <param name="link">Link.</param>
        /// <param name="linkName">Link name.</param>
        /// <param name="linkCaption">Link caption.</param>
        /// <param name="linkDescription">Link description.</param>
        /// <param name="imageUrl">Image URL.</param>
        public FacebookPostToWallRequest(
            string friendId,
            string link,
            string linkName,
            string linkCaption,
            string linkDescription,
            string imageUrl,
            string mediaSource = "",
            string actionName = "",
            string actionUrl = "",
            string reference = "")
	    {
	        // The last four parameters default to empty strings rather than null.
	        FriendId = friendId;
	        // If set, Link must be an absolute URI. LinkUri passes it to new Uri(string), which
	        // throws UriFormatException for relative or malformed text. Null or empty gives a null
	        // Uri.
	        Link = link;
	        LinkName = linkName;
	        LinkCaption = linkCaption;
	        LinkDescription = linkDescription;
	        // The same rule applies to ImageUrl: ImageUri throws on a relative or malformed value
	        // and returns null for null or empty.
	        ImageUrl = imageUrl;
            MediaSource = mediaSource;
	        ActionName = actionName;
	        ActionUrl = actionUrl;
	        Reference = reference;
	    }

	    /// <summary>
	    /// Gets or sets the friend identifier the post shoudl be directed towards
	    /// for the post be done to a friends wall.
	    /// </summary>
	    /// <value>The friend identifier.</value>
	    public string FriendId { get; set; }

	    /// <summary>
	    /// Gets or sets the link.
	    /// </summary>
	    /// <value>The link.</value>
	    public string Link { get; set; }

	    /// <summary>
	    /// Returns Link as Uri.
	    /// </summary>
        public Uri LinkUri { get { return !string.IsNullOrEmpty(Link) ? new Uri(Link) : null; } }

	    /// <summary>
	    /// Gets or sets the name of the link.
	    /// </summary>
	    /// <value>The name of the link.</value>
	    public string LinkName { get; set; }

	    /// <summary>
	    /// Gets or sets the link caption.
	    /// </summary>
	    /// <value>The link caption.</value>
	    public string LinkCaption { get; set; }

	    /// <summary>
	    /// Gets or sets the link description.
	    /// </summary>
	    /// <value>The link description.</value>
	    public string LinkDescription { get; set; }

		/// <summary>
		/// Gets or sets the image URL.
		/// </summary>
		/// <value>The image URL.</value>
		public string ImageUrl { get; set; }


	    /// <summary>
	    /// Returns ImageUrl as Uri.
	    /// </summary>
        public Uri ImageUri { get { return !string.IsNullOrEmpty(ImageUrl) ? new Uri(ImageUrl) : null; } }

	    /// <summary>
        /// Gets or sets the media source.
        /// </summary>
        /// <value>The media source.</value>
        public string MediaSource { get; set; }

	    /// <summary>
        /// Gets or sets the name of the action.
        /// </summary>
        /// <value>The name of the action.</value>
        public string ActionName { get; set; }


        /// <summary>
        /// Gets or sets the action URL.
        /// </summary>
        /// <value>The action URL.</value>
        public string ActionUrl { get; set; }

	    /// <summary>
        /// Gets or sets the reference.
        /// </summary>
        /// <value>The reference.</value>
        public string Reference { get; set; }

	}
}
