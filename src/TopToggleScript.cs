using UnityEngine;

public class TopToggleScript : MonoBehaviour {

	/// <summary>
	/// The screen the top bar belongs to ("Album", "Profile", "Trivia", "none" or empty), set by
	/// MainPanelScript on every switch.
	/// </summary>
	public string lastScreen;
}
