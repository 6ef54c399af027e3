/*
 * An armory confirm button built on BaseConfirmButton that holds a serialized text label
 * reference.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Lobby.Armory
{
    public class ArmoryConfirmButton : BaseConfirmButton
    {
        [SerializeField]
        private Text _text;

        public void Setup(bool isArmory, bool isAbilitySelection)
        {
            
        }
    }
}
