/*
 * Checks the required profile fields, copies every field into UserDataScript's fields and then
 * calls DataSubmitted(true).
 */
using UnityEngine;
using UnityEngine.UI;

public class ProfileFieldsScript : MonoBehaviour 
{

	public InputField fName , lName , street , houseNo , cellNo , email , city , zip;

	public Toggle newsToggle;

	public void Submit ()
	{
        Debug.Log("SUBMITTING!");
		// Email and zip are optional. Only exactly empty text fails, so whitespace passes.
		bool anyError = false;
		if (fName.text == string.Empty)
		{
			anyError = true;
		}
		if (lName.text == string.Empty)
		{
			anyError = true;
		}	
		if (street.text == string.Empty)
		{
			anyError = true;
		}
		if (houseNo.text == string.Empty)
		{
			anyError = true;
		}
		if (cellNo.text == string.Empty)
		{
			anyError = true;
		}
		if (city.text == string.Empty)
		{
			anyError = true;
		}

		if (anyError)
		{
			MainPanelScript.instance.OpenMsg ("נא למלא את כל השדות");
			return;
		}

		UserDataScript userData = UserDataScript.instance;
		userData.firstName.text = fName.text;
		userData.lastName.text = lName.text;
		userData.address.text = street.text;
		userData.houseNo.text = houseNo.text;
		userData.cellNo.text = cellNo.text;
		userData.city.text = city.text;
		userData.zip.text = zip.text;
		userData.email.text = email.text;
		userData.newsToggle.isOn = newsToggle.isOn;

		// Runs only after every required field is non-empty and all values have been copied.
		userData.DataSubmitted (true);
	}

	void Start ()
	{
		
	}

	void Update()
	{
		
	}
}
