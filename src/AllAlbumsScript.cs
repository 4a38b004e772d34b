/*
 * Fetches album, card, competition and leaderboard data from a fixed set of server pages and hands
 * the parsed results to callers through coroutine callbacks. GetAlbums is the one path that keeps
 * state: it holds the album set in the static albums field, saves it to a file under
 * persistentDataPath, sends the stored LastUpdate so the server can reply "no update", and limits
 * refreshes by an interval in minutes that the server supplies. Each of the other coroutines makes
 * one request, parses the JSON with Newtonsoft and passes either the result or null to its
 * callback. Callers run them with StartCoroutine after Awake has set instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using System;
using System.IO;

public class AllAlbumsScript : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it is null until a component has woken.
    /// </summary>
    public static AllAlbumsScript instance;
    private static string prefixUrl = "http://apps.example/Mondial/";
    /// <summary>
    /// Static, so the album set is shared by every instance and outlives the component; null means
    /// nothing has been loaded from the cache or the server yet.
    /// </summary>
    public static AlbumsData albums;
    /// <summary>
    /// Controls both the cache file format and whether Encryptor wraps it. It stays false until
    /// Start runs, so a cache read or write before Start uses plain JSON.
    /// </summary>
    private bool useEncryptor;
    /// <summary>
    /// Realtime seconds of the last good server reply, counting "no update". It starts at 0, and
    /// neither a cache load nor a failed request changes it.
    /// </summary>
    private float lastUpdateTime;

	/// <summary>
	/// Last competition list that parsed without Error. It starts as an empty object whose List is
	/// null, and GetAllCompetition falls back to it.
	/// </summary>
	public CompetitionsData competitionsData = new CompetitionsData();

    string albumsUrl = prefixUrl + "GetAlbum.aspx";
    /// <summary>
    /// Endpoints ending in "Udid=" expect the device ID appended directly, with any further
    /// parameters added after it.
    /// </summary>
    string userAlbumsUrl = prefixUrl + "GetUserAlbum.aspx?Udid=";
    string enterCardUrl = prefixUrl + "EnterCard_Code.aspx?Udid=";
    string updateJokerUrl = prefixUrl + "UpdateCardJoker.aspx?Udid=";
    string seriesListUrl = prefixUrl + "GetListSeries.aspx?Udid=";
    string seriesOwnersUrl = prefixUrl + "GetSeriesOwners.aspx?Udid=";
    string allCompetitionUrl = prefixUrl + "GetAllCompetition.aspx";
    string competitionLeadersUrl = prefixUrl + "GetCompetitionOwners.aspx?Udid=";

    string ALBUMS_FILE = "Albums.txt";
    /// <summary>
    /// When true, the file cache is read before the request and is the fallback when the request
    /// fails.
    /// </summary>
    bool useCache = true;

    void Awake()
    {
        instance = this;
    }

	void Start()
	{
        // In the editor the cache stays indented plain JSON; in builds it is written compact and
        // wrapped by Encryptor.
        useEncryptor = !Application.isEditor;
    }

    /// <summary>
    /// The interval is the server's TimeDelay in minutes. Example: TimeDelay 5 gives 300 seconds.
    /// With the last reply at 100 s and now at 350 s, 250 is not above 300, so no refresh happens.
    /// </summary>
    bool ShouldUpdateAlbum()
    {
        if (albums == null)
            return true;

        float timeSinceLastUpdate = Time.realtimeSinceStartup - lastUpdateTime;
        return timeSinceLastUpdate > AllAlbumsScript.albums.PeriodMinUpdateTime * 60;
    }

    /// <summary>
    /// Returns at once if no refresh is due. Otherwise the cache is loaded first when nothing is in
    /// memory, so its LastUpdate goes into the query and the server may answer "no update". That
    /// answer keeps the current albums but still resets the throttle. A failed request or an Error
    /// reply leads to the net error only when no albums are held and the cache can't be read. If
    /// albums are already held, they stay in place and the throttle is not reset, so the next call
    /// tries again.
    /// </summary>
    public IEnumerator GetAlbums()
    {
        if (!ShouldUpdateAlbum())
        {
            Debug.Log("ShouldUpdateAlbum=false");
            yield break;
        }

        if (useCache && albums == null)
        {
            LoadAlbumsFromFile();
        }

        string udid = UserDataScript.instance.GetID();
        // Polls each frame until UserDataScript has an ID. An ID found inside the loop still costs
        // one more yielded frame before the request starts.
        while (String.IsNullOrEmpty(udid))
        {
            udid = UserDataScript.instance.GetID();
            yield return null;
        }

        string url = userAlbumsUrl + udid;
        if (albums != null && !string.IsNullOrEmpty(albums.LastUpdate))
        {
            // The stamp arrives inside the album data and is escaped before it goes into the
            // query.
            url = url + "&LastUpdate=" + Uri.EscapeUriString(albums.LastUpdate);
        }

        WWW www = new WWW(url);
        Debug.Log("userAlbum url=" + www.url);
        bool err = false;
        yield return www;
        if (www.error == null)
        {
            Debug.Log("json=" + www.text);
            AlbumsData data = JsonConvert.DeserializeObject<AlbumsData>(www.text);

            if (data != null && !data.Error)
            {
                // A "no update" reply is a valid non-error answer that carries no albums, so only
                // other replies replace the albums and save them.
                if (data.Message != "no update")
                {
                    albums = data;
                    SaveAlbumsToFile();
                }

                lastUpdateTime = Time.realtimeSinceStartup;
                InitCompleted();
            }
            else
            {
                err = true;
            }
        }
        else
        {
            err = true;
            Debug.Log("err=" + www.error);
        }


        if (err)
        {
            if (useCache)
            {
                // With albums already in memory, a failure is silent: the held data stays and
                // nothing is shown.
                if (albums == null)
                {
                    // The cache was already tried before the request, so this re-read succeeds
                    // only if the file has become readable since then; otherwise the net error is
                    // shown.
                    if (LoadAlbumsFromFile())
                    {
                        Debug.Log("Load Cache");
                        InitCompleted();
                    }
                    else
                    {
                        Debug.Log("ERROR1: " + www.url);
                        AlbumsManager.instance.ShowNetError();
                    }
                }
            }
            else
            {
                Debug.Log("ERROR1: " + www.url);
                AlbumsManager.instance.ShowNetError();
            }
        }
    }

    /// <summary>
    /// Reads the cache file and unwraps it when useEncryptor is on. albums is replaced only if the
    /// JSON parses to a non-null object with Error false. Any exception, such as a missing file or
    /// bad Base64 or bad JSON, is logged and the method returns false.
    /// </summary>
    bool LoadAlbumsFromFile()
    {
        try
        {
            string json;
            using (StreamReader reader = File.OpenText(Application.persistentDataPath + "/" + ALBUMS_FILE))
            {
                json = reader.ReadToEnd();
            }
            if (useEncryptor)
            {
                json = Encryptor.Decrypt(json);
            }

            AlbumsData data = JsonConvert.DeserializeObject<AlbumsData>(json);

            if (data != null && !data.Error)
            {
                albums = data;
                Debug.Log("albums count=" + data.Albums.Count);
                return true;
            }
        }
        catch(Exception e)
        {
            Debug.Log(e.Message);
        }
        return false;
    }

    public void SaveAlbumsToFile()
    {
        // Serializes the static albums field, not a parameter, and overwrites the whole file.
        // Output is compact when the text will be Base64-wrapped.
        string json = JsonConvert.SerializeObject(albums, useEncryptor ? Formatting.None : Formatting.Indented);
        if (useEncryptor)
        {
            json = Encryptor.Encrypt(json);
        }

        File.WriteAllText(Application.persistentDataPath + "/" + ALBUMS_FILE, json);
    }

    void InitCompleted()
    {
    }

    /// <summary>
    /// Passes on any parsed reply, including one whose Error is true, so callers must check Error
    /// themselves. null means a network failure or a body that parsed to null.
    /// </summary>
    public IEnumerator EnterCard(string udid, string codeNumber, Action<NewCardData> retData)
    {
        WWW www = new WWW(enterCardUrl + udid + "&Code_Number=" + codeNumber);
        yield return www;
        Debug.Log("EnterCard url=" + www.url);
        if (www.error == null)
        {
            Debug.Log("EnterCard=" + www.text);
            NewCardData data = JsonConvert.DeserializeObject<NewCardData>(www.text);
            if (data != null)
            {
                retData(data);
                yield break;
            }
        }

        Debug.Log("ERROR: " + www.error);
        retData(null);
    }

    /// <summary>
    /// Same result rules as EnterCard. newCardId is sent as numID, the key that FindCardByNumID
    /// matches cards on.
    /// </summary>
    public IEnumerator UpdateCardJoker(string udid, string codeNumber, string newCardId, Action<NewCardData> retData)
    {
        WWW www = new WWW(updateJokerUrl + udid + "&Code_Number=" + codeNumber + "&numID=" + newCardId);
        yield return www;
        Debug.Log("UpdateCardJoker url=" + www.url);
        if (www.error == null)
        {
            Debug.Log("UpdateCardJoker=" + www.text);
            NewCardData data = JsonConvert.DeserializeObject<NewCardData>(www.text);
            if (data != null)
            {
                retData(data);
                yield break;
            }
        }

        Debug.Log("ERROR: " + www.error);
        retData(null);
    }

    /// <summary>
    /// If the reply is null or has Error set, the last good competitionsData is returned instead.
    /// Within this class that field starts as an empty object and only takes non-null replies, so
    /// the fallback is normally used. For example, an Error reply on the first call yields an
    /// object with a null List. Only a network error gives null.
    /// </summary>
    public IEnumerator GetAllCompetition(Action<CompetitionsData> retData)
    {
        WWW www = new WWW(allCompetitionUrl);
        yield return www;
        if (www.error == null)
        {
            Debug.Log("GetAllCompetition=" + www.text);
            CompetitionsData data = JsonConvert.DeserializeObject<CompetitionsData>(www.text);
            if (data != null && !data.Error)
            {
                competitionsData = data;
                retData(data);
                yield break;
            }
            Debug.Log("ERROR: " + www.url);
            if (competitionsData != null)
            {
                retData(competitionsData);
                yield break;
            }
        }
        retData(null);
    }

    /// <summary>
    /// Gives null for a network error, a null body or any reply with Error set; no fallback is
    /// kept.
    /// </summary>
    public IEnumerator GetCompetitionLeaders(string udid, int competitionID, Action<LeadersData> retData)
    {
        WWW www = new WWW(competitionLeadersUrl + udid + "&ID=" + competitionID);
        yield return www;
        Debug.Log("GetCompetitionLeaders url=" + www.url);
        if (www.error == null)
        {
            Debug.Log("GetCompetitionLeaders=" + www.text);
            LeadersData data = JsonConvert.DeserializeObject<LeadersData>(www.text);
            if (data != null && !data.Error)
            {
                retData(data);
                yield break;
            }
        }
        retData(null);
    }

    /// <summary>
    /// Reads the ID at call time without waiting for it. Unlike the leader calls, an Error reply is
    /// still passed on as it is, so callers must check Error.
    /// </summary>
    public IEnumerator GetSeriesList(Action<CompetitionsData> retData)
    {
        WWW www = new WWW(seriesListUrl + UserDataScript.instance.GetID());
        yield return www;
        if (www.error == null)
        {
            Debug.Log("GetSeriesList=" + www.text);
            CompetitionsData data = JsonConvert.DeserializeObject<CompetitionsData>(www.text);
            if (data != null && !data.Error)
            {
                retData(data);
                yield break;
            }

            Debug.Log("ERROR: " + www.url);
            if (data != null)
            {
                retData(data);
                yield break;
            }
        }

        retData(null);
    }

    /// <summary>
    /// Same result rules as GetCompetitionLeaders, but against the series owners page; ChampsPanel
    /// calls it with a Competition.ID.
    /// </summary>
    public IEnumerator GetSeriesLeaders(string udid, int seriesID, Action<LeadersData> retData)
    {
        WWW www = new WWW(seriesOwnersUrl + udid + "&ID=" + seriesID);
        yield return www;
        Debug.Log("GetSeriesLeaders url=" + www.url);
        if (www.error == null)
        {
            Debug.Log("GetSeriesLeaders=" + www.text);
            LeadersData data = JsonConvert.DeserializeObject<LeadersData>(www.text);
            if (data != null && !data.Error)
            {
                retData(data);
                yield break;
            }
        }
        retData(null);
    }
}

[Serializable]
public class AlbumsData
{
    public bool Error { get; set; }
    public string Message { get; set; }
    /// <summary>
    /// The server's TimeDelay field, which ShouldUpdateAlbum reads as minutes.
    /// </summary>
    [JsonProperty("TimeDelay")]
    public int PeriodMinUpdateTime { get; set; }
    public List<Album> Albums { get; set; }
    public List<Album> Companies { get; set; }
    /// <summary>
    /// A server stamp echoed back in the LastUpdate query parameter on the next GetAlbums request.
    /// </summary>
    public string LastUpdate { get; set; }

    /// <summary>
    /// Returns the first album with that SeriesID, or null when the list is missing or has no
    /// match.
    /// </summary>
    public Album FindAlbum(int SeriesID)
    {
        if (Albums == null)
            return null;
        return Albums.Find(a => a.SeriesID == SeriesID);
    }

    public Album FindCompanyAlbum(int Company_As_ID)
    {
        if (Companies == null)
            return null;
        return Companies.Find(a => a.Company_As_ID == Company_As_ID);
    }

    /// <summary>
    /// Scans the albums in list order and returns the first card whose numID matches, setting
    /// cardAlbum to that card's album. With no match it returns null and leaves cardAlbum as passed
    /// in. It expects Albums and each album's Cards to be non-null.
    /// </summary>
    public Card FindCardByNumID(string numID, ref Album cardAlbum)
    {
        foreach (Album album in Albums)
        {
            Card card = album.Cards.Find(c => c.numID == numID);
            if (card != null)
            {
                cardAlbum = album;
                return card;
            }
        }
        return null;
    }
}

[Serializable]
public class Album
{
    public int SeriesID { get; set; }
    public int Company_As_ID { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }

    public string Background { get; set; }

    public string BackgroundC { get; set; }
    
    public string Banner { get; set; }

    public string BannerC { get; set; }

    public string Icon { get; set; }

    public string Logo { get; set; }

    /// <summary>
    /// Nullable, so missing or null dates in the JSON parse without error.
    /// </summary>
    public DateTime? Date_Start { get; set; }
    public DateTime? Date_End { get; set; }

    public bool Connect_Album { get; set; }
    public bool Active { get; set; }
    public bool close { get; set; }
	public bool closeUser { get; set; }
    public bool closeUserCompany { get; set; }

    public string MessageClose { get; set; }
    public bool flgPazel { get; set; }
    public List<Card> Cards { get; set; }
    public List<Prize> Prizes { get; set; }
    public List<Competition> Competitions { get; set; }
}

[Serializable]
public class Card
{
    public int CardID { get; set; }
    public int SeriesID { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public int Points_Gain { get; set; }
    public string Card_Pic { get; set; }
    public bool Is_As { get; set; }
    public int Company_As_ID { get; set; }
    public string Messagetxt { get; set; }
    public bool Flag_Use_User { get; set; }
    public int Count_Use_User { get; set; }
    public string numID { get; set; }
    public bool IsJoker { get; set; }
}

[Serializable]
public class Prize
{
    public int PrizeID { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string Pic_Big { get; set; }
    public string Pic_Small { get; set; }
    public int? Prize_Rank { get; set; }
    public int? User_ID_Winner { get; set; }
    public string User_Name_Winner { get; set; }
    public int? User_Points { get; set; }
}

[Serializable]
public class NewCardData
{
    public bool Error { get; set; }
    public bool closeSeriesID { get; set; }
	public bool CloseCompanyID  { get; set; }
    public bool closeUser { get; set; }
	public bool closeUserCompany { get; set; }    
    public string Message { get; set; }
    public Card Card { get; set; }
    public int typeCard { get; set; }
    public Question question { get; set; }
}

[Serializable]
public class Question
{
    public string question { get; set; }
    public string answer1 { get; set; }
    public string answer2 { get; set; }
    public string answer3 { get; set; }
    public string answer4 { get; set; }
    public string backGroundS { get; set; }
}

[Serializable]
public class CompetitionsData
{
    public bool Error { get; set; }
    public List<Competition> List { get; set; }
}

[Serializable]
public class Competition
{
    public int ID { get; set; }
    public bool closeS { get; set; }
    public string Name { get; set; }
    public string Date_Start { get; set; }
    public string Date_End { get; set; }
    public List<Prize> Prizes { get; set; }
}

[Serializable]
public class LeadersData
{
    public bool Error { get; set; }
    public List<Leader> leaders { get; set; }
    public List<Prize> Prizes { get; set; }
    public string Title { get; set; }
    public string Desc { get; set; }

}

[Serializable]
public class Leader
{
    public string UDID { get; set; }
    public string firstName { get; set; }
    public string lastName { get; set; }
    public int myPointsToday { get; set; }
    public string PrizePic_Small { get; set; }
    public bool closeS { get; set; }
}

[Serializable]
public class User
{

}
