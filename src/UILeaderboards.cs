/*
 * Shows a page of the "TotalRP_LB" leaderboard in one of two modes: a top list fetched from an
 * offset that can be paged, or a window of entries around the player. ToggleType, Next and
 * Previous change the mode or the offset and then call RequestUpdate. RequestUpdate sends a
 * GameSparks request and fills the NamePlates list in its callback. The callback counts the plates
 * it fills into activeNames, and Next reads that count to decide whether another page may exist.
 * Rows for the current player are tinted yellow and other rows white, and plates past the returned
 * rows are hidden.
 */
using System;
using System.Collections.Generic;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UILeaderboards : MonoBehaviour, IInputHandler
{
    public TextMeshProUGUI TextTitle;
    public Button ButtonNext;
    public Button ButtonPrevious;
    /// <summary>
    /// Zero-based index of the first entry requested in TOP mode. It moves in steps of
    /// entriesPerPage and is clamped at zero, and ToggleType resets it.
    /// </summary>
    private int offset;
    /// <summary>
    /// Number of plates filled by the latest response. It is reset when a request is sent, so Next
    /// does nothing until a full page has arrived.
    /// </summary>
    private int activeNames;
    public List<UINamePlate> NamePlates = new List<UINamePlate>();

    private LeaderboardTypes type = LeaderboardTypes.AROUND_ME;
    /// <summary>
    /// With 10, TOP mode requests 10 entries per page and AROUND_ME requests 10 / 2 = 5.
    /// </summary>
    private int entriesPerPage = 10;

    private void ShowPanel()
    {
        TextTitle.text = type == LeaderboardTypes.AROUND_ME ? "My Rank" : "Top 10";
        RequestUpdate();
    }

    public void ToggleType()
    {
        if (type == LeaderboardTypes.AROUND_ME)
            type = LeaderboardTypes.TOP;
        else
            type = LeaderboardTypes.AROUND_ME;
        TextTitle.text = type == LeaderboardTypes.AROUND_ME ? "My Rank" : "Top 10";
        offset = 0;
        RequestUpdate();
    }

    public void Next()
    {
        // A full page is the only sign that more entries may follow. A short page, such as 7 of 10
        // rows, blocks moving on.
        if (activeNames >= entriesPerPage)
        {
            offset += entriesPerPage;
            RequestUpdate();
        }
    }

    public void Previous()
    {
        // Paging back from the first page re-requests offset 0: 10 - 10 gives 0, and 0 - 10 gives
        // -10, which is clamped to 0.
        offset -= entriesPerPage;
        if (offset<0)
            offset = 0;
        RequestUpdate();
    }

    /// <summary>
    /// Responses arrive asynchronously, so a later request can overwrite plates filled by an
    /// earlier one of the same mode; a response for the mode no longer shown is dropped.
    /// </summary>
    public void RequestUpdate()
    {
        activeNames = 0;
        switch (type)
        {
            case LeaderboardTypes.TOP:
                var request = new LeaderboardDataRequest();
                request.SetEntryCount(entriesPerPage);
                request.SetLeaderboardShortCode("TotalRP_LB");
                request.SetOffset(offset);
                request.Send((response) =>
                {
                    // Guards against the mode having been toggled while this request was pending.
                    if (type != LeaderboardTypes.TOP)
                        return;

                    // The paging buttons are re-shown here because the AROUND_ME branch hides
                    // them.
                    ButtonNext.gameObject.SetActive(true);
                    ButtonPrevious.gameObject.SetActive(true);

                    int index = 0;
                    foreach (var data in response.Data)
                    {
                        NamePlates[index].TextRank.text = data.Rank.ToString();
                        NamePlates[index].TextTotalRP.text = data.BaseData.GetInt("totalRP").ToString();
                        // An empty or null user name is shown as "Player".
                        NamePlates[index].TextName.text = !string.IsNullOrEmpty(data.UserName) ? data.UserName : "Player";

                        // Colours are reset first because plates are reused across pages, and a
                        // plate tinted yellow earlier would otherwise stay yellow.
                        NamePlates[index].TextTotalRP.color = Color.white;
                        NamePlates[index].TextRank.color = Color.white;
                        NamePlates[index].TextName.color = Color.white;

                        // Compares the row with the signed-in player's ID held by the
                        // GameSparksManager singleton.
                        if (data.UserId == Singleton<GameSparksManager>.Ins.PlayerID)
                        {
                            NamePlates[index].TextTotalRP.color = Color.yellow;
                            NamePlates[index].TextName.color = Color.yellow;
                            NamePlates[index].TextRank.color = Color.yellow;
                        }

                        NamePlates[index].gameObject.SetActive(true);
                        activeNames++;
                        index++;

                        // Stops at the last plate, so a response with more rows than plates cannot
                        // index past the list.
                        if (index >= NamePlates.Count)
                            break;
                    }
                    // Hides the remaining plates up to entriesPerPage. The Count check skips
                    // indices the list does not have.
                    for (; index < entriesPerPage; index++)
                    {
                        if (NamePlates.Count > index)
                            NamePlates[index].gameObject.SetActive(false);
                    }

                    // Next is enabled only after a full page, and Previous only when the view is
                    // not on the first page.
                    ButtonNext.interactable = activeNames >= entriesPerPage;
                    ButtonPrevious.interactable = offset > 0;
                });

                break;
            case LeaderboardTypes.AROUND_ME:
                // Paging is hidden in this mode because the request sends no offset.
                ButtonNext.gameObject.SetActive(false);
                ButtonPrevious.gameObject.SetActive(false);
                var aroundMeRequest = new AroundMeLeaderboardRequest();
                aroundMeRequest.SetLeaderboardShortCode("TotalRP_LB");
                // Requests half a page, which is 5 with the default of 10. The server decides how
                // many rows actually come back.
                aroundMeRequest.SetEntryCount(entriesPerPage / 2);
                aroundMeRequest.Send((response) =>
                {
                    if (type != LeaderboardTypes.AROUND_ME)
                        return;

                    int index = 0;
                    foreach (var data in response.Data)
                    {
                        NamePlates[index].TextRank.text = data.Rank.ToString();
                        NamePlates[index].TextTotalRP.text = data.BaseData.GetInt("totalRP").ToString();
                        NamePlates[index].TextName.text = !string.IsNullOrEmpty(data.UserName) ? data.UserName : "Player";

                        NamePlates[index].TextTotalRP.color = Color.white;
                        NamePlates[index].TextRank.color = Color.white;
                        NamePlates[index].TextName.color = Color.white;

                        if (data.UserId == Singleton<GameSparksManager>.Ins.PlayerID)
                        {
                            NamePlates[index].TextTotalRP.color = Color.yellow;
                            NamePlates[index].TextName.color = Color.yellow;
                            NamePlates[index].TextRank.color = Color.yellow;
                        }

                        NamePlates[index].gameObject.SetActive(true);
                        activeNames++;
                        index++;

                        if (index >= NamePlates.Count)
                            break; 
                    }
                    for (; index < entriesPerPage; index++)
                    {
                        if (NamePlates.Count > index)
                            NamePlates[index].gameObject.SetActive(false);
                    }
                });
                break;
        }
    }

    public void Back()
    {
        // Closes this panel through the shared PanelManager, using the Panel component on the same
        // object.
        PanelManager.ins.HidePanel(GetComponent<Panel>());
    }

    /// <summary>
    /// Chooses which request RequestUpdate sends and which title is shown.
    /// </summary>
    public enum LeaderboardTypes
    {
        TOP,
        AROUND_ME,
    }
}
