/*
 * Builds the daily leaderboard for a chosen date. LoadDailys hides the date picker, shows the
 * date, destroys the previous rows and starts DailyLoader. DailyLoader requests
 * GetDailyLeaderBoard.aspx with the ID and the date, waits behind a loading bar that grows each
 * frame, and parses the XML reply. On failure it returns to the opening panel with a message;
 * otherwise it shows the user's daily and total points and creates one DailyItemScript row per
 * leader, with no padding rows.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Xml;
using System.Collections.Generic;

public class DailyAwardScript : MonoBehaviour {

	public GameObject loadingScreen;
	public Image loadBar;

	public Transform grid;
	private string url = TriviaScript.url;
	string pts;
	
	public Text userPts, championPts, dateLabel;
	public Transform dailyItem;
	public List <Transform> dailys = new List<Transform>();
	public RectTransform scrollingPanel;

	public Sprite bg1, bg2;

	public static DailyAwardScript instance;
	
	// Use this for initialization
	void Start () {
		instance = this;
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Overload without a date that loads today's table.
	/// </summary>
	public void LoadDailys () {
		LoadDailys (System.DateTime.Today);
	}

	public void LoadDailys (System.DateTime date) {
		NativePicker.Instance.HidePicker ();
		dateLabel.text = date.ToString ("dd/MM/yyyy");
		foreach (Transform tr in dailys) {
			Destroy (tr.gameObject);
		}
		dailys.Clear ();
		pts = string.Empty;
		StartCoroutine (DailyLoader (date));
	}

	IEnumerator DailyLoader (System.DateTime date) {
	
		UserDataScript userData = UserDataScript.instance;
		MainPanelScript mainPanel = MainPanelScript.instance;

		string uniqueID = userData.GetID ();
		// The date is sent as DateTime.Ticks, counted in 100-nanosecond intervals, so the server
		// receives a single long number rather than a formatted date.
		string fullUrl = url + "GetDailyLeaderBoard.aspx?udid=" + uniqueID + "&date=" + date.Ticks.ToString ();
		if (!fullUrl.StartsWith ("http://")) {
			fullUrl = "http://" + fullUrl;
		}
		Debug.Log (fullUrl);
		WWW www = new WWW (fullUrl);

		loadBar.fillAmount = 0;
		loadingScreen.SetActive (true);
		while (!(www.isDone)) {
			if (loadBar.fillAmount <= 0.94f) {
				loadBar.fillAmount += 0.06f;
			} else {
				loadBar.fillAmount = 1;
			}
			yield return null;
		}
		loadingScreen.SetActive (false);
		
		bool error = !string.IsNullOrEmpty (www.error);
		if (error) {
			Debug.Log (www.error);
			mainPanel.OpenOpeningPanel ();
			mainPanel.OpenMsg ("עקב בעיית חיבור לא ניתן לגשת לטבלת האלוף היומי, אנא ודא שמכשירך מחובר לרשת האינטרנט ונסה שנית.");
		} 
		
		// The reply is parsed only when the request itself succeeded.
		if (!error) {
			XmlDocument doc = new XmlDocument ();
			doc.LoadXml (www.text);
			XmlNode errorNode = doc.SelectSingleNode ("/Response/Error");
			// A reply with no Error node is treated the same as Error set to true.
			if (errorNode == null) {
				error = true;
			} else if (errorNode.InnerText == "true") {
				error = true;
			} if (error) {
				XmlNode messageNode = doc.SelectSingleNode ("/Response/Message");
				mainPanel.OpenOpeningPanel ();
				string message;
				if (messageNode != null) {
					message = messageNode.InnerText;
				} else {
					message = "אירעה תקלה בתקשורת עם השרת";
				}
				mainPanel.OpenMsg (message);
			} else {
				XmlNode isActiveNode = doc.SelectSingleNode ("/Response/isActive");
				// When isActive is false, a fixed message is shown, but the table is still filled.
				if (isActiveNode.InnerText == "false") {
					mainPanel.OpenMsg ("המבצע הסתיים! לא ניתן יותר לצבור נקודות או לזכות בפרסים!");
				}
				XmlNode ptsNode = doc.SelectSingleNode ("/Response/User/points");
				if (ptsNode != null) {
					Debug.Log (ptsNode.InnerText);
				}
				if (ptsNode == null) {
					pts = 0 + string.Empty;
				} else {
					pts = ptsNode.InnerText;
				}
				userPts.text = ReverseStr.CompleteReverse (pts + ' ' + "נקודות"); //reverse text
				
				// points fills userPts and totalPoints fills championPts; if either is missing, it
				// shows 0.
				ptsNode = doc.SelectSingleNode ("/Response/User/totalPoints");
				if (ptsNode == null) {
					pts = 0 + string.Empty;
				} else {
					pts = ptsNode.InnerText;
				}
				championPts.text = ReverseStr.CompleteReverse (pts + ' ' + "נקודות"); //reverse text
				XmlNodeList nodeList = doc.SelectNodes ("/Response/leaders/leader");
				int i = 0;
				Sprite currentBg;
				foreach (XmlNode n in nodeList) {
					// Even rows use bg1 and odd rows use bg2, and each row sits 150 units below
					// the one before.
					if ((i % 2) == 0) {
						currentBg = bg1;
					} else {
						currentBg = bg2;
					}
					Transform tr = Instantiate (dailyItem);
					tr.SetParent (scrollingPanel, false);
					tr.localPosition = new Vector3 (0, -150 * i, 0);
					tr.localScale = new Vector3 (1, 1, 1);
					dailys.Add (tr);
					tr.GetComponent <DailyItemScript> ().LoadDaily (n, currentBg);
					i ++;
				}
			}
		}
	}
}
