using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The groups tab: every group as a row, and below them the members of the user's own or joined
/// group. Each action reloads both lists after the server accepts it.
/// </summary>
public class GroupsManager : MonoBehaviour
{
    public static GroupsManager instance;

    public GameObject champItemPrefab;
    public GameObject groupsList;
    public GameObject membersList;

    public InputField groupNameInput;
    public InputField phoneInput;
    public InputField tokenInput;

    private Groups groups;
    private Coroutine loading;

    void Awake()
    {
        instance = this;
    }

    public void Init()
    {
        // A reload replaces one still running, so rows are never added twice.
        if (loading != null)
        {
            StopCoroutine(loading);
        }
        loading = StartCoroutine(InitCo());
    }

    IEnumerator InitCo()
    {
        string udid = UserDataScript.instance.GetID();
        Utils.DestroyChildren(groupsList);
        Utils.DestroyChildren(membersList);

        Groups data = null;
        yield return StartCoroutine(GroupsAPI.instance.GetAllGroups(udid, (val) => { data = val; }));
        // Unlike the other calls, GetAllGroups shows no message itself.
        if (data == null)
        {
            AlbumsManager.instance.ShowNetError();
            yield break;
        }
        if (data.Error)
        {
            AlbumsManager.instance.ShowErrorMsg(data.Message);
            yield break;
        }
        groups = data;

        if (data.groups != null)
        {
            for (int i = 0; i < data.groups.Count; i++)
            {
                Group group = data.groups[i];
                AddRow(groupsList, i, group.GroupName, group.countP + " משתתפים", -1);
            }
        }

        GroupUsers users = null;
        if (data.FLAGOWNER)
        {
            yield return StartCoroutine(GroupsAPI.instance.GetMyGroup(udid, (val) => { users = val; }));
        }
        else if (data.FLAGJOIN)
        {
            yield return StartCoroutine(GroupsAPI.instance.GetUserGroup(udid, (val) => { users = val; }));
        }
        // GroupsAPI has already shown any error.
        if (users == null || users.Error || users.Users == null)
        {
            yield break;
        }

        for (int i = 0; i < users.Users.Count; i++)
        {
            GroupUser user = users.Users[i];
            // An invited member who has not joined yet has no points to show.
            string desc = user.status == "pending" ? "ממתין להצטרפות" : user.myPoints + " נקודות";
            ChampsItem item = AddRow(membersList, i, user.Name, desc, user.flgDel ? 2 : -1);
            if (user.flgDel)
            {
                int groupUserID = user.GroupUserID;
                item.closedCB = (go) => StartCoroutine(Call((cb) => GroupsAPI.instance.DeleteGroupUser(groupUserID, cb), null));
            }
        }
    }

    ChampsItem AddRow(GameObject list, int i, string name, string desc, int closed)
    {
        Color bgColor = (i % 2 == 0) ? Color.white : new Color(0.9f, 0.9f, 0.9f);
        GameObject item = Instantiate(champItemPrefab);
        ChampsItem champsItem = item.GetComponent<ChampsItem>();
        champsItem.LoadChampion(name, desc, null, bgColor, closed);
        item.transform.SetParent(list.transform);
        item.transform.localScale = Vector3.one;
        return champsItem;
    }

    /// <summary>
    /// Runs one GroupsAPI call; on success it clears the input it read and reloads the lists.
    /// </summary>
    IEnumerator Call(Func<Action<BasicData>, IEnumerator> request, InputField input)
    {
        BasicData data = null;
        yield return StartCoroutine(request((val) => { data = val; }));
        if (data != null && !data.Error)
        {
            if (input != null)
            {
                input.text = string.Empty;
            }
            Init();
        }
    }

    // The name fields show their text reversed, so it is turned back before it is sent, as
    // UserDataScript does.
    public void AddGroup()
    {
        string udid = UserDataScript.instance.GetID();
        string name = ReverseStr.CompleteReverse(groupNameInput.text);
        StartCoroutine(Call((cb) => GroupsAPI.instance.AddGroup(udid, name, cb), groupNameInput));
    }

    public void EditGroupName()
    {
        int groupId = MyGroupID();
        if (groupId < 0)
        {
            return;
        }
        string udid = UserDataScript.instance.GetID();
        string name = ReverseStr.CompleteReverse(groupNameInput.text);
        StartCoroutine(Call((cb) => GroupsAPI.instance.EditGroupName(udid, groupId, name, cb), groupNameInput));
    }

    public void AddGroupUser()
    {
        int groupId = MyGroupID();
        if (groupId < 0)
        {
            return;
        }
        string udid = UserDataScript.instance.GetID();
        string phone = phoneInput.text.Trim();
        StartCoroutine(Call((cb) => GroupsAPI.instance.AddGroupUser(udid, groupId, phone, cb), phoneInput));
    }

    public void JoinGroup()
    {
        string udid = UserDataScript.instance.GetID();
        string token = tokenInput.text.Trim();
        StartCoroutine(Call((cb) => GroupsAPI.instance.JoinGroup(udid, token, cb), tokenInput));
    }

    /// <summary>
    /// The user's own group, or -1 with a message when the user has none.
    /// </summary>
    int MyGroupID()
    {
        if (groups == null || groups.myGroup == null)
        {
            AlbumsManager.instance.ShowErrorMsg("יש ליצור קבוצה תחילה");
            return -1;
        }
        return groups.myGroup.GroupID;
    }

    public void ShowPrizes()
    {
        if (groups != null)
        {
            AlbumsManager.instance.ShowPrizes(groups.prizes, groups.textPrizes);
        }
    }
}
