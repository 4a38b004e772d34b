using UnityEngine;
using System.Collections.Generic;

public class SpinWheel : MonoBehaviour {

	public Transform wheel;
	/// <summary>
	/// The value of each segment, in order around the wheel.
	/// </summary>
	public List<int> values = new List<int> ();

	/// <summary>
	/// Turns the wheel to the first segment holding value. A value with no segment leaves the
	/// wheel where it is.
	/// </summary>
	public void SetWheel (int value) {
		int idx = values.IndexOf (value);
		if (idx < 0) {
			Debug.Log ("SetWheel: no segment for " + value);
			return;
		}
		wheel.localEulerAngles = new Vector3 (0, 0, idx * 360f / values.Count);
		SoundScript.instance.PlayClip ("Wheel");
	}
}
