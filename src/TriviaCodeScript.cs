using UnityEngine;

public class TriviaCodeScript : MonoBehaviour {

	/// <summary>
	/// Runs on AlbumsManager so the entry survives this panel being hidden. A trivia code goes on
	/// from there to TriviaScript.Activate2017.
	/// </summary>
	public void DataSubmitted (string code) {
		AlbumsManager.instance.StartCoroutine (AlbumsManager.instance.EnterCard (code));
	}
}
