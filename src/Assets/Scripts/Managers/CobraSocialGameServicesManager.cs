/*
 * Wraps SocialGameServicesManager and stores the signed-in social user in a player-prefs field. A
 * stored user makes Init try authentication automatically. A successful authentication overwrites
 * the stored user with the service's current local user, and Disconnect clears it.
 */
using System;
using Assets.Scripts.Data;
using Assets.Scripts.Utils;
using MideRel.SocialGameServices;
using MideRel.SocialGameServices.Converters;
using RSG;
using UnityEngine;

namespace Assets.Scripts.Managers
{
    public static class CobraSocialGameServicesManager
    {
        private const string SocialServiceUserNamePrefabKey = "social_username";

        private static readonly SocialGameServicesManager GameServicesManager;
        private static readonly ClassPlayerPrefField<SocialUserData> SocialServiceLocalUser;

        public static SocialUserData LocalUser { get { return SocialServiceLocalUser.Value; } }

        static CobraSocialGameServicesManager()
        {
            SocialServiceLocalUser = new ClassPlayerPrefField<SocialUserData>(SocialServiceUserNamePrefabKey, null);
            GameServicesManager = new SocialGameServicesManager(StaticConfigurationManager.ConfigurationManager, null);
        }

        /// <summary>
        /// If no user was stored by an earlier successful sign-in, nothing is attempted.
        /// </summary>
        public static void Init()
        {
            if (LocalUser == null)
            {
                return;
            }

            Authenticate();
        }

        public static void Authenticate(Action<bool> callback = null)
        {
            // The stored user is updated before the caller's callback runs, so the callback can
            // already read LocalUser after a success.
            GameServicesManager.TryToAuthenticate(didAuthenticate =>
            {
                AuthenticateCallback(didAuthenticate);
                callback.SafeInvoke(didAuthenticate);
            });
        }

        public static void Disconnect()
        {
            // Only the stored value is cleared, so the next Init skips authentication.
            SocialServiceLocalUser.Value = null;
        }

        private static void AuthenticateCallback(bool didAuthenticate)
        {
            if (!didAuthenticate)
            {
                return;
            }

            SocialServiceLocalUser.Value = new SocialUserData(GameServicesManager.Active.localUser);
        }
    }
}
