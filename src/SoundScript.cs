/*
 * Plays named sound effects through one AudioSource. The static instance and the source are set in
 * Start.
 */
using UnityEngine;

public class SoundScript : MonoBehaviour 
{
	public AudioClip wrongAudio;
	public AudioClip rightAudio;
	public AudioClip notificationAudio;
	public AudioClip wheelAudio;
	public AudioClip goalWinner;
	public AudioClip triviaLoop;
	public AudioClip cardScan;

	public static SoundScript instance;
    AudioSource audio;

	void Start ()
	{
		instance = this;
		audio = GetComponent<AudioSource> ();
	}


    public void PlayClip(string clipName)
    {
		// Only "TriviaLoop" replaces the clip and loops it. Every other name clears loop first, so
		// a running loop stops after its current pass. Unknown names play nothing but still clear
		// loop.
		if (clipName == "TriviaLoop")
        {
			audio.loop = true;
			audio.clip = triviaLoop;
			audio.Play ();
		}
        else
        {
			audio.loop = false;
			if (clipName == "Win")
            {
				audio.PlayOneShot (rightAudio, 1.0f);
			}
            else if (clipName == "Lose")
            {
				audio.PlayOneShot (wrongAudio, 1.0f);
			}
			else if (clipName == "Notify")
			{
				audio.PlayOneShot (notificationAudio, 1.0f);
			}
			else if (clipName == "Wheel")
			{
				audio.PlayOneShot (wheelAudio, 1.0f);
			}
			else if (clipName == "GoalWinner")
			{
				audio.PlayOneShot (goalWinner, 1.0f);
			}
			else if (clipName == "CardScan")
			{
				audio.PlayOneShot (cardScan, 1.0f);
			}
		}


       
    }

	/// <summary>
	/// Stops the source's playback; loop is left as it was.
	/// </summary>
	public void Stop()
	{
		audio.Stop ();
	}

}
