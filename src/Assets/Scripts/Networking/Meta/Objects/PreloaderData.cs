using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Managers;
using Assets.Scripts.Notifications;
using Beebyte.Obfuscator;
using MideRel.Utils;
using RSG;
using UnityEngine;

namespace Assets.Scripts.Networking.Meta.Objects
{
    /// <summary>
    /// The data the client reads at start-up, before logging in, from the configuration repository
    /// (SharedConfiguration.ConfigurationJsonRepositoryUrl/preloader.json): whether the game is under maintenance, the
    /// log messages not to report, local notification texts and the in-game score combo settings. Each LoadData
    /// downloads the current file; when there is no repository or the web request fails, the defaults are used (not
    /// under maintenance, no overrides), so the flow goes on to the login.
    /// </summary>
    [Skip]
    public class PreloaderData
    {
        private const string PreloaderDataFileName = "preloader.json";

        public bool IsMaintaneceMode { get; set; }

        public string[] LogBlacklist { get; set; } = new string[0];

        public Dictionary<string, NotificationText> LocalNotifications { get; set; }

        public Dictionary<string, float> ComboSlidingWindows { get; set; } = new Dictionary<string, float>();

        public Dictionary<string, int[]> ComboLevels { get; set; } = new Dictionary<string, int[]>();

        public Dictionary<string, string[]> ComboTexts { get; set; } = new Dictionary<string, string[]>();

        public static IPromise<PreloaderData> LoadData()
        {
            var promise = new Promise<PreloaderData>();
            JBMonoHelper.HelperGameObject.StartCoroutine(DownloadData(promise));
            return promise;
        }

        private static IEnumerator DownloadData(Promise<PreloaderData> promise)
        {
            var repositoryUrl = StaticConfigurationManager.SharedConfiguration.ConfigurationJsonRepositoryUrl;
            if (string.IsNullOrEmpty(repositoryUrl))
            {
                Debug.LogWarning("No configuration repository to load the preloader data from, using the defaults");
                promise.Resolve(new PreloaderData());
                yield break;
            }

            var url = string.Format("{0}/{1}", repositoryUrl.TrimEnd('/'), PreloaderDataFileName);
            using (var www = new WWW(url))
            {
                yield return www;

                PreloaderData data = null;
                if (string.IsNullOrEmpty(www.error))
                {
                    data = JsonUtil.Deserialize<PreloaderData>(www.text);
                }

                if (data == null)
                {
                    Debug.LogWarningFormat("Failed to load the preloader data from {0} ({1}), using the defaults", url, www.error);
                    data = new PreloaderData();
                }

                promise.Resolve(data);
            }
        }
    }
}
