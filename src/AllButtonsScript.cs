/*
 * Button handlers that forward UI presses elsewhere: they open the trivia and profile panels, load
 * another scene, show or close pop-ups by name, and pick a date that reloads the daily
 * leaderboard.
 */
using UnityEngine;

public class AllButtonsScript : MonoBehaviour {
	
	private static AllButtonsScript instance;
	
	// Use this for initialization
	void Start () {
		instance = this;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void TriviaCodeButtonPressed () {
		
		MainPanelScript.instance.OpenTriviaPanels ();
	}

	public void WarButtonPressed () {
		DataManager.LoadScene ("Milhama", string.Empty);
	}

	public void StoreButtonPressed () {
	}

	public void ProfileButtonPressed () {
		MainPanelScript.instance.OpenUserDataPanel ();
	}

	/// <summary>
	/// Unknown names do nothing; "Trivia" is tested on its own, but each name still reaches at most
	/// one pop-up.
	/// </summary>
	public void Pop (string popName) {
		
		Debug.Log ("popName=" + popName);
		PopPanelScript pop = PopPanelScript.instance;
		if (popName == "Trivia") {
			pop.PopTriviaRules ();
		}
		if (popName == "Champion1") {
			pop.PopTriviaChampsHowToWin ();
		} else if (popName == "Prize") {
			pop.PopPrize ();
		}
	}

	public void ClosePop () {
		
		PopPanelScript.instance.ClosePop ();
	}

	public void SelectDate () {
		Rect anchorRect = new Rect(50, 50, -50, -50);
		NativePicker.Instance.ShowDatePicker(anchorRect, val => {
			DailyAwardScript.instance.LoadDailys (NativePicker.ConvertToDateTime (val));
		});
	}
}
