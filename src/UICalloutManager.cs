/*
 * Spawns callouts under this object. Player callouts fan out from the left and enemy callouts from
 * the right, each offset by how many are still showing. Each callout removes itself from both
 * lists when it fades, which lets the next one reuse the freed slot.
 */
using System.Collections.Generic;
using UnityEngine;

public class UICalloutManager : MonoBehaviour
{
    public static UICalloutManager ins;

    public UICalloutInfo InfoPrefab;

    List<UICalloutInfo> playerCallouts = new List<UICalloutInfo>();
    List<UICalloutInfo> enemyCallouts = new List<UICalloutInfo>();

    private void Awake()
    {
        ins = this;
    }

    public void RemoveCallout(UICalloutInfo callout)
    {
        playerCallouts.Remove(callout);
        enemyCallouts.Remove(callout);
    }

    public void DisplayCallout(string title, string subtitle, bool isPlayer)
    {
        UICalloutInfo info = Instantiate(InfoPrefab, transform, false);
        if (isPlayer)
        {
            // Each callout still showing pushes the next one 10 right and 20 down. With two player
            // callouts present, the third lands at (-70, 140). Enemy callouts mirror this along x.
            info.transform.localPosition = new Vector3(-90 + (playerCallouts.Count * 10), 180 - 20 * playerCallouts.Count);
            playerCallouts.Add(info);
        }
        else
        {
            info.transform.localPosition = new Vector3(90 - (enemyCallouts.Count * 10), 180 - 20 * enemyCallouts.Count);
            enemyCallouts.Add(info);
        }
        info.SetInfo(title, subtitle);
    }
}
