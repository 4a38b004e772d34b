/*
 * Shows modal pop-ups over a shared backdrop panel and records whether one is open and whether it
 * may be dismissed. MainPanelScript reads both flags when Escape is pressed. Rules and info
 * pop-ups are closeable, while prize, points and lose results are not. ClosePop hides the backdrop
 * and every pop-up child together. The redemption-instructions text goes through MainPanelScript's
 * message dialog instead of this backdrop.
 */
using UnityEngine;
using TMPro;

public class PopPanelScript : MonoBehaviour
{
	public GameObject competitionWinnersPop, champsPrizesDynamic, panel, champsPrizesStaticText;
	public TextMeshProUGUI champsPrizesTMPText;
	public GameObject prizePop , pointsPop , prizeRegPop, pointsRegPop , losePop;
    public GameObject albumRulesPop ,triviaRulesPop,albumRulesPopIOS,triviaRulesPopIOS;
	public GameObject triviaChampsHowToWin , triviaChampsPrizesStatic;
	public GameObject macPrizeText1, welsanexPrizeText1 , macPrizeText2 , welsanexPrizeText2;
    public GameObject groupsRulesPop , groupsRulesTakanonBtn;
    public TextMeshProUGUI groupsRulesText;

    [HideInInspector]
    public bool macPrize = true;
    public bool popOpen, popCloseable;

	public static PopPanelScript instance;

	void Awake ()
	{
		instance = this;
	}

	public void PopCompetitionWinners ()
	{
		popOpen = true;
		popCloseable = true;
		panel.SetActive (true);
		competitionWinnersPop.SetActive (true);
	}

	/// <summary>
	/// The parameterless version shows the static text. The overload then swaps it for the given
	/// text, passed through RTL.
	/// </summary>
	public void PopChampsPrizesDynamic ()
	{
		champsPrizesStaticText.SetActive (true);
		champsPrizesTMPText.gameObject.SetActive (false);
		popOpen = true;
		popCloseable = true;
		panel.SetActive (true);
		champsPrizesDynamic.SetActive (true);
	}
	public void PopChampsPrizesDynamic (string bottomText)
	{
		PopChampsPrizesDynamic ();
		champsPrizesStaticText.SetActive (false);
		champsPrizesTMPText.gameObject.SetActive (true);
		champsPrizesTMPText.text = bottomText.RTL ();
	}
	public void PopTriviaRules ()
	{
		popOpen = true;
		popCloseable = true;
        panel.SetActive(true);
       
        // iPhone builds get their own rules object, and ClosePop hides both versions.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
           triviaRulesPopIOS.SetActive(true);
        }
        else
        {
            triviaRulesPop.SetActive(true);
        }     
	}
	public void PopAlbumRules ()
	{
		popOpen = true;
		popCloseable = true;
        panel.SetActive(true);
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            albumRulesPopIOS.SetActive(true);
        }
        else
        {
            albumRulesPop.SetActive(true);
        }
    }

    public void PopGroupsRules()
    {
        popOpen = true;
        popCloseable = true;
        panel.SetActive(true);

        groupsRulesPop.SetActive(true);
        // When no group data is loaded, the rules text and document button are left as they were.
        Groups groups = GroupsAPI.instance.allGroups;
        if (groups!=null)
        {
            groupsRulesTakanonBtn.SetActive(!string.IsNullOrEmpty(groups.TakanonUrl));
            groupsRulesText.text = groups.RulesGame.RTL();
        }

    }

    /// <summary>
    /// The button is shown only when this URL is non-empty.
    /// </summary>
    public void OnPopGroupsTakanonBtn()
    {
       string url = GroupsAPI.instance.allGroups.TakanonUrl;
       Application.OpenURL(url);
    }
    public void PopBribeRixRealize ()
	{
			
		// Shown through MainPanelScript.OpenMsg, so popOpen and popCloseable are left unchanged.
		string message = "פרסי מקדונלד'ס\n" +
			"למימוש הזכייה הציגו את קוד הזכייה\r\n" +
			"במסעדות מקדונלד'ס. למימוש עד ה\r\n" +
			"31.01.2017\r\n" +
			" \r\n" +
			"פרסי תיבת הזהב\n" +
			"למימוש תיבת הזהב הכנסו לאתר אמיגו\r\n" +
			"www.welsanex.co.il\r\n" +
			"הוסיפו את תיבת הזהב לעגלת הקניות.\r\n" +
			"בעגלת הקניות הזינו את קוד שובר המתנה האישי שקיבלתם ובצעו הזמנה.\r\n" +
			"ב ה צ ל ח ה. למימוש עד ה\r\n" +
			"30.12.2016\r\n" +
			"* בכפוף לתקנון";

        MainPanelScript.instance.OpenMsg (message);
	}

	public void PopTriviaChampsPrizesStatic ()
	{
		popOpen = true;
		popCloseable = true;
        panel.SetActive(true);

        triviaChampsPrizesStatic.SetActive (true);
	}

	public void PopTriviaChampsHowToWin ()
	{
		popOpen = true;
		popCloseable = true;
        panel.SetActive(true);

        triviaChampsHowToWin.SetActive (true);
	}

	/// <summary>
	/// Result pop-ups set popCloseable to false, so Escape cannot dismiss them.
	/// </summary>
	public void PopPrize ()
	{
		popOpen = true;
		popCloseable = false;
        panel.SetActive(true);
		ShowMacPrizeOrWelsanex (macPrize);
		prizePop.SetActive (true);
	}

	public void PopPoints ()
	{
		popOpen = true;
		popCloseable = false;
        panel.SetActive(true);
		pointsPop.SetActive (true);
	}

	public void PopLose ()
	{
		popOpen = true;
		popCloseable = false;
        panel.SetActive(true);
		losePop.SetActive (true);
	}

	public void PopPrizeReg ()
	{
		popOpen = true;
		popCloseable = false;
        panel.SetActive(true);
		ShowMacPrizeOrWelsanex (macPrize);
		prizeRegPop.SetActive (true);
	}

	void ShowMacPrizeOrWelsanex (bool macPrize)
	{
		macPrizeText1.SetActive (macPrize);
		welsanexPrizeText1.SetActive (!macPrize);
		macPrizeText2.SetActive (macPrize);
		welsanexPrizeText2.SetActive (!macPrize);
	}

	public void PopPointsReg ()
	{
		popOpen = true;
		popCloseable = false;
        panel.SetActive(true);
		pointsRegPop.SetActive (true);
	}

	/// <summary>
	/// popCloseable is not reset here. Every Pop method sets it again before showing anything.
	/// </summary>
	public void ClosePop ()
	{
		popOpen = false;
		panel.SetActive (false);
		competitionWinnersPop.SetActive (false);
		champsPrizesDynamic.SetActive (false);
		triviaRulesPop.SetActive (false);
		albumRulesPop.SetActive (false);
        triviaRulesPopIOS.SetActive(false);
        albumRulesPopIOS.SetActive(false);
        groupsRulesPop.SetActive(false);
        triviaChampsHowToWin.SetActive (false);
		triviaChampsPrizesStatic.SetActive (false);
		triviaChampsHowToWin.SetActive (false);
		prizePop.SetActive (false);
		pointsPop.SetActive (false);
		prizeRegPop.SetActive (false);
		pointsRegPop.SetActive (false);
		losePop.SetActive (false);
	}
}
