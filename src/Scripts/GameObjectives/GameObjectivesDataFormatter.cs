namespace Game.Utils
{
    using System.Collections.Generic;
    using System.IO;
    using Data;
    using UnityEngine;

    /// <summary>
    /// Responsible for formatting game objective data for editing
    /// </summary>
    public static class GameObjectivesDataFormatter
    {
        private const string GameObjectivesPrefix = "GameObjectives";
        private const string JsonSuffix = ".json";

        /// <summary>
        /// Dumps all game objective's data as individual json files
        /// </summary>
        public static void DumpGameObjectives(string path)
        {
            // The caller must supply a trailing separator, e.g. "Dumps/" becomes
            // "Dumps/GameObjectives/".
            path += GameObjectivesPrefix + "/";

            if (Directory.Exists(path))
            {
                // Only top-level files are deleted; subdirectories are kept.
                string[] files = Directory.GetFiles(path);
                foreach (string file in files)
                {
                    File.Delete(file);
                }
            }
            else
            {
                Directory.CreateDirectory(path);
            }

            BaseGameObjectiveData[] modifiers = Resources.LoadAll<BaseGameObjectiveData>(GameObjectivesPrefix);

            foreach (BaseGameObjectiveData modifier in modifiers)
            {
                string json = JsonUtility.ToJson(modifier);
                // One file per asset, named after the asset, so assets sharing a name overwrite
                // each other's file.
                string filePath = path + modifier.name + JsonSuffix;
                File.WriteAllText(filePath, json);
            }
        }

        /// <summary>
        /// Attempts to apply a set of game objective datas on the matching game objective game objectives
        /// </summary>
        public static void TryApplyDataOnGameObjectives(Dictionary<string, string> data)
        {
            BaseGameObjectiveData[] gameObjectives = Resources.LoadAll<BaseGameObjectiveData>(GameObjectivesPrefix);

            foreach (BaseGameObjectiveData gameObjective in gameObjectives)
            {
                // The key is the prefix joined directly to the asset name, with no separator and
                // no ".json", e.g. "GameObjectivesFoo". Assets without a key are left unchanged.
                string key = GameObjectivesPrefix + gameObjective.name;
                string json;
                if (!data.TryGetValue(key, out json))
                {
                    continue;
                }

                // Overwrites the loaded asset's fields with those present in the JSON.
                JsonUtility.FromJsonOverwrite(json, gameObjective);
            }
        }
    }
}
