/*
 * Passes the typed code to the linked TriviaCodeScript, then clears the field for the next entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class CodeSubmitScript : MonoBehaviour {

	public TriviaCodeScript triviaCode;
	public InputField codeInput;
	
	// Use this for initialization
	void Start () {
	
	}
	
	public void Submit () {

		triviaCode.DataSubmitted (codeInput.text);
		codeInput.text = string.Empty;
	}
}
