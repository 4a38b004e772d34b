using UnityEngine;
using UnityEngine.UI;

public class ProfileFieldsScript : MonoBehaviour 
{

	public InputField fName , lName , street , houseNo , cellNo , email , city , zip;

	public Toggle newsToggle;

	/// <summary>
	/// Every field except zip and email is required. Nothing is copied to UserDataScript until all
	/// of them are filled in.
	/// </summary>
	public void Submit ()
	{
        Debug.Log("SUBMITTING!");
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

		UserDataScript x = UserDataScript.instance;
		x.firstName.text = fName.text;
		x.lastName.text = lName.text;
		x.address.text = street.text;
		x.houseNo.text = houseNo.text;
		x.cellNo.text = cellNo.text;
		x.city.text = city.text;
		x.zip.text = zip.text;
		x.email.text = email.text;
		x.newsToggle.isOn = newsToggle.isOn;

		x.DataSubmitted (true);
	}

	void Start ()
	{
		
	}

	void Update()
	{
		
	}
}
