/*
 * Shows the Points leaderboard, either as the global top list or as the list around the local
 * player. On enable, it waits for login and then sends both requests at once. Nothing is drawn
 * until both answers have arrived. A pool of 100 rows is filled from whichever list the toggles
 * select, with the player's row tinted. In the around-player view, the list is scrolled so the
 * player's row sits near the middle.
 */
using PlayFab;
using PlayFab.ClientModels;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardUI : MonoBehaviour
{
    public enum LeaderboardType
    {
        Global,
        Player
    }

    public LeaderboardEntry entryPrefab;
    public GameObject loading;
    public RectTransform contentPanel;
    public Toggle global;
    public ScrollRect scrollRect;
    public RectTransform viewoport;
    private LeaderboardType leaderboardType;
    private bool fetchedGlobal;
    /// <summary>
    /// Both flags must be true before Show draws anything. Each callback sets its own flag and
    /// calls Show, so whichever answer arrives second triggers the first draw.
    /// </summary>
    private bool fetchedPlayer;
    private List<PlayerLeaderboardEntry> globalLeaderboard;
    private List<PlayerLeaderboardEntry> playerLeaderboard;
    private List<LeaderboardEntry> entries = new List<LeaderboardEntry>();
    public Color otherPlayersColor = Color.white;
    /// <summary>
    /// Brown; the Color constructor takes 0..1 channels.
    /// </summary>
    public Color playerColor = new Color(89 / 255f, 46 / 255f, 0);

    private void OnEnable()
    {
        loading.SetActive(true);
        entryPrefab.gameObject.SetActive(false);
        global.isOn = true;
        leaderboardType = LeaderboardType.Global;
        // The flags are cleared on every enable, so fresh data must arrive before the next draw.
        fetchedGlobal = false;
        fetchedPlayer = false;

        StartCoroutine(WaitUntilLoggedInAndGetDataCr());
    }

    private void OnDisable()
    {
        foreach (LeaderboardEntry e in entries)
        {
            Destroy(e.gameObject);
        }

        entries.Clear();
    }

    private IEnumerator WaitUntilLoggedInAndGetDataCr()
    {
        // Checks once per frame until the manager reports a login, since both requests need it.
        while (!PlayFabManager.Instance.IsLoggedIn)
        {
            yield return null;
        }

        GetLeaderboardRequest request = new GetLeaderboardRequest
        {
            StatisticName = "Points",
            MaxResultsCount = 100
        };
        PlayFabClientAPI.GetLeaderboard(request,
            (result) =>
            {
                globalLeaderboard = result.Leaderboard;
                fetchedGlobal = true;
                if (fetchedGlobal && fetchedPlayer)
                {
                    Show();
                }
            },
            (error) =>
            {
                // On failure the flag stays false. The loading indicator then stays visible and
                // Show never draws.
                Debug.LogError("PLAYFAB Error:" + error.GenerateErrorReport());
            });

        GetLeaderboardAroundPlayerRequest aroundPlayerRequest = new GetLeaderboardAroundPlayerRequest
        {
            StatisticName = "Points",
            MaxResultsCount = 100
        };
        PlayFabClientAPI.GetLeaderboardAroundPlayer(aroundPlayerRequest,
            (result) =>
            {
                playerLeaderboard = result.Leaderboard;
                fetchedPlayer = true;
                if (fetchedGlobal && fetchedPlayer)
                {
                    Show();
                }
            },
            (error) =>
            {
                Debug.LogError("PLAYFAB Error:" + error.GenerateErrorReport());
            });
    }

    public void ShowGlobal(bool value)
    {
        // Off events are ignored; only the toggle turning on switches the view. Before both lists
        // arrive, Show returns without drawing.
        if (!value)
        {
            return;
        }

        leaderboardType = LeaderboardType.Global;
        Show();
    }

    public void ShowAroundPlayer(bool value)
    {
        if (!value)
        {
            return;
        }

        leaderboardType = LeaderboardType.Player;
        Show();
    }

    private void Show()
    {
        if (!fetchedGlobal || !fetchedPlayer)
        {
            return;
        }

        loading.SetActive(false);
        // Rows are created once, 100 of them to match the request size. They are reused on every
        // later Show and view switch. OnDisable destroys them, so the next enable builds new ones.
        if (entries.Count == 0)
        {
            entryPrefab.gameObject.SetActive(true);

            for (int i = 0; i < 100; i++)
            {
                LeaderboardEntry entry = Instantiate<LeaderboardEntry>(entryPrefab);
                entry.transform.SetParent(contentPanel);
                entry.transform.localScale = Vector3.one;
                entries.Add(entry);
            }

            entryPrefab.gameObject.SetActive(false);
        }

        List<PlayerLeaderboardEntry> list = new List<PlayerLeaderboardEntry>();
        if (leaderboardType == LeaderboardType.Global)
        {
            list = globalLeaderboard;
        }
        if (leaderboardType == LeaderboardType.Player)
        {
            list = playerLeaderboard;
        }

        int playerIndex = -1;
        for (int i = 0; i < list.Count; i++)
        {
            LeaderboardEntry entry = entries[i];
            PlayerLeaderboardEntry leaderboardEntry = list[i];
            // Ranks are the row's place in the fetched list starting at 1, so the around-player
            // view also numbers from 1.
            entry.nameText.text = (i + 1) + ". " + leaderboardEntry.DisplayName;
            entry.scoreText.text = leaderboardEntry.StatValue.ToString();
            entries[i].gameObject.SetActive(true);

            // The local player's row is tinted and its index kept for scrolling. Every other row
            // is reset to the default colour, because rows are reused between views.
            if (leaderboardEntry.PlayFabId == PlayFabManager.Instance.PlayFabID)
            {
                entry.nameText.color = playerColor;
                entry.scoreText.color = playerColor;
                playerIndex = i;
            }
            else
            {
                entry.nameText.color = otherPlayersColor;
                entry.scoreText.color = otherPlayersColor;
            }
        }

        // Pooled rows beyond the fetched count are hidden.
        for (int i = list.Count; i < entries.Count; i++)
        {
            entries[i].gameObject.SetActive(false);
        }

        if (leaderboardType == LeaderboardType.Global)
        {
            // The global view always opens at the top.
            scrollRect.verticalNormalizedPosition = 1;
        }
        if (leaderboardType == LeaderboardType.Player)
        {
            // How many entries are visible
            float visibleEntries = viewoport.rect.height / entryPrefab.rectTransform.rect.height;

            // This is how many rows the first visible row must be pushed down to centre the
            // player's row, floored at 0. With a 500-unit viewport and 50-unit rows,
            // visibleEntries is 10. A player at index 50 gives 50 - 5 + 0.5 = 45.5. A player not
            // in the list (index -1) gives 0.
            float scrollPos = Mathf.Max((playerIndex - (visibleEntries/2)) + 0.5f,0);

            // A list that fits inside the viewport cannot scroll, so it is pinned to the top.
            if (list.Count - visibleEntries <= 0)
            {
                scrollRect.verticalNormalizedPosition = 1;
            }
            else if (list.Count - visibleEntries < 1)
            {
                // When less than one row overflows, only top, middle or bottom is used. With 11
                // rows, indexes below 5 go to the top, 6 and above go to the bottom, and 5 goes to
                // the middle.
                if (playerIndex < Mathf.Floor(list.Count / 2f))
                {
                    scrollRect.verticalNormalizedPosition = 1;
                }
                else if (playerIndex >= Mathf.Ceil(list.Count / 2f))
                {
                    scrollRect.verticalNormalizedPosition = 0;
                }
                else
                {
                    scrollRect.verticalNormalizedPosition = 0.5f;
                }
            }
            else
            {
                // Converts the row offset to the ScrollRect scale, where 1 is the top. With 100
                // rows, 10 visible and scrollPos 45.5, this gives 1 - 45.5 / 90, about 0.494.
                scrollRect.verticalNormalizedPosition = 1 - (scrollPos / (list.Count - visibleEntries));
            }
        }
    }
}
