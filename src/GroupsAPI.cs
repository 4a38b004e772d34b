/*
 * Defines the JSON shapes for user groups and a component whose coroutines call the group pages
 * under DataManager.url and hand the results to a callback. Most calls go through GetData, which
 * parses into a BasicData subtype, passes the result on, and shows either the server's Message or
 * a net error popup. GetAllGroups instead keeps the last good reply in allGroups as a fallback.
 * Callers run the coroutines with StartCoroutine after Awake has set instance.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Newtonsoft.Json;
using System;

/// <summary>
/// Error and Message are shared by every reply; GetData's type constraint relies on them to report
/// server errors.
/// </summary>
[Serializable]
public class BasicData
{
	public bool Error { get; set; }
	public string Message { get; set; }
}

[Serializable]
public class Groups : BasicData
{
	public List<Group> groups { get; set; }
	public Group myGroup { get; set; }
    public bool FLAGJOIN { get; set; }
    public bool FLAGOWNER { get; set; }
    public string NewGroup { get; set; }
    public string TextJoin { get; set; }
    public string textUsers { get; set; }
    public string textPrizes { get; set; }
    public string RulesGame { get; set; }
    public string TakanonUrl { get; set; }
    public List<Prize> prizes { get; set; }
}

[Serializable]
public class Group
{
	public int GroupID { get; set; }
	public string GroupName { get; set; }
	public string Area { get; set; }
	public string Udid { get; set; }
    public string iconImg { get; set; }
    public int countP { get; set; }
    public bool IsClose { get; set; }
}

[Serializable]
public class GroupUsers: BasicData
{
	public Group myGroup { get; set; }
	public List<GroupUser> Users { get; set; }
}

[Serializable]
public class GroupUser
{
	public int GroupUserID { get; set; }
	public string Name { get; set; }
	public string status { get; set; }
	public bool flgDel { get; set; }
    public string iconImg { get; set; }
    public int myPoints { get; set; }
}

[Serializable]
public class AddGroupData : BasicData
{
	public int GroupID { get; set; }
}

public class GroupsAPI : MonoBehaviour
{ 
    public static GroupsAPI instance;
    
    /// <summary>
    /// Copied from DataManager.url when the type is first initialized, so later changes to that
    /// field are not seen here.
    /// </summary>
    private static string prefixUrl = DataManager.url;

    public Groups allGroups { get; set; }
    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// A good reply replaces allGroups. On an Error reply, the last good allGroups is returned if
    /// there is one, otherwise the error reply itself. Only a network failure gives null.
    /// </summary>
    public IEnumerator GetAllGroups(string udid, Action<Groups> retData)
    {
        WWW www = new WWW(prefixUrl + "GetUserGroups.aspx?udid=" + udid);
        yield return www;
        if (www.error == null)
        {
            Debug.Log("GetAllGroups=" + www.text);
            Groups data = JsonConvert.DeserializeObject<Groups>(www.text);
            if (data != null && !data.Error)
            {
                allGroups = data;
                retData(data);
                yield break;
            }

            Debug.Log("ERROR: " + www.url);
            if (allGroups != null)
            {
                retData(allGroups);
            }
            else
            {
                retData(data);
            }
        }
        else
        {
            retData(null);
        }
    }
	
	/// <summary>
	/// The callback runs before the Error check, so callers receive error replies too and the
	/// message box appears after the callback. Passing showErrorMessages as false skips both
	/// popups; every caller here passes true.
	/// </summary>
	private IEnumerator GetData<T>(string url, Action<T> retData, bool showErrorMessages = true) where T : BasicData
	{
		WWW www = new WWW(prefixUrl + url);
		yield return www;
        Debug.Log(prefixUrl + url);
        if (www.error == null)
        {                        
			// Logs the page name before the first '.'. For example, "GetMyGroup.aspx?udid=7" logs
			// as "GetMyGroup". Each caller's URL contains ".aspx".
			Debug.Log(url.Substring(0,url.IndexOf(".")) + " " + www.text);
			T data = JsonConvert.DeserializeObject<T>(www.text);
			retData(data);
			if (showErrorMessages && data.Error)
			{
				AlbumsManager.instance.ShowErrorMsg(data.Message);
				yield break;
			}
        }
        else
        {
			retData(null);
			if (showErrorMessages)
				AlbumsManager.instance.ShowNetError();
        }
    }

    /// <summary>
    /// Same call shape as GetUserGroup; only the page requested differs.
    /// </summary>
    public IEnumerator GetMyGroup(string udid, Action<GroupUsers> retData)
	{
		string url = "GetMyGroup.aspx?udid=" + udid;
		yield return StartCoroutine(GetData(url, retData, true));
    }
	
	public IEnumerator GetUserGroup(string udid, Action<GroupUsers> retData)
	{
		string url = "GetUserGroup.aspx?udid=" + udid;
		yield return StartCoroutine(GetData(url, retData, true));
    }

    public IEnumerator AddGroup(string udid, string groupName, Action<AddGroupData> retData)
	{
        // The group name is URL-escaped and area is sent empty.
        string url = "AddGroup.aspx?udid=" + udid + "&GroupName=" + WWW.EscapeURL(groupName) + "&area=";
		yield return StartCoroutine(GetData(url, retData, true));
    }

    public IEnumerator EditGroupName(string udid, int groupId, string groupName, Action<BasicData> retData)
	{
        string url = "UpdateGroup.aspx?udid=" + udid + "&GroupID=" + groupId + "&GroupName=" + WWW.EscapeURL(groupName) + "&area=";
		yield return StartCoroutine(GetData(url, retData, true));
    }

    public IEnumerator AddGroupUser(string udid, int groupId, string phone, Action<BasicData> retData)
	{
		string url = "AddGroupUser.aspx?udid=" + udid + "&GroupID=" + groupId + "&phone=" + WWW.EscapeURL(phone);
		yield return StartCoroutine(GetData(url, retData, true));
    }
	
	public IEnumerator JoinGroup(string udid, string token, Action<BasicData> retData)
	{
		string url = "updateGroupUser.aspx?udid=" + udid + "&token=" + token;
		yield return StartCoroutine(GetData(url, retData, true));
    }

    /// <summary>
    /// The user is identified by GroupUserID alone; no udid is sent.
    /// </summary>
    public IEnumerator DeleteGroupUser(int groupUserID, Action<BasicData> retData)
	{
		string url = "DeleteGroupUser.aspx?GroupUserID=" + groupUserID;
		yield return StartCoroutine(GetData(url, retData, true));
    }
}
