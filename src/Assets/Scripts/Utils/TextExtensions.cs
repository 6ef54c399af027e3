using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Utils
{
    // Animated texts, run as coroutines of the text component: a text typed out letter by letter, and a number
    // counting up or down to its new value.
    public static class TextExtensions
    {
        public class RunningTextData
        {
            public RunningTextData(string text, float characterDelay, bool ignoreTimeScale, Action onComplete)
            {
                Text = text;
                CharacterDelay = characterDelay;
                IgnoreTimeScale = ignoreTimeScale;
                OnComplete = onComplete;
            }

            public string Text { get; private set; }
            public float CharacterDelay { get; private set; }
            public bool IgnoreTimeScale { get; private set; }
            public Action OnComplete { get; private set; }
        }

        public static Coroutine RunText(this TextMeshProUGUI textComponent, RunningTextData data)
        {
            return textComponent.StartCoroutine(InternalRunText(textComponent, data));
        }

        public static Coroutine RunNumber(this TextMeshProUGUI textComponent, int number, float duration, int fromNumber = 0)
        {
            return textComponent.StartCoroutine(FastTween.Tween(fromNumber, number, duration, (int value) => textComponent.text = value.ToString()));
        }

        public static Coroutine RunNumber(this Text textComponent, int number, float duration, int fromNumber = 0)
        {
            return textComponent.StartCoroutine(FastTween.Tween(fromNumber, number, duration, (int value) => textComponent.text = value.ToString()));
        }

        private static IEnumerator InternalRunText(TextMeshProUGUI textComponent, RunningTextData data)
        {
            string text = data.Text ?? string.Empty;
            for (int length = 1; length <= text.Length; length++)
            {
                textComponent.text = text.Substring(0, length);

                if (data.IgnoreTimeScale)
                {
                    yield return new WaitForSecondsRealtime(data.CharacterDelay);
                }
                else
                {
                    yield return new WaitForSeconds(data.CharacterDelay);
                }
            }

            textComponent.text = text;

            if (data.OnComplete != null)
            {
                data.OnComplete();
            }
        }
    }
}
