/*
 * Counts new and upgradeable abilities, split into monster and army groups, and turns those counts
 * plus the available chest count into top-bar badges. New-ability counts change one ability at a
 * time through CountNewAbilities, NewAbilityAdded and NewAbilityRemoved. Upgradeable counts are
 * rebuilt in full by CountUpgradableAbilites. UpdateNotifications only pushes the cached counts to
 * the badges, so counting has to happen before it. Store redemption events recount upgradeable
 * abilities and refresh every badge.
 */
using System.Collections.Generic;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Objects.Store;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using UnityEngine;

public class MetaTopBarNotificationManager : MonoSingleton<MetaTopBarNotificationManager>
{
    private const string PLAYERPREFS_UPGRADE_NOTIFICATION_DATA = "upgradeNotificationData";

    #region Serialized
    /// <summary>
    /// The two upgrade badges show a number, while the two new-ability badges and the chest badge
    /// show only an icon.
    /// </summary>
    [SerializeField] private NotificationUI _monsterUprgadesNotification;
    [SerializeField] private NotificationUI _monsterNewNotification;
    
    [SerializeField] private NotificationUI _armyUprgadesNotification;
    [SerializeField] private NotificationUI _armyNewNotification;

    [SerializeField] private NotificationUI _chestsNotification;
    #endregion

    /// <summary>
    /// These new-ability counts can fall below zero if removals outnumber additions, and any
    /// nonzero value still shows the badge.
    /// </summary>
    private int _newMonsterAbilitiesCount;
    private int _newArmyAbilitiesCount;
    /// <summary>
    /// The upgradeable counts are set back to zero and recounted on every CountUpgradableAbilites
    /// call.
    /// </summary>
    private int _upgradeableMonsterAbilitiesCount;
    private int _upgradeableArmyAbilitiesCount;

    protected override void InternalInit()
    {
        //When receiving IAP we most likely received ability levels.
        StoreManager.InnerStorePackageRedeemed -= OnInnerStorePackageRedeemed;
        StoreManager.InnerStorePackageRedeemed += OnInnerStorePackageRedeemed;

        // Removing the handler before adding it keeps a single subscription even if InternalInit
        // runs more than once.
        StoreManager.IapPackageRedeemed -= OnIapPackageRedeemed;
        StoreManager.IapPackageRedeemed += OnIapPackageRedeemed;
    }

    protected override void InternalOnDestroy()
    {
        // Both events are reached through the StoreManager type, so without this they would keep
        // calling handlers on this destroyed instance.
        StoreManager.IapPackageRedeemed -= OnIapPackageRedeemed;
        StoreManager.InnerStorePackageRedeemed -= OnInnerStorePackageRedeemed;
    }


    /// <summary>
    /// Reads the cached counts and the chest count as they are now, and changes none of them.
    /// </summary>
    public void UpdateNotifications()
    {
        SetArmoryNotifications();
        SetMonsteryNotifications();
        SetChestsNotifications();
    }

    private void SetMonsteryNotifications()
    {
        SetNotification(_monsterNewNotification, _newMonsterAbilitiesCount, true);
        SetNotification(_monsterUprgadesNotification, _upgradeableMonsterAbilitiesCount, false);
    }

    private void SetArmoryNotifications()
    {
        SetNotification(_armyNewNotification, _newArmyAbilitiesCount, true);
        SetNotification(_armyUprgadesNotification, _upgradeableArmyAbilitiesCount, false);
    }

    private void SetChestsNotifications()
    {
        SetNotification(_chestsNotification, PlayerMetaStateClientManager.ChestsAvailable, true);
    }

    /// <summary>
    /// A counter of zero hides the badge, and any other value, negative included, shows it. For
    /// example, a counter of 3 with iconOnlyNotification false sets the number to 3 and then shows
    /// the badge.
    /// </summary>
    private void SetNotification(NotificationUI notification, int notficationCounter, bool iconOnlyNotification)
    {
        if (notficationCounter != 0)
        {
            if (iconOnlyNotification)
            {
                SetNotificationWithIcon(notification);
            }
            else
            {
                
                SetNotificationWithNumber(notification, notficationCounter);
            }
        }
        else
        {
            notification.Hide();
        }
    }

    private void SetNotificationWithNumber(NotificationUI notification, int notficationCounter)
    {
        notification.SetNumber(notficationCounter);
        notification.Show();
    }

    private void SetNotificationWithIcon(NotificationUI notification)
    {
        notification.Show();
        notification.SetIconVisability(true);
    }

    /// <summary>
    /// Both counters are reset first, so the result reflects only this list. Duplicate entries are
    /// each counted.
    /// </summary>
    public void CountNewAbilities(List<AbilityType> abilities)
    {
        _newMonsterAbilitiesCount = 0;
        _newArmyAbilitiesCount = 0;
        for (int i = 0; i < abilities.Count; i++)
        {
            AbilityType dynamicAbilityMetadata = abilities[i];
            UpdateNewAbilitiesCount(dynamicAbilityMetadata);
        }
    }

    /// <summary>
    /// This does not refresh the badges, so the caller must call UpdateNotifications to display the
    /// change.
    /// </summary>
    public void NewAbilityAdded(AbilityType ability)
    {
        UpdateNewAbilitiesCount(ability);        
    }

    public void NewAbilityRemoved(AbilityType ability)
    {
        UpdateNewAbilitiesCount(ability, true);
        UpdateNotifications();        
    }

    /// <summary>
    /// Abilities whose unit type is a monster type count toward the monster badge, and all others
    /// count as army. A removal decrements the count instead of incrementing it.
    /// </summary>
    private void UpdateNewAbilitiesCount(AbilityType abilityType, bool removedAbility = false)
    {
        DynamicAbilityMetadata dynamicAbilityMetadataById = DynamicAbilityMetadataManager.GetDynamicAbilityMetadataById(abilityType);
        if (dynamicAbilityMetadataById.UnitType.IsMonsterUnitType())
        {
            if (removedAbility)
            {
                _newMonsterAbilitiesCount--;
            }
            else
            {
                _newMonsterAbilitiesCount++;
            }
        }
        else
        {
            if (removedAbility)
            {
                _newArmyAbilitiesCount--;
            }
            else
            {
                _newArmyAbilitiesCount++;
            }
        }
    }

    public void UpdateAbilityUpgradeNotifications()
    {
        CountUpgradableAbilites();
        UpdateNotifications();
    }

    /// <summary>
    /// An item counts only if it is upgradeable and its upgrade cash cost is no more than the
    /// player's cash. With a cost of 500 and cash of 400, the item is skipped.
    /// </summary>
    public void CountUpgradableAbilites()
    {
        _upgradeableMonsterAbilitiesCount = 0;
        _upgradeableArmyAbilitiesCount = 0;
        for (int i = 0; i < MetaServerWrapper.LoginResponse.Items.Length; i++)
        {
            ArmoryItemData armoryItemData = MetaServerWrapper.LoginResponse.Items[i];
            bool abilityUpgardeable = PlayerMetaStateClientManager.IsAbilityUpgradeable(armoryItemData.Id);

            bool money = armoryItemData.UpgradeData.Cash <= PlayerMetaStateClientManager.ClientInstance.PlayerData.Cash; 
            if(!abilityUpgardeable || !money)
                continue;
            
            DynamicAbilityMetadata dynamicAbilityMetadata = DynamicAbilityMetadataManager.GetDynamicAbilityMetadataById(armoryItemData.Id);
            UpdateUpgradeableAbilitiesCount(dynamicAbilityMetadata);
        }
    }

    private void UpdateUpgradeableAbilitiesCount(DynamicAbilityMetadata dynamicAbilityMetadata)
    {
        if (dynamicAbilityMetadata.UnitType.IsMonsterUnitType())
        {
            _upgradeableMonsterAbilitiesCount++;
        }
        else
        {
            _upgradeableArmyAbilitiesCount++;
        }
    }

    /// <summary>
    /// The response payload is ignored, and only a full recount and refresh is done.
    /// </summary>
    private void OnIapPackageRedeemed(ProcessTransactionResponse response)
    {
        UpdateAbilityUpgradeNotifications();
    }
    
    /// <summary>
    /// The package data, response and trigger data are ignored here as well.
    /// </summary>
    private void OnInnerStorePackageRedeemed(InternalStorePackageData data, BuyInnerPackageResponse response,
        Analytics.Events.Objects.TriggeredByData triggeredByDatadata)
    {
        UpdateAbilityUpgradeNotifications();
    }
}
