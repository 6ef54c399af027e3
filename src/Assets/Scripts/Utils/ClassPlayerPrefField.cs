using MideRel.Utils;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    // An object kept as JSON in PlayerPrefs under one key; reads the default until a value was set, and setting
    // null removes the key.
    public class ClassPlayerPrefField<T> where T : class
    {
        private readonly string _key;
        private readonly T _defaultValue;

        public ClassPlayerPrefField(string key, T defaultValue)
        {
            _key = key;
            _defaultValue = defaultValue;
        }

        public T Value
        {
            get
            {
                if (!PlayerPrefs.HasKey(_key))
                {
                    return _defaultValue;
                }

                return JsonUtil.Deserialize<T>(PlayerPrefs.GetString(_key)) ?? _defaultValue;
            }
            set
            {
                if (value == null)
                {
                    PlayerPrefs.DeleteKey(_key);
                }
                else
                {
                    PlayerPrefs.SetString(_key, JsonUtil.Serialize(value));
                }

                PlayerPrefs.Save();
            }
        }
    }
}
