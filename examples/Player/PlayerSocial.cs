// A player's taps for the friends and squads of a run across processes (Program's --invite, --join, --squad and
// --accept-squad): the lobby's name popup, an invite link followed, the friends panel's Join and squad invite, the
// round's squad invite popup.
using System.Linq;
using System.Net.Http;
using System.Text;
using Assets.Scripts.Lobby;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.UI;
using Assets.Scripts.UI.Lobby;
using Assets.Scripts.UI.Social;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;

public static class PlayerSocial
{
    // The name popup the lobby shows a player without a name: saved with the name it offers.
    public static void SaveOfferedName()
    {
        var enterName = Object.FindObjectOfType<EnterNameCanvas>();
        if (enterName != null && enterName.gameObject.activeSelf)
            PlayerScenes.Get<Button>(enterName, "_confirmButton").onClick.Invoke();
    }

    // The player opens a friend's invite link (the link its friends panel shares) while logged in.
    public static void FollowInvite(string link)
    {
        using (var http = new HttpClient())
        {
            var request = "{\"SessionToken\":\"" + MetaServerWrapper.LoginResponse.SessionToken + "\"}";
            var answer = http.PostAsync(link, new StringContent(request, Encoding.UTF8, "application/json")).Result;
            Debug.Log("Followed the invite link " + link + ": " + answer.Content.ReadAsStringAsync().Result);
        }
    }

    private static FriendRowElement[] OpenFriends(int frames)
    {
        MonoSingleton<LobbyUI>.instance.transform.Find("FriendsButton").GetComponent<Button>().onClick.Invoke();
        PlayerStart.RunUntil(() => Object.FindObjectsOfType<FriendRowElement>().Length > 0, frames);
        return Object.FindObjectsOfType<FriendRowElement>();
    }

    private static FriendConnectivityStatusType? StatusOf(FriendRowElement row)
    {
        return (PlayerScenes.Get<BaseFriendData>(row, "_friendData") as ConnectedFriendData)?.Status;
    }

    // Join on the row of a friend who is in a game.
    public static void JoinFriendInGame(int frames)
    {
        var row = OpenFriends(frames).FirstOrDefault(r => StatusOf(r) == FriendConnectivityStatusType.InGame);
        Debug.Log(row == null ? "No friend in a game to join" : "Joining " + PlayerScenes.Get<BaseFriendData>(row, "_friendData").Name);
        if (row != null)
            PlayerScenes.Get<Button>(row, "_joinGameButton").onClick.Invoke();
    }

    // Invites the first friend online or in a game to a squad; true once the friend accepted ("Squad created").
    public static bool InviteFriendToSquad(int frames)
    {
        var row = OpenFriends(frames).FirstOrDefault(r => StatusOf(r) == FriendConnectivityStatusType.Online || StatusOf(r) == FriendConnectivityStatusType.InGame);
        if (row == null)
        {
            Debug.Log("No friend to invite to a squad");
            return false;
        }

        PlayerScenes.Get<Button>(row, "_inviteSquadButton").onClick.Invoke();
        return PlayerStart.RunUntil(() => MonoSingleton<WaitingCanvas>.instance != null && MonoSingleton<WaitingCanvas>.instance.gameObject.activeSelf
            && PlayerScenes.Get<TextAdapter>(MonoSingleton<WaitingCanvas>.instance, "_waitingText").text == PlayerScenes.Get<string>(MonoSingleton<WaitingCanvas>.instance, "_squadCreatedMessage"), frames);
    }

    // Plays on: picks the Soldier whenever a round's unit selection asks (a squad's round too) and, with acceptSquad,
    // accepts a friend's squad invite. It prints what the round tells of friends and squad mates joining and leaving.
    public static void PlayOn(int frames, bool acceptSquad)
    {
        PlayerControllerClient picked = null;
        SessionFriendsManager told = null;
        PlayerStart.RunUntil(() =>
        {
            if (SessionFriendsManager.Instance != null && told != SessionFriendsManager.Instance)
            {
                told = SessionFriendsManager.Instance;
                told.FriendStatusChangedClient += (name, type, status) => Debug.Log($"In the round: {type} {name} {status}");
            }

            if (PlayerStart.IsChoosingUnit() && picked != PlayerControllerClient.Me)
            {
                picked = PlayerControllerClient.Me;
                PlayerStart.PickUnit(UnitType.Soldier);
            }

            var popup = MonoSingleton<GameUIManager>.instance == null ? null : PlayerScenes.Get<InGameSquadInvitePopup>(MonoSingleton<GameUIManager>.instance, "_inGameSquadInvitePopup");
            if (acceptSquad && popup != null && popup.gameObject.activeSelf)
                PlayerScenes.Get<Button[]>(popup, "_buttons")[0].onClick.Invoke(); // accept
            return false;
        }, frames);
    }
}
