/*
 * Stores booleans in PlayerPrefs as the ints 1 and 0, with a named getter and setter pair for the
 * login flag.
 */
using UnityEngine;

namespace Assets.Scripts.Utils
{
    public static class PlayerPrefUtil
    {
        private const string WAS_LOGGED_IN_TO_FACEBOOK = "WasLoggedInToFacebook";
        public static bool GetBoolean(string key, bool defaultValue = false)
        {
            // Only a stored 1 reads as true; any other stored int reads as false.
            return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
        }

        #region Getters and Setters

        public static void SetBoolean(string key, bool value)
        {
            PlayerPrefs.SetInt(key, value ? 1 : 0);
            // Saving on every set writes to disk at once instead of waiting for the usual save on
            // exit.
            PlayerPrefs.Save();
        }

        public static void SetWasLoggedInToFacebook(bool isLoggedIn)
        {
            SetBoolean(WAS_LOGGED_IN_TO_FACEBOOK, isLoggedIn);
        }

        public static bool GetWasLoggedInToFacebook()
        {
            return GetBoolean(WAS_LOGGED_IN_TO_FACEBOOK, false);
        }

        #endregion
    }
}
