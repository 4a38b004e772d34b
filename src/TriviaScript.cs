using UnityEngine;
using System.Collections;
using System.Xml;
using UnityEngine.UI;

/// <summary>
/// One trivia question with a countdown. The game runs from Activate2017 until an answer is
/// chosen, the time runs out, or Abort is called.
/// </summary>
public class TriviaScript : MonoBehaviour {

	public static string url = DataManager.url;
	public static TriviaScript instance;

	public Text questionText;
	public Text[] answerTexts;
	public Image background;
	public Image timerFill;
	public float timeLimit = 20f;

	string code;
	float timeLeft;
	bool running;

	void Awake () {
		instance = this;
	}

	void Update () {
		if (!running)
			return;
		timeLeft -= Time.deltaTime;
		timerFill.fillAmount = Mathf.Clamp01 (timeLeft / timeLimit);
		if (timeLeft <= 0) {
			StopGame ();
			SoundScript.instance.PlayClip ("Lose");
			WinScript.instance.LoseScreen (true);
		}
	}

	public void Activate2017 (string code, Question q) {
		this.code = code;
		questionText.text = ReverseStr.CompleteReverse (q.question, 30);
		string[] answers = { q.answer1, q.answer2, q.answer3, q.answer4 };
		for (int i = 0; i < answerTexts.Length && i < answers.Length; i++) {
			answerTexts[i].text = ReverseStr.CompleteReverse (answers[i]);
		}
		// A missing or failed background keeps the image the panel already shows.
		StartCoroutine (ImageLoaderScript.instance.GetSprite (q.backGroundS, (value) => {
			if (value != null)
				background.sprite = value;
		}));
		SoundScript.instance.PlayClip ("TriviaLoop");
		timeLeft = timeLimit;
		timerFill.fillAmount = 1;
		running = true;
	}

	/// <summary>
	/// n is the answer's number, 1 to 4. Only the first answer of a running game is sent.
	/// </summary>
	public void Answer (int n) {
		if (!running)
			return;
		StopGame ();
		StartCoroutine (SendAnswer (n));
	}

	/// <summary>
	/// Called from every navigation method, so it does nothing when no game runs.
	/// </summary>
	public void Abort () {
		if (running)
			StopGame ();
	}

	void StopGame () {
		running = false;
		if (SoundScript.instance != null)
			SoundScript.instance.Stop ();
	}

	IEnumerator SendAnswer (int n) {
		string udid = UserDataScript.instance.GetID ();
		WWW www = new WWW (url + "AnswerTrivia.aspx?Udid=" + udid + "&Code_Number=" + code + "&Answer=" + n);
		yield return www;
		if (www.error != null) {
			MainPanelScript.instance.OpenNetError ();
			yield break;
		}
		Debug.Log ("AnswerTrivia=" + www.text);
		XmlDocument xmlDoc = new XmlDocument ();
		xmlDoc.XmlResolver = null;
		xmlDoc.LoadXml (www.text);

		XmlNode errorNode = xmlDoc.SelectSingleNode ("/Response/Error");
		if (errorNode != null && errorNode.InnerText == "true") {
			XmlNode messageNode = xmlDoc.SelectSingleNode ("/Response/Message");
			MainPanelScript.instance.OpenMsg (messageNode != null ? messageNode.InnerText : "אירעה תקלה בתקשורת עם השרת");
			yield break;
		}

		XmlNode pointsNode = xmlDoc.SelectSingleNode ("/Response/points");
		int points = 0;
		if (pointsNode != null)
			int.TryParse (pointsNode.InnerText, out points);

		if (xmlDoc.SelectSingleNode ("/Response/Prize") != null) {
			SoundScript.instance.PlayClip ("Win");
			WinScript.instance.PrizeScreen (xmlDoc);
		} else if (points > 0) {
			SoundScript.instance.PlayClip ("Win");
			WinScript.instance.WinWithPoints (xmlDoc);
		} else {
			SoundScript.instance.PlayClip ("Lose");
			WinScript.instance.LoseScreen (false);
		}
	}
}
