/*
 * Shares text on iOS by passing a sequential-layout struct to a native function linked into the
 * app. The text and title go in as text and subject, and url and image as empty strings.
 */
using System.Runtime.InteropServices;
using UnityEngine;


namespace MideRel.ShareGame
{
	public class IOSShareGameManager : BaseShareGameManager
	{
		// *** PRIVATE CONSTANTS *** //
		[StructLayout (LayoutKind.Sequential)]
		private struct SocialSharingStruct {
			public string text;
			public string url;
			public string image;
			public string subject;
		};

		/// <summary>
		/// "__Internal" binds to native code statically linked into the app binary rather than to a
		/// separate library.
		/// </summary>
		[DllImport("__Internal")]
		private static extern void showSocialSharing(ref SocialSharingStruct conf);

		// *** CONSTRUCTOR *** //
		public IOSShareGameManager () : base()
		{
		}

		protected override bool ShareGameInternal(string title, string text)
		{
			var sc = new SocialSharingStruct
			{
				text = text,
				subject = title,
				url = string.Empty,
				image = string.Empty
			};

			showSocialSharing(ref sc);
			// Returns true once the native call returns, with no result from the native side.
			return true;
		}
	}
}
