/*
 * Profile-picture option toggle. Selecting it reports its number to UserDataScript, hides its
 * image and saves the number to ProfilePicNum.txt; deselecting it shows the image again.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class PicToggleScript : MonoBehaviour 
{

	public string picNum;

	public Image img;

	void Start ()
	{
		
	}

	void Update ()
	{
		
	}

	public void Selected(bool value)
	{
		if (!value)
		{
			img.enabled = true;
		}
		else
		{
			// int.Parse throws for a non-numeric picNum before anything is written.
			UserDataScript.instance.picToggled (int.Parse (picNum));
			string[] lines = { picNum };
			img.enabled = false;
			// WriteAllLines overwrites the file, so only the latest choice is kept.
			File.WriteAllLines (Application.persistentDataPath + "/ProfilePicNum.txt", lines);
		}
	}

}
