/*
 * Downloads the user's prize list as XML and fills a scrolling panel with one row per prize.
 * LoadPrizes destroys rows from an earlier load and starts PrizeLoader. PrizeLoader shows a
 * progress bar during the request. On a network or server error it returns to the opening panel
 * with a message. Otherwise it creates rows, and each row loads its own details and image.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Xml;
using System;
using System.Collections.Generic;

public class MyPrizesScript : MonoBehaviour 
{

	public Transform grid;

	public PopPanelScript popPanel;

	/// <summary>
	/// Copied from TriviaScript.url when the component is created.
	/// </summary>
	private string url = TriviaScript.url;

	public GameObject loadingScreen;

	public Image loadBar;

	public Transform prizeItem;

	public List<Transform> prizes = new List<Transform> ();

	public Sprite bg1, bg2;

	public RectTransform scrollingPanel;

	public static MyPrizesScript instance;


	void Start ()
	{
		instance = this;
	}

	void Update ()
	{
		
	}

	public void LoadPrizes ()
	{
		foreach (Transform p in prizes)
		{
			Destroy (p.gameObject);
		}
		prizes.Clear ();
		StartCoroutine (PrizeLoader ());
	}

	IEnumerator PrizeLoader ()
	{
		UserDataScript userData = UserDataScript.instance;
		MainPanelScript mainPanel = MainPanelScript.instance;
		string uniqueID = userData.GetID ();
		string s = url + "GetPrizesOfUser.aspx/?udid=" + uniqueID;

		if (!s.StartsWith ("http://"))
		{
			s = "http://" + s;
		}

		WWW www = new WWW (s);

		loadBar.fillAmount = 0;
		loadingScreen.SetActive (true);
		// The bar is not tied to real progress. It grows by 0.06 per frame until it passes 0.94,
		// reaching about 0.96 after 16 frames, and the next frame pins it at 1.
		while (!www.isDone)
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
		loadingScreen.SetActive (false);

		bool error = !string.IsNullOrEmpty (www.error);

		if (error)
		{
			mainPanel.OpenOpeningPanel ();
			mainPanel.OpenMsg("עקב בעיית חיבור לא ניתן לגשת לרשימת הפרסים, אנא ודא שמכשירך מחובר לרשת האינטרנט ונסה שנית.");
		}

		if (!error)
		{
			XmlDocument doc = new XmlDocument ();
			doc.XmlResolver = null;
			doc.LoadXml (www.text);

			// A missing Error node counts as failure, the same as an Error node whose text is
			// "true".
			XmlNode errorNode = doc.SelectSingleNode ("/Response/Error");
			if (errorNode == null)
			{
				error = true;
			}
			else if (errorNode.InnerText == "true")
			{
				error = true;
			}

			if (error)
			{
				mainPanel.OpenOpeningPanel ();
				mainPanel.OpenMsg ("לא ניתן לגשת לרשימת הפרסים. אנא נסה שנית.");
			}
			else
			{
				XmlNodeList prizeNodes = doc.SelectNodes ("/Response/prizes/prize");
				int i = 0;
				Sprite currentBg;
				foreach (XmlNode prizeNode in prizeNodes)
				{
					// Rows alternate between bg1 and bg2 and sit 150 units apart going down. For
					// example, the third prize (i = 2) gets bg1 at y = -300.
					if (i % 2 == 0)
					{
						currentBg = bg1;
					}
					else
					{
						currentBg = bg2;
					}
					Transform g = Instantiate (prizeItem);
			
					g.SetParent (scrollingPanel, false);
					g.localPosition = new Vector3 (0, (i * (-150)) , 0);
					g.localScale = new Vector3 (1, 1, 1);

					prizes.Add (g);
					// Each row's loader runs as a coroutine on this component.
					StartCoroutine (g.GetComponent<PrizeItemScript> ().LoadPrize (prizeNode , currentBg));
					i++;
				}

			}
		}
		www.Dispose ();
	}

}
