/*
 * Shares text on Android through Unity's Java bridge. It builds an ACTION_SEND intent of type
 * text/plain, wraps it in a system chooser and starts that from the current Unity activity.
 * ShareGameInternal creates the intent, has ConfigureShareTextIntent fill in action, type and
 * extras, then launches the chooser. Any Java exception propagates to the base class, which logs
 * it and reports false.
 */
using MideRel.Extensions;
using UnityEngine;

namespace MideRel.ShareGame
{
	public class AndroidShareGameManager : BaseShareGameManager
	{
		// *** PRIVATE CONSTANTS *** //
		private const string INTENT_CLASS_NAME = "android.content.Intent";
		private const string UNITY_PLAYER_ACTIVITY_CLASS_NAME = "com.unity3d.player.UnityPlayer";

		private const string CURRENT_UNITY_ACTIVITY_PROPERTY_NAME = "currentActivity";
		private const string START_ACTIVITY_METHOD_NAME = "startActivity";
		private const string PUT_EXTRA_METHOD_NAME = "putExtra";
		private const string SET_ACTION_METHOD_NAME = "setAction";
		private const string SET_TYPE_METHOD_NAME = "setType";
		private const string CREATE_CHOOSER_METHOD_NAME = "createChooser";
		private const string ACTION_SEND_PROPERTY_NAME = "ACTION_SEND";

		private const string TEXT_MESSAGE_MIME_TYPE = "text/plain";
		private const string EXTRA_SUBJECT_FIELD_NAME = "EXTRA_SUBJECT";
		private const string EXTRA_TITLE_FIELD_NAME = "EXTRA_TITLE";
		private const string EXTRA_TEXT_FIELD_NAME = "EXTRA_TEXT";

		// *** CONSTRUCTORS *** //
		public AndroidShareGameManager()
		{
		}

		// *** PRIVATE METHODS *** //
		private AndroidJavaObject GetCurrentUnityActivity()
		{
			// Reads UnityPlayer's static currentActivity, the activity from which the chooser is
			// started.
			AndroidJavaClass unityActivityClass = new AndroidJavaClass(UNITY_PLAYER_ACTIVITY_CLASS_NAME);
			return unityActivityClass.GetStatic<AndroidJavaObject>(CURRENT_UNITY_ACTIVITY_PROPERTY_NAME);
		}
		
		// *** IMPLEMENTE BaseShareGameManager *** //
		override protected bool ShareGameInternal(string title, string text)
		{
			// The using blocks release the Java-side references to the Intent class and object
			// once the share is launched.
			using (AndroidJavaClass intentClass = new AndroidJavaClass(INTENT_CLASS_NAME))
			using (AndroidJavaObject intentObject = new AndroidJavaObject(INTENT_CLASS_NAME))
			{
				AndroidJavaObject activity = GetCurrentUnityActivity();
				
				ConfigureShareTextIntent(intentClass, intentObject, title, text);
				// The title doubles as the chooser's prompt as well as the intent's subject and
				// title extras.
				using (AndroidJavaObject chooser = intentClass.CallStatic<AndroidJavaObject>(CREATE_CHOOSER_METHOD_NAME, intentObject, title))
				{
					activity.Call(START_ACTIVITY_METHOD_NAME, chooser);
				}
				
				// True means the chooser was started, not that the user completed a share.
				return true;
			}
		}

		private void ConfigureShareTextIntent(AndroidJavaClass intentClass, AndroidJavaObject intentObject, string title, string text)
		{
			// The ACTION_SEND value is read from the Intent class at runtime rather than written
			// out as a string.
			string actionSendConstantValue = intentClass.GetStatic<string>(ACTION_SEND_PROPERTY_NAME);
			// Intent's setAction, setType and putExtra return the intent itself, which is why
			// these are called with an AndroidJavaObject return type.
			intentObject.Call<AndroidJavaObject>(SET_ACTION_METHOD_NAME, actionSendConstantValue);
			intentObject.Call<AndroidJavaObject>(SET_TYPE_METHOD_NAME, TEXT_MESSAGE_MIME_TYPE);

			// An empty or null title skips both the subject and title extras, and an empty or null
			// text skips the text extra, so the intent may carry no extras.
			if (!string.IsNullOrEmpty(title))
			{
				// GetStatic on the intent object reads the static EXTRA_SUBJECT field of its
				// class.
				intentObject.Call<AndroidJavaObject>(PUT_EXTRA_METHOD_NAME, intentObject.GetStatic<string>(EXTRA_SUBJECT_FIELD_NAME), title);
			}

			if (!string.IsNullOrEmpty(title))
			{
				intentObject.Call<AndroidJavaObject>(PUT_EXTRA_METHOD_NAME, intentObject.GetStatic<string>(EXTRA_TITLE_FIELD_NAME), title);
			}

			if (!string.IsNullOrEmpty(text))
			{
				intentObject.Call<AndroidJavaObject>(PUT_EXTRA_METHOD_NAME, intentObject.GetStatic<string>(EXTRA_TEXT_FIELD_NAME), text);
			}
		}
	}
}
