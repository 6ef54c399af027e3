/*
 * Shows the global leaderboard as plain text in one Text component, and follows the top bar to
 * show or hide itself. The first Show requests the leaderboard and displays "LOADING...". A
 * successful response is cached, and later Show calls render the cache without another request. A
 * failed response leaves nothing cached, so the next Show requests the data again.
 */
using System.Text;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.UI.MetaTopBar;
using Analytics.Events.Objects;
using MideRel.ServerComms.GameServerComms;
using UnityEngine;
using UnityEngine.UI;

public class GlobalLeaderboards: MonoBehaviour
{
    [SerializeField]
    private Text _leaderboardTemporaryText;

    private GetGlobalLeaderboardsResponse _data;

    public void Start()
    {
        // Starts hidden. The subscription below is still made, because Start has already been
        // called.
        Hide();

        MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen += OnChangeInMetaScreen;
    }

    public void OnChangeInMetaScreen(MetaScreenType metaScreenType, TriggeredByData triggeredByData, ScreenNavigationData navigationData)
    {
        if (metaScreenType == MetaScreenType.LeaderBoard)
        {
            Show();
        }
        else
        {
            Hide();
        }
    }

    public void Show()
    {
        gameObject.SetActive(true);
        if (_data == null)
        {
            MetaServerWrapper.GetGlobalLeaderboards(GotLeaderboards);
            _leaderboardTemporaryText.text = "LOADING...";
        }
        else
        {
            DisplayScores();
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Writes one line per top player as "#place name - rank", with places counted from 1 in the
    /// order the server sent.
    /// </summary>
    private void DisplayScores()
    {
        var rowBuilder = new StringBuilder();

        int rowIndex = 1;
        foreach (var playerData in _data.Leaderboard.Players)
        {
            rowBuilder.AppendFormat("#{0} {1} - {2}\n", rowIndex, playerData.Name, playerData.Rank);
            ++rowIndex;
        }

        _leaderboardTemporaryText.text = rowBuilder.ToString();
    }

    private void GotLeaderboards(Response<GetGlobalLeaderboardsResponse> response)
    {
        if (!response.IsOk)
        {
            _leaderboardTemporaryText.text = "Failed to get data from server";
            return;
        }

        _data = response.ResponseData;
        DisplayScores();
    }

    /// <summary>
    /// Checks the singleton first, since it may already be gone when this object is destroyed.
    /// </summary>
    protected void OnDestroy()
    {
        if (MonoSingleton<MetaTopBarUIManager>.instance != null)
        {
            MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen -= OnChangeInMetaScreen;
        }
    }
}
