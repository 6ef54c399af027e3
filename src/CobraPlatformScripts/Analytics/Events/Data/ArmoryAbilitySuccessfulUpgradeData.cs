using System.Collections.Generic;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Responses;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events.Data
{
    // An ability upgrade the meta server accepted: its price, the server's answer and the attributes it raised.
    [Skip]
    public class ArmoryAbilitySuccessfulUpgradeData
    {
        public ArmoryAbilitySuccessfulUpgradeData(UpgradeData upgradeData, UpgradeItemResponse upgradeItemResponse, List<ArmoryAbilityAttributeUpgradeData> armoryAbilityAttributeDatas)
        {
            UpgradeData = upgradeData;
            UpgradeItemResponse = upgradeItemResponse;
            ArmoryAbilityAttributeDatas = armoryAbilityAttributeDatas ?? new List<ArmoryAbilityAttributeUpgradeData>();
        }

        public UpgradeData UpgradeData
        {
            get; private set;
        }

        public UpgradeItemResponse UpgradeItemResponse
        {
            get; private set;
        }

        public List<ArmoryAbilityAttributeUpgradeData> ArmoryAbilityAttributeDatas
        {
            get; private set;
        }
    }
}
