/*
 * Builds the overall leaderboard. LoadChampions destroys the rows from the last load and starts
 * ChampionLoader. ChampionLoader requests GetLeaderBoard.aspx with the ID from
 * UserDataScript.GetID, animates a loading bar while it waits, and parses the XML reply. On
 * failure it returns to the opening panel with a message; otherwise it shows the user's points and
 * creates one ChampionItemScript row per leader, padded with blank rows up to 58.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Xml;
using System.Collections.Generic;

public class ChampionScript : MonoBehaviour {

	public GameObject loadingScreen;
	public Image loadBar;

	public Transform grid;
	public MainPanelScript mainPanel;
	private string url = TriviaScript.url;
	string pts;

	public Text userPts;
	public Transform championItem;
	public List <Transform> champions = new List<Transform>();
	public RectTransform scrollingPanel;

	public Sprite entryBg1, entryBg2, prize1, prize2, prize3, prize4;

	public static ChampionScript instance;

	// Use this for initialization
	void Start () {
		instance = this;
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void LoadChampions () {

		foreach (Transform tr in champions) {
			Destroy (tr.gameObject);
		}
		champions.Clear ();
		pts = string.Empty;
		StartCoroutine (ChampionLoader ());
	}

	IEnumerator ChampionLoader () {

		MainPanelScript mainPanel = MainPanelScript.instance;
		Sprite currentSprite = prize1;
		Sprite currentBg = entryBg1;

		string uniqueID = UserDataScript.instance.GetID ();
		Debug.Log ("UID:" + uniqueID);
		string fullUrl = url + "GetLeaderBoard.aspx?udid=" + uniqueID;
		if (!fullUrl.StartsWith ("http://")) {
			fullUrl = "http://" + fullUrl;
		}
		Debug.Log (fullUrl);
		WWW www = new WWW (fullUrl);

		loadBar.fillAmount = 0;
		loadingScreen.SetActive (true);
		// The bar follows frame count, not download progress: it grows 0.06 per frame, then is set
		// to 1 after passing 0.94.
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
			mainPanel.OpenOpeningPanel ();
			mainPanel.OpenMsg ("עקב בעיית חיבור לא ניתן לגשת לטבלת אלוף האלופים, אנא ודא שמכשירך מחובר לרשת האינטרנט ונסה שנית.");
		} else if (!error) {
			XmlDocument doc = new XmlDocument ();
			doc.LoadXml (www.text);
			XmlNode errorNode = doc.SelectSingleNode ("/Response/Error");
			// A reply with no Error node counts as an error, the same as Error set to true.
			if (errorNode == null) {
				error = true;
			} else if (errorNode.InnerText == "true") {
				error = true;
			}
			if (error) {
				mainPanel.OpenOpeningPanel ();
				XmlNode messageNode = doc.SelectSingleNode ("/Response/Message");
				string message;
				if (messageNode != null) {
					message = messageNode.InnerText;
				} else {
					message = "אירעה תקלה בתקשורת עם השרת";
				}
				mainPanel.OpenMsg (message);
			} else {
				XmlNode isActiveNode = doc.SelectSingleNode ("/Response/isActive");
				// When isActive is false, the server's Message is shown, but the table is still
				// built.
				if (isActiveNode.InnerText == "false") {
					string context = doc.SelectSingleNode ("/Response/Message").InnerText;
					mainPanel.OpenMsg (context);
				}
				XmlNode ptsNode = doc.SelectSingleNode ("/Response/User/points");
				if (ptsNode == null) {
					// Missing points show as 0.
					pts = 0 + string.Empty;
				} else {
					pts = ptsNode.InnerText;
				}
				userPts.text = ReverseStr.CompleteReverse (pts + ' ' + "נקודות"); //reverse text
				XmlNodeList nodeList = doc.SelectNodes ("/Response/leaders/leader");
				int i = 0;
				Transform tr; 
				foreach (XmlNode n in nodeList) {
					tr = Instantiate (championItem);
					tr.SetParent (scrollingPanel, false);
					// Rows are stacked 150 units apart going down, so row 3 sits at y = -450.
					tr.localPosition = new Vector3 (0, -150 * i, 0);
					tr.localScale = new Vector3 (1, 1, 1);
					champions.Add (tr);
					// Prize icon by index: rows 0 to 4 get prize1, rows 5 to 7 get prize2, rows 8
					// to 57 get prize3, and later rows get null, which keeps the prefab's sprite.
					if (i < 5) {
						currentSprite = prize1;
					} else if (i < 8) {
						currentSprite = prize2;					
					} else if (i < 58) {
						currentSprite = prize3;
					} else {
						currentSprite = null;
					}

					// Backgrounds alternate: even rows use entryBg1 and odd rows use entryBg2.
					if ((i % 2) == 0) {
						currentBg = entryBg1;
					} else {
						currentBg = entryBg2;
					}

					tr.GetComponent <ChampionItemScript> ().LoadChampion (n, currentSprite, currentBg);
					i ++;
				}
				// Pads the table with blank rows up to 58, using the same icon and background
				// rules; with 3 leaders this adds rows 3 to 57, and with 58 or more it adds none.
				for (int k = i; k < 58; k ++) {
					tr = Instantiate (championItem);
					tr.SetParent (scrollingPanel, false);
					tr.localPosition = new Vector3 (0, -150 * k, 0);
					tr.localScale = new Vector3 (1, 1, 1);
					champions.Add (tr);
					if (k < 5) {
						currentSprite = prize1;
					} else if (k < 8) {
						currentSprite = prize2;					
					} else if (k < 58) {
						currentSprite = prize3;
					} else {
						currentSprite = null;
					}

					if ((k % 2) == 0) {
						currentBg = entryBg1;
					} else {
						currentBg = entryBg2;
					}
					
					tr.GetComponent <ChampionItemScript> ().LoadChampion (null, currentSprite, currentBg);
				}
			}
		}
	}
}
