/*
 * Switches which page the card panel shows: newCard, dailyTable, championTable, myPrizes or
 * trivia. Each public handler first aborts the running trivia game. A handler that switches a page
 * on also sets the matching title, and most of them start that page's load call on its singleton.
 */
using UnityEngine;
using UnityEngine.UI;



public class TriviaToggleScript : MonoBehaviour  {
	public GameObject newCard;
	public GameObject dailyTable;
	public GameObject trivia;
	public GameObject championTable;
	public GameObject myPrizes;
	public TriviaScript triviaGame;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

	}

	/// <summary>
	/// Unlike NewCard, this leaves the other pages as they are and also opens the albums panel
	/// through MainPanelScript.
	/// </summary>
	public void NewCard2017()
	{
		triviaGame.Abort();
		newCard.SetActive(true);
		MainPanelScript.instance.SetAlbumsPanel(true);
	}

	/// <summary>
	/// When state is false, only the log line runs and no page changes. The same holds for the
	/// other bool handlers below.
	/// </summary>
	public void NewCard(bool state){
        if (state){
			triviaGame.Abort();
			newCard.SetActive(true);
			dailyTable.SetActive(false);
			championTable.SetActive(false);
			trivia.SetActive(false);
			myPrizes.SetActive(false);
			MainPanelScript.instance.topTitle.text = "שדח ףלק";
		}
		Debug.Log("NewCard:" + state);
	}
	/// <summary>
	/// Switching on also calls DailyAwardScript.instance.LoadDailys, so the table refreshes each
	/// time it is shown.
	/// </summary>
	public void DailyTable(bool state){
        if (state){
			triviaGame.Abort();
			newCard.SetActive(false);
			dailyTable.SetActive(true );
			championTable.SetActive(false);
			trivia.SetActive(false);
			myPrizes.SetActive(false);
			DailyAwardScript.instance.LoadDailys();
			MainPanelScript.instance.topTitle.text = "ימויה ףולאה";
		}
		Debug.Log("DT:" + state);
	}
	public void ChampionTable(bool state){
        if (state){
			triviaGame.Abort();
			newCard.SetActive(false);
			dailyTable.SetActive(false);
			championTable.SetActive(true);
			trivia.SetActive(false);
			myPrizes.SetActive(false);
			ChampionScript.instance.LoadChampions();
			MainPanelScript.instance.topTitle.text = "םיפולאה ףולא";
		}
		Debug.Log("CT:" + state);
	}
	public void MyPrizes(bool state){
        if (state){
			triviaGame.Abort();
			newCard.SetActive(false);
			dailyTable.SetActive(false);
			championTable.SetActive(false);
			trivia.SetActive(false);
			myPrizes.SetActive(true);
			MyPrizesScript.instance.LoadPrizes();
			MainPanelScript.instance.topTitle.text = "ילש םיסרפה";
		}
		Debug.Log("MP:" + state);
	}
}
