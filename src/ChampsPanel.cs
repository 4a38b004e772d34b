/*
 * Shows a competition leaderboard. Init fills a dropdown from a competition list, and each
 * dropdown choice starts a coroutine that fetches that entry's leaders, shows the user's own
 * points and adds one ChampsItem row per leader. Only one load runs at a time, tracked in
 * leadersCo. CurrLeadersData exposes the last fully fetched reply and is null while a fetch is
 * pending.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChampsPanel : MonoBehaviour
{
    public DropdownAndList view;
    private CompetitionsData data;

    private LeadersData currLeaderData;
    private Coroutine leadersCo;
    public GameObject champItemPrefab;

    public LeadersData CurrLeadersData
    {
        get
        {
            return currLeaderData;
        }
    }

    // Use this for initialization
    void Start()
    {
        view.dropDownClickedCB = OnDropDownClicked;
    }

    /// <summary>
    /// Clears the rows first so that a failed or empty call never leaves old entries. Null data
    /// means the fetch failed and shows the net error; a null List just leaves the panel empty.
    /// </summary>
    public void Init(CompetitionsData data)
    {
        this.data = data;

        view.ClearItemsList();
        view.ShowEmptyGo(false);

        if (data == null)
        {
            AlbumsManager.instance.ShowNetError();
            return;
        }
        
        if (data.List == null)
            return;

        view.ClearDropDown();
        foreach (Competition comp in data.List)
        {
            view.AddDropDownItem(ReverseStr.CompleteReverse(comp.Name));
        }
        if (data.List.Count == 0)
            return;

        // Dropdown.value raises its change event only when the value differs, so when it is
        // already 0 the handler is called directly to load the first entry.
        if (view.dropDownList.value != 0)
        {
            view.dropDownList.value = 0;
        }
        else
        {
            OnDropDownClicked();
        }
    }

    void UpdateCloseHelpMessage()
    {
        if (view.closedAlbumHelp != null)
        {
            // Entry 0 is treated as the closed-album case and every other index as a closed
            // series.
            bool isClosedAlbum = view.dropDownList.value == 0;
            view.closedAlbumHelp.SetActive(isClosedAlbum);
            view.closedSeriesHelp.SetActive(!isClosedAlbum);
        }
    }

    void OnDropDownClicked()
    {
        Debug.Log("OnDropDownClicked=" + view.dropDownList.value);
        Competition comp = data.List[view.dropDownList.value];
        // The earlier choice's load stops, so that its rows don't join this list.
        if (leadersCo != null)
            StopCoroutine(leadersCo);
        leadersCo = StartCoroutine(GetLeaders(comp.ID));
        UpdateCloseHelpMessage();
    }

    /// <summary>
    /// The row loop waits for each prize sprite in turn, so rows appear one by one and a newer
    /// dropdown choice can stop the loop partway. The clear at the start of the next load removes
    /// those partial rows.
    /// </summary>
    public IEnumerator GetLeaders(int competitionID)
    {
        string udid = UserDataScript.instance.GetID();
        LeadersData data = null;
        currLeaderData = null;

        view.ClearItemsList();
        view.ShowEmptyGo(false);
        yield return StartCoroutine(
            AllAlbumsScript.instance.GetSeriesLeaders(udid, competitionID, (val) => { data = val; })
        );

        if (data == null)
        {
            AlbumsManager.instance.ShowNetError();
            yield break;
        }
        currLeaderData = data;

        int myPoints = 0;
        // The user's row is matched by UDID; when it is absent, the total shown stays 0.
        Leader me = data.leaders.Find((item) => item.UDID == udid);
        if (me != null)
        {
            myPoints = me.myPointsToday;
        }
        view.SetPoints("תודוקנ" + ' ' + myPoints);
        view.SetDropDownTitle(ReverseStr.CompleteReverse(CurrLeadersData.Title));

        for (int i = 0; i < data.leaders.Count; i++)
        {
            Leader leader = data.leaders[i];
            // Alternating stripes: rows 0, 2, 4 are white and rows 1, 3, 5 light grey.
            Color bgColor = (i % 2 == 0) ? Color.white : new Color(0.9f, 0.9f, 0.9f);
            Sprite sprite = null;
            yield return StartCoroutine(
                 ImageLoaderScript.instance.GetSprite(leader.PrizePic_Small, (value) => { sprite = value; })
             );

            GameObject item = Instantiate(champItemPrefab);
            string name = leader.firstName + ' ' + leader.lastName;
            string desc = leader.myPointsToday + " נקודות";
            // closeS becomes code 1 or 0 for ChampsItem: 1 keeps the prefab's closed sprite and 0
            // swaps in the unclosed one.
            item.GetComponent<ChampsItem>().LoadChampion(name, desc, sprite, bgColor, leader.closeS ? 1 : 0);
            item.transform.SetParent(view.itemsList.transform);
            item.transform.localScale = Vector3.one;
        }

        if (data.leaders.Count == 0)
        {
            view.ShowEmptyGo(true);
        }
    }
}
