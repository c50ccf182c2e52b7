/*
 * Keeps one quest bar per quest, reusing bars from earlier calls and instantiating more under this
 * object as needed. UpdateQuests hides every bar first, so bars beyond the new list stay hidden
 * and a null or empty list leaves all of them hidden.
 */
using System.Collections.Generic;
using GameSparks.Core;
using UnityEngine;

public class UIQuestManager : MonoBehaviour
{
    public static UIQuestManager ins;
    public UIQuestBar QuestBarPrefab;
    List<UIQuestBar> questBars = new List<UIQuestBar>();

    private void Awake()
    {
        ins = this;
    }

    public void UpdateQuests(List<GSData> quests)
    {
        questBars.ForEach((qb) => { qb.gameObject.SetActive(false); });
        if (quests == null || quests.Count == 0)
            return;
        
        for (int i = 0; i < quests.Count; i++)
        {
            UIQuestBar e = null;
            // A bar is created only when the list has no bar at this index yet. Existing bars are
            // switched back on because the first line hid them all.
            if (questBars.Count <= i)
            {

                e = Instantiate(QuestBarPrefab, transform);
                questBars.Add(e);
            }
            else
            {
                e = questBars[i];
                e.gameObject.SetActive(true);
            }
            e.SetInfo(quests[i]);
        }
    }
}
