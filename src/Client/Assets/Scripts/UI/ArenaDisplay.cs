/*
 * Fills an arena badge from one arena number: the upper-cased display name, a "Class N" label and
 * the rank sprite. For example, arena 3 shows "Class 3".
 */
using Assets.Scripts.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class ArenaDisplay : MonoBehaviour
    {
        [SerializeField]
        private Text _arenaText;
        [SerializeField]
        private Text _classText;
        [SerializeField]
        private Image _arenaImage;
        
        public void SetArena(int arena)
        {
            _arenaText.text = MonoSingleton<DisplayNameManager>.instance.GetArenaName(arena).ToUpper();
            _classText.text = $"Class {arena}";
            _arenaImage.sprite = MonoSingleton<SpriteManager>.instance.GetRankImage(arena);
        }
    }
}
