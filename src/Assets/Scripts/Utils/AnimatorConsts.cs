using System;
using System.Collections.Generic;
using UnityEngine;

// Global namespace, as its callers name it (several without any using).
// Animator parameter and trigger names, and their hashes (Animator.StringToHash of the name) for the
// Animator.Set*/TrySet* calls.
public static class AnimatorConsts
{
    public enum AnimatorParameterName
    {
        Armor,
        ArmyOccupying,
        ArmyWon,
        Ascend,
        Attack,
        BallEnter,
        BallExit,
        BumpCurrencyIcon,
        BurrowEnter,
        BurrowExit,
        CardIn,
        ChangeProgressBarColorToBlue,
        CloseNarratorPopup,
        Descend,
        Destroyed,
        Die,
        DisplayRewardedItem,
        Fire,
        ForceClosed,
        ForceEmpty,
        FromLeaderboardsHoldToRewards,
        FromLeaderboardsToHold,
        FromRewardsHoldToLeaderboards,
        HandpointerClick,
        HandpointerClickAndHold,
        HandpointerSwipeLeft,
        HandpointerSwipeRight,
        Hide,
        HideUpgradedScreen,
        HumanInfestation,
        Idle,
        In,
        IsCrawlBall,
        IsNukeFlipOver,
        IsShooting,
        IsTargetDetected,
        LeftGoIndicator,
        MonsterOccupying,
        MonstersWon,
        Movement,
        OneStarArmyDefeat,
        OneStarMonsterDefeat,
        OneStarVictory,
        OpenNextHigh,
        OpenNextLow,
        OpenNextMiddle,
        Opened,
        Out,
        PavementLift,
        PavementToss,
        Pickedup,
        Play,
        PreTeleportIn,
        Rage,
        ResetRewardItem,
        ResetScoreScreenState,
        RewardsDelayPassed,
        RewardsModelApplied,
        RoundStartArmy,
        RoundStartMonster,
        Shock,
        ShootFlak,
        Show,
        ShowLeaderboards,
        ShowLeveledUpPoup,
        ShowNarratorPopup,
        ShowUpgradedScreen,
        Sink,
        Smash,
        SmashCrack1,
        SmashCrack2,
        SmashCrack3,
        Spawn,
        Spit,
        StopGoIndicators,
        StopHandpointerClick,
        SummaryIn,
        SummaryOpened,
        SummaryOut,
        SupressMovement,
        SwipeSideToggle,
        TacticalNuke,
        TeleportIn,
        ThreeStar,
        TwoStarArmyDefeat,
        TwoStarMonsterDefeat,
        TwoStarVictory,
        ZeroStarDefeated,
        ZeroStarVictory
    }

    public static readonly Dictionary<AnimatorParameterName, int> AnimatorParameterHashes = CreateHashes();

    private static Dictionary<AnimatorParameterName, int> CreateHashes()
    {
        var hashes = new Dictionary<AnimatorParameterName, int>();
        foreach (AnimatorParameterName parameterName in Enum.GetValues(typeof(AnimatorParameterName)))
        {
            hashes[parameterName] = Animator.StringToHash(parameterName.ToString());
        }

        return hashes;
    }
}
