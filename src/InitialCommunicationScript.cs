/*
 * Runs the start-up exchange with the server and shows server messages. _Start clears old saved
 * files after a version change and waits for DataManager and UserDataScript. It then initialises
 * the Facebook SDK if not done yet, restores or creates the local user ID, registers with
 * OneSignal and runs WaitForInitialID. That request's XML reply feeds UserDataScript, the age
 * panel, LoopMessages and an optional video. Messages are shown one at a time: messageUnreadLock
 * is set before each is opened and cleared by MessageRead. Push notifications return through the
 * static HandleNotification, which uses instance to fetch the message list again.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine.UI;
using Facebook;

public class InitialCommunicationScript : MonoBehaviour
{

    /// <summary>
    /// Set in Start, before _Start registers HandleNotification, which calls through it.
    /// </summary>
    public static InitialCommunicationScript instance;
    public GameObject loadingScreen;
    public Image loadBar;

    /// <summary>
    /// True while a message panel is open; LoopMessages waits on it before showing the next
    /// message.
    /// </summary>
    private bool messageUnreadLock = false;


    private string url = "http://apps.sybetro.example/Mondial/";
    /// <summary>
    /// Link taken from the latest message's content by ReverseStr.SplitLinkAndReverse; GoToLastLink
    /// opens it.
    /// </summary>
    public string LastLink = string.Empty;
    public string help;
    public string userID;
    public bool ageConfirmed = false;
    /// <summary>
    /// User ID used on platforms other than Android and iOS, where no device identifier is read.
    /// </summary>
    private string fauxID = "1000";
    private UserDataScript userData;
    // Use this for initialization

    private string MSG = @"<Response>
  <Error>false</Error>
  <Message>הודעת שגיאה פטלית</Message>
  <StoreUrl>https://www.store.example/home-page/</StoreUrl>
  <User>
    <New>false</New>
    <firstName>dani</firstName>
    <lastName>unity</lastName>
    <flgEnter>true</flgEnter>
  </User>
  <messages>
    <message>
      <title>מוצרי סטארבול בלעדיים.</title>
      <content>כנסו עכשיו לאתר שופלי ותוכלו לרכוש מוצרי סטארבול בלעדיים www.goo.gl/Xdc1TL</content>
      <image></image>
    </message>
    <message>
      <title>יועץ טראמפ בראיון: 'חקירת האימיילים לא הייתה נפתחת לפני הבחירות ללא מידע רציני'</title>
      <content>בוריס אפשטיין, יועצו הבכיר של טראמפ, סיפר לחדשות 10 על התחושות שלאחר ההודעה הדרמטית של ה-FBI בסוף השבוע האחרון. 'מה שרואים עכשיו זה את הצוות הדמוקרטי מנסה לצאת מזה באמצעות ספינים - אבל הם לא יכולים לעשות זאת', אמר היועץ הבכיר
www.nana10.co.il/Article/?ArticleID=1216358&amp;sid=126
 סוף מאמר</content>
      <image></image>
    </message>
  </messages>
</Response>";

    void Start()
    {
        instance = this;
        StartCoroutine(_Start());
    }

    private IEnumerator _Start()
    {
        // Fix Save

        if (PlayerPrefs.GetString("AppVersion") != Application.version)
        {
            // When the stored AppVersion differs from the running version, saved files other than
            // LocalId.txt are removed. The new version is recorded only if deletion succeeded, so
            // a failed pass is retried on the next launch.
            Debug.Log("should del");
            if (DeleteAllFiles())
            {
                Debug.Log("did del");
                PlayerPrefs.SetString("AppVersion", Application.version);
            }
        }

        // Both singletons are set in their own Start or Awake, which may run after this one, so
        // the coroutine polls frame by frame.
        while (DataManager.instance == null)
        {
            yield return null;
        }
        while (UserDataScript.instance == null)
        {
            yield return null;
        }
        userData = UserDataScript.instance;
        // The flag lives on DataManager, so a later run that finds it set skips FB.Init.
        if (!DataManager.instance.fbInit)
        {
            Debug.Log("HMM");
            FB.Init(InitDone);
            DataManager.instance.fbInit = true;
        }
        bool isId = false;
        Debug.Log("!" + Application.persistentDataPath + "/ProfilePicNum.txt");
        try
        {
            // The first line must parse as an int. A missing file, an empty file or a bad number
            // all leave profilePicNum at 0.
            string[] lineRead = File.ReadAllLines(Application.persistentDataPath + "/ProfilePicNum.txt");
            UserDataScript.instance.profilePicNum = int.Parse(lineRead[0]);
            Debug.Log(lineRead[0]);
        }
        catch
        {
            UserDataScript.instance.profilePicNum = 0;
            Debug.Log("No Pic!");
        }
        // particular local storage =guest
        // get id
        try
        {
            Debug.Log(Application.persistentDataPath);
            // LocalId.txt holds the ID and the age flag joined by '&', as written by SaveLocalId,
            // so "abc&True" gives userID "abc" and ageConfirmed true. A file without '&' throws on
            // index 1 after userID is set. isId then stays false, and the ID is replaced below.
            string taggedID = File.ReadAllText(Application.persistentDataPath + "/LocalId.txt");
            string[] taggedIDArr = taggedID.Split('&');
            userID = taggedIDArr[0];
            ageConfirmed = taggedIDArr[1] == "True";
            isId = true;
            Debug.Log("USER ID IS:" + userID + " ageConfirmed=" + ageConfirmed);

        }
        catch
        {
            isId = false;
            Debug.Log("No guest account registered!");
        }



        // The age panel shows whenever the stored flag is not true, including when no file was
        // read.
        MainPanelScript.instance.ageConfirmPanel.SetActive(!ageConfirmed);


        // A new ID is saved at once with the current flag so later launches find it.
        if (!isId)
        {
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
            {
                userID = SystemInfo.deviceUniqueIdentifier;
            }
            else
            {
                userID = fauxID;
            }
            SaveLocalId(userID, ageConfirmed);
        }
        //if not -> ask for a new id

        userData.SetID(userID);

        OneSignal.Init("YOUR_ONESIGNAL_APP_ID", "YOUR_GOOGLE_PROJECT_NUMBER", HandleNotification);
        // IdsAvailable forwards the push player ID to UserDataScript.
        OneSignal.GetIdsAvailable(IdsAvailable);

        yield return StartCoroutine(WaitForInitialID());
    }

    /// <summary>
    /// Writes "&lt;id&gt;&amp;True" or "&lt;id&gt;&amp;False"; bool.ToString capitalises, which
    /// matches the "True" comparison in _Start.
    /// </summary>
    public void SaveLocalId(string userId, bool ageConfirmed)
    {
        string[] idArray = { userId, ageConfirmed.ToString() };
        File.WriteAllText(Application.persistentDataPath + "/LocalId.txt", String.Join("&", idArray));
    }

    /// <summary>
    /// Returns false only when File.Delete throws. A file that does not exist gives true, since
    /// File.Delete does not throw for it.
    /// </summary>
    public bool DeleteFile(string name)
    {
        try
        {
            File.Delete(Application.persistentDataPath + "/" + name);
            return true;
        }
        catch
        {

            return false;
        }
    }

    /// <summary>
    /// Stops at the first file that cannot be deleted and returns false, leaving the later files in
    /// place.
    /// </summary>
    public bool DeleteAllFiles()
    {
        // Compared by file name, since GetFiles may join the folder with another separator.
        String exceptions = "LocalId.txt";
        try
        {
            string[] files = Directory.GetFiles(Application.persistentDataPath);
            foreach(string s in files)
            {
                if (Path.GetFileName(s).Equals(exceptions))
                {

                    continue;
                }
                File.Delete(s);
            }
            return true;
        }
        catch
        {
            return false;
        }
    }

    IEnumerator WaitForInitialID()
    {
        // The request starts here, before the wait for PopPanelScript, so the download runs during
        // that wait.
        WWW initialID = new WWW(url + "GetShortUser.aspx/?udid=" + userID + "&os=" + Application.platform + "&ver=" + Application.version);
        Debug.Log("initialID url=" + initialID.url);
        while (PopPanelScript.instance == null)
        {
            yield return null;
        }
        PopPanelScript popPanel = PopPanelScript.instance;
        bool error = false;
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.XmlResolver = null;
        // Same frame-driven progress as in ImageLoaderScript: +0.06 per frame up to 1, unrelated
        // to the real download.
        loadBar.fillAmount = 0;
        loadingScreen.SetActive(true);
        while (!initialID.isDone)
        {
            if (loadBar.fillAmount <= 0.94f)
            {
                loadBar.fillAmount += 0.06f;
            }
            else
            {
                loadBar.fillAmount = 1;
            }
            yield return null;
        }
        loadingScreen.SetActive(false);
        string message = null;
        // A transport error and an <Error>true</Error> reply both end in OpenFatalErrMsg. Only the
        // reply can carry a message, so message is null for a transport failure.
        error = !string.IsNullOrEmpty(initialID.error);
        if (!error)
        {
            Debug.Log("initialID=" + initialID.text);

            xmlDoc.LoadXml(initialID.text);
            XmlNode errorNode = xmlDoc.SelectSingleNode("/Response/Error");

            // The reply must contain /Response/Error and, when that is not "true",
            // /Response/User/New; otherwise InnerText is read from null.
            if (errorNode.InnerText == "true")
            {
                error = true;
                XmlNode messageNode = xmlDoc.SelectSingleNode("/Response/Message");
                if(messageNode != null)
                {
                    message = messageNode.InnerText;
                }
            }
            else
            {
                XmlNode newNode = xmlDoc.SelectSingleNode("/Response/User/New");
                // Only an existing user's short data is loaded; a new user goes straight to
                // messages.
                if (newNode.InnerText == "false")
                {
                    userData.ShortDataFetched(xmlDoc);
                    // The server's confirmation is taken only when the local flag is false. A
                    // confirmed flag is saved at once so the panel stays hidden on the next
                    // launch.
                    if (!ageConfirmed)
                    {
                        ageConfirmed = userData.ageConfirmed;
                        if (ageConfirmed)
                        {
                            MainPanelScript.instance.ageConfirmPanel.SetActive(false);
                            SaveLocalId(userID, ageConfirmed);
                        }
                    }
                }
                XmlNodeList messageNodes = xmlDoc.SelectNodes("/Response/messages/message");
                // All messages are shown, one by one, before the video check below.
                yield return StartCoroutine(LoopMessages(messageNodes));
                string link = null;
                XmlNode youTubeNode = xmlDoc.SelectSingleNode("/Response/YouTubes/YouTube/link");

                if (youTubeNode != null)
                {
                    link = youTubeNode.InnerText;
                }
                Debug.Log("video=" + link);
                // A video plays only for a confirmed user.
                if (link != null && ageConfirmed)
                {
                    MainPanelScript.instance.PlayVideo(link);
                }
            }
        }
        if (error)
        {
            MainPanelScript.instance.OpenFatalErrMsg(message);
        }
    }



    /// <summary>
    /// Loads the full user record and, for an existing user, passes it to
    /// UserDataScript.DataFetched. An &lt;Error&gt;true&lt;/Error&gt; reply opens the network error
    /// panel.
    /// </summary>
    public IEnumerator GetFullUser()
    {
        loadingScreen.SetActive(true);
        Debug.Log("get full user");
        WWW fullUser = new WWW(url + "GetUser.aspx/?udid=" + userID);
        Debug.Log("FULLURL:" + fullUser.url);
        UserDataScript userData = UserDataScript.instance;
        bool error = false;
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.XmlResolver = null;
        loadBar.fillAmount = 0;
        loadingScreen.SetActive(true);
        while (!fullUser.isDone)
        {
            if (loadBar.fillAmount <= 0.94f)
            {
                loadBar.fillAmount += 0.06f;
            }
            else
            {
                loadBar.fillAmount = 1;
            }
            yield return null;
        }
        loadingScreen.SetActive(false);
        Debug.Log("Done loading full user");
        error = !string.IsNullOrEmpty(fullUser.error);
        if (!error)
        {
            xmlDoc.LoadXml(fullUser.text);
            XmlNode errorNode = xmlDoc.SelectSingleNode("/Response/Error");


            if (errorNode.InnerText == "true")
            {
                error = true;
            }
            else
            {
                XmlNode newNode = xmlDoc.SelectSingleNode("/Response/User/New");

                if (newNode.InnerText == "false")
                {
                    Debug.Log("not new user");
                    userData.DataFetched(xmlDoc);
                }
            }
            if (error)
            {
                MainPanelScript.instance.OpenNetError();
            }
        }
    }


    /// <summary>
    /// Passed to OpenMsg as the close callback; clearing the lock releases the wait in
    /// LoopMessages.
    /// </summary>
    public void MessageRead()
    {
        messageUnreadLock = false;
    }

    private void InitDone()
    {
        Debug.Log("INITIALIZED!");

    }

    private void IdsAvailable(string playerID, string pushToken)
    {
        UserDataScript userData = UserDataScript.instance;
        userData.gameThriveId = playerID;
        StartCoroutine(userData.UpdateGameThriveId());
    }

    static OneSignal.NotificationReceived kp;

    /// <summary>
    /// Static so OneSignal can call it. The message text is only logged, and the list is fetched
    /// again from the server.
    /// </summary>
    static void HandleNotification(string message, Dictionary<string, object> additionalData, bool isActive)
    {
        Debug.Log("HandleNotification=" + message);
        instance.GetMessages();

    }

    public void GetMessages()
    {
        Debug.Log("GetMessages");
        string getMessagesUrl = url + "GetMessages.aspx/?udid=" + userID;
        // Prepends the scheme only when url lacks it.
        if (!getMessagesUrl.StartsWith("http://"))
            getMessagesUrl = "http://" + getMessagesUrl;

        WWW messageList = new WWW(getMessagesUrl);

        StartCoroutine(WaitForMessages(messageList));
    }


    public void GoToLastLink()
    {
        if (!string.IsNullOrEmpty(LastLink))
        {
            // LastLink is kept without a scheme, so one is added here.
            Application.OpenURL("http://" + LastLink);
        }
    }


    /// <summary>
    /// Works like WaitForInitialID but only shows messages. An &lt;Error&gt;true&lt;/Error&gt;
    /// reply or a transport error shows nothing.
    /// </summary>
    IEnumerator WaitForMessages(WWW messageList)
    {
        while (PopPanelScript.instance == null)
        {
            yield return null;
        }
        Debug.Log("WaitForMessages url=" + messageList.url);
        bool error = false;
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.XmlResolver = null;
        loadBar.fillAmount = 0;
        loadingScreen.SetActive(true);
        while (!messageList.isDone)
        {
            if (loadBar.fillAmount <= 0.94f)
            {
                loadBar.fillAmount += 0.06f;
            }
            else
            {
                loadBar.fillAmount = 1;
            }
            yield return null;
        }
        Debug.Log("WaitForMessages=" + messageList.text);
        loadingScreen.SetActive(false);
        error = !string.IsNullOrEmpty(messageList.error);
        if (!error)
        {

            xmlDoc.LoadXml(messageList.text);
            XmlNode errorNode = xmlDoc.SelectSingleNode("/Response/Error");
            if (errorNode.InnerText == "true")
            {
                error = true;
            }
            else
            {
                XmlNodeList messageNodes = xmlDoc.SelectNodes("/Response/messages/message");
                yield return StartCoroutine(LoopMessages(messageNodes));
            }
        }
    }

    /// <summary>
    /// Shows each message and waits for it to be closed before the next, so only one message panel
    /// is open at a time. An image node with empty text yields a null sprite through GetSprite.
    /// Once any title matches the fixed title string, confirmArrived stays true. After the loop,
    /// the age panel is then hidden and the opening panel shown.
    /// </summary>
    IEnumerator LoopMessages(XmlNodeList messageNodes)
    {
        Debug.Log("LoopMessages");

        Debug.Log("LoopMessages=" + messageNodes.Count);
        bool confirmArrived = false;
        foreach (XmlNode messageNode in messageNodes)
        {
            XmlNode titleNode;
            {
                titleNode = messageNode.SelectSingleNode("title");
                XmlNode contentNode = messageNode.SelectSingleNode("content");
                Sprite sprite = null;
                XmlNode imageNode = messageNode.SelectSingleNode("image");
                if (imageNode != null)
                {
                    yield return StartCoroutine(ImageLoaderScript.instance.GetSprite(imageNode.InnerText, value => sprite = value));
                }


                Debug.Log("Open Message");
                messageUnreadLock = true;
                // Only the out link is used here; OpenMsg receives the raw content.
                ReverseStr.SplitLinkAndReverse(contentNode.InnerText, 22, out LastLink);
                Debug.Log("LastLink=" + LastLink);
                string title = titleNode.InnerText;
                string text = contentNode.InnerText;
                Debug.Log("text=" + text);
                MainPanelScript.instance.OpenMsg(text, title, sprite, MessageRead, false);
            }
            while (messageUnreadLock)
            {
                yield return null;
            }
            if (!confirmArrived)
            {
                confirmArrived = titleNode.InnerText == "אישור בקרת הורים";
            }
        }
        if (confirmArrived)
        {
            ShowAgeConfirm(false);
        }
    }

    /// <summary>
    /// Shows either the age panel or the opening panel, never both.
    /// </summary>
    private void ShowAgeConfirm(bool val)
    {
        MainPanelScript.instance.ageConfirmPanel.SetActive(val);
        MainPanelScript.instance.openingPanel.SetActive(!val);
    }
}
