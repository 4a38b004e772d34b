/*
 * Holds the player's profile, shown in input fields and mirrored in public user* strings. It loads
 * the profile from server XML in DataFetched or ShortDataFetched, and checks and uploads edits
 * through DataSubmitted and the UpdateUser coroutine. Each load, and each successful upload,
 * rewrites LocalUsername.txt in persistentDataPath with "last first". userRegistered is worked out
 * from which fields are non-empty. The device id from SetID leads every request query.
 */
using UnityEngine;
using System.Collections;
using System.Xml;
using System.Text;
using UnityEngine.UI;
using InControl;




public class UserDataScript : MonoBehaviour {
	public GameObject loadingScreen;
	/// <summary>
	/// Set only through SetID and placed straight after "udid=" in each request URL, so it must be
	/// set before any upload.
	/// </summary>
	string uniqueID = string.Empty;
	/// <summary>
	/// UpdateUser sets this back to false after the server accepts an update.
	/// </summary>
	public bool dataLock = false;
	public InputField firstName;
	public InputField lastName;
	public InputField cellNo;
	public InputField address;
	public InputField city;
	public InputField zip;
	public InputField houseNo;
    public InputField email;
    public string userZip = string.Empty;
	public string gameThriveId = string.Empty;
	string url = "apps.quizhost.example/Mondial/";
	public string userFirstName = string.Empty;
	public string userLastName = string.Empty;
	public string userCellNo = string.Empty;
	public string userAddress = string.Empty;
    public string userHouseNo = string.Empty;
    public string userCity = string.Empty;
    public string userEmail = string.Empty;
    public bool userRegistered = false;
	public string userPts = "";
	public int profilePicNum = 0;
    public bool ageConfirmed;
    public Toggle newsToggle;

    /// <summary>
    /// Assigned in Awake, so other scripts can reach it only after this object has woken.
    /// </summary>
    public static UserDataScript instance;

	void Awake() {
		instance = this;
		uniqueID = string.Empty;

	}


	// Update is called once per frame
	void Update () {

	}
	
	public void SetID( string id )  {
		Debug.Log ("ID:" + id);
		uniqueID = id;
	}

	public bool isRegistered(){
		return userRegistered;
	}

	public string GetID() {
		return uniqueID;
	}

	public void CorrectData(){
	}
	/// <summary>
	/// Copies each XML value, passed through ReverseStr.CompleteReverse, into its input field and
	/// then into the matching user* string. firstName, lastName, cellNumber, address, city and zip
	/// are read without a null check. houseNumber, email and flgNewsLetter may be absent: the two
	/// text fields are then cleared, and the toggle keeps its state.
	/// </summary>
	public void DataFetched(XmlDocument xmlDoc)  {
		Debug.Log ("data fetched=" + xmlDoc.InnerXml);
		MainPanelScript mainPanel = MainPanelScript.instance;
		XmlNode firstNameXml = xmlDoc.SelectSingleNode ("/Response/User/firstName");
		XmlNode lastNameXml = xmlDoc.SelectSingleNode ("/Response/User/lastName");
		XmlNode cellNoXml = xmlDoc.SelectSingleNode ("/Response/User/cellNumber");
		XmlNode addressXml = xmlDoc.SelectSingleNode ("/Response/User/address");
		XmlNode houseNoXml = xmlDoc.SelectSingleNode ("/Response/User/houseNumber");
		XmlNode cityXml = xmlDoc.SelectSingleNode ("/Response/User/city");
		XmlNode zipXml = xmlDoc.SelectSingleNode ("/Response/User/zip");
        XmlNode emailXml = xmlDoc.SelectSingleNode("/Response/User/email");
        XmlNode newsletterXml = xmlDoc.SelectSingleNode("/Response/User/flgNewsLetter");


        firstName.text = ReverseStr.CompleteReverse(firstNameXml.InnerText);
		userFirstName = firstName.text;
		lastName.text = ReverseStr.CompleteReverse(lastNameXml.InnerText);
		userLastName = lastName.text;
		cellNo.text = ReverseStr.CompleteReverse(cellNoXml.InnerText);
		userCellNo = cellNo.text;
		address.text = ReverseStr.CompleteReverse(addressXml.InnerText);
		userAddress = address.text;

        // The toggle turns on only when the text is exactly "true".
        if (newsletterXml != null)
            newsToggle.isOn = newsletterXml.InnerText == "true";
        if (houseNoXml != null) 
            houseNo.text = ReverseStr.CompleteReverse(houseNoXml.InnerText);
		else {
			houseNo.text = string.Empty;
		}

        if (emailXml != null)
        {
            email.text = ReverseStr.CompleteReverse(emailXml.InnerText);
        }
        else {
			email.text = string.Empty;
			Debug.Log ("NO EMAIL!");
		}
        userEmail = email.text;
		userHouseNo = houseNo.text;
        city.text = ReverseStr.CompleteReverse(cityXml.InnerText);
		userCity = city.text;
        zip.text = ReverseStr.CompleteReverse(zipXml.InnerText);
        userZip = zip.text;
		// Registered only if first name, last name, cell, address and city are all non-empty. For
		// example, an empty city gives false. House number, email and zip do not count.
		userRegistered = true;
		if (userFirstName == string.Empty)
			userRegistered = false;

		if (userLastName == string.Empty)
			userRegistered = false;

		if (userCellNo == string.Empty )
			userRegistered = false;

		if (userAddress == string.Empty )
			userRegistered = false;

		if (userCity == string.Empty)
			userRegistered = false;



		// With last name L and first name F, the file holds the single line "L F" and any earlier
		// content is replaced.
		string[] lines = {userLastName + " " + userFirstName }; //added user name locally

        System.IO.File.WriteAllLines(Application.persistentDataPath +"/LocalUsername.txt", lines);
    }

    /// <summary>
    /// Lighter load that reads only the store URL, the optional age flag and the two names.
    /// Registration here depends on the names alone.
    /// </summary>
    public void ShortDataFetched(XmlDocument xmlDoc)
    {

        // StoreUrl must be present. It is stored in the static DataManager.storeUrl.
        string storeURL = xmlDoc.SelectSingleNode("/Response/StoreUrl").InnerText;
        DataManager.storeUrl = storeURL;
        XmlNode ageXml = xmlDoc.SelectSingleNode("/Response/User/flgEnter");
        if (ageXml != null)
          ageConfirmed = ageXml.InnerText == "true";

        MainPanelScript mainPanel = MainPanelScript.instance;
        XmlNode firstNameXml = xmlDoc.SelectSingleNode("/Response/User/firstName");
        XmlNode lastNameXml = xmlDoc.SelectSingleNode("/Response/User/lastName");
                firstName.text = ReverseStr.CompleteReverse(firstNameXml.InnerText);
        userFirstName = firstName.text;
        lastName.text = ReverseStr.CompleteReverse(lastNameXml.InnerText);
        userLastName = lastName.text;

        userRegistered = true;
        if (userFirstName == string.Empty)
            userRegistered = false;

        if (userLastName == string.Empty)
            userRegistered = false;

        string[] lines = { userLastName + " " + userFirstName }; //added user name locally

        System.IO.File.WriteAllLines(Application.persistentDataPath + "/LocalUsername.txt", lines);
    }

    /// <summary>
    /// Checks the same fields that decide registration, plus house number. Email and zip are not
    /// checked. If any is empty, it shows the message and returns before any request is made.
    /// </summary>
    public void DataSubmitted(bool external) {
		MainPanelScript mainPanel = MainPanelScript.instance;
		bool error = false;
		if (firstName.text == string.Empty )
			error = true;
		
		if (lastName.text == string.Empty )
			error = true;

		if (cellNo.text == string.Empty )
			error = true;

		if (address.text == string.Empty )
			error = true;

		if (city.text == string.Empty)
			error = true;

		if (houseNo.text == string.Empty)
			error = true;
		
		if (error )	{
			// Passes this object to SetLast before the message opens.
			mainPanel.SetLast(this.gameObject);
			mainPanel.OpenMsg ("נא למלא את כל השדות");
			return;
		}
		StartCoroutine (UpdateUser(external));
	}

	/// <summary>
	/// Sends the current gameThriveId for this udid and waits for the reply. The parsed error state
	/// and message stay local to the coroutine.
	/// </summary>
	public IEnumerator UpdateGameThriveId()
	{
		MainPanelScript mainPanel = MainPanelScript.instance;
		string errorMsg = string.Empty;
		// A null id becomes empty so that escaping and concatenation get a string.
		if (gameThriveId == null)
			gameThriveId = string.Empty;
		
		Encoding utf8 = Encoding.UTF8;
		string fullUrl = uniqueID  + "&gameThriveId=" + WWW.EscapeURL (gameThriveId, utf8) ;
		
		fullUrl = url + "UpdateGameThriveId.aspx/?udid=" + fullUrl;
		
		if (!fullUrl.StartsWith("http://") )
		{
			fullUrl = "http://" + fullUrl;
		}
		
		WWW updatedUser = new WWW(fullUrl);
		XmlDocument xmlDoc = new XmlDocument();
		// Yields once per frame until the request finishes.
		while (!updatedUser.isDone) {
			yield return null;
		}
		bool error = !string.IsNullOrEmpty (updatedUser.error);
		if (error) {
			errorMsg = "עקב בעיית חיבור לא ניתן לקלוט את פרטיך כעת, אנא ודא שמכשירך מחובר לרשת האינטרנט ונסה שנית.";
		}
		
		
		
		
		if (!error) {
			xmlDoc.LoadXml (updatedUser.text);
			// The reply counts as a failure only when /Response/Error is exactly "true".
			// /Response/Message then becomes the message.
			XmlNode errorNode = xmlDoc.SelectSingleNode("/Response/Error");
			if (errorNode.InnerText == "true")
			{		
				error = true;
				XmlNode messageNode = xmlDoc.SelectSingleNode("/Response/Message");
				errorMsg = messageNode.InnerText;
                }
		}
	}

	/// <summary>
	/// Uploads the edited fields. The user* strings and the local name file are updated only once
	/// the server accepts the update, and then a success or error message is shown.
	/// </summary>
	IEnumerator UpdateUser(bool external)  {
        Debug.Log("UpdateUser=" + external);
		MainPanelScript mainPanel = MainPanelScript.instance;
		string firstNameRev = ReverseStr.CompleteReverse (firstName.text);
		string lastNameRev = ReverseStr.CompleteReverse (lastName.text);
		string cellNoRev = ReverseStr.CompleteReverse (cellNo.text);
		string addressRev = ReverseStr.CompleteReverse (address.text);
		string houseNoRev = ReverseStr.CompleteReverse (houseNo.text);
		string cityRev = ReverseStr.CompleteReverse (city.text);
        string emailRev = ReverseStr.CompleteReverse(email.text);
        var news = newsToggle.isOn ? "true" : "false";
        string zipRev;
        // A zip field holding exactly this literal text is sent as an empty zip.
        if (zip.text == "לא חובה")
            zipRev = string.Empty;
        else
		zipRev = ReverseStr.CompleteReverse (zip.text);


        string errorMsg = string.Empty;
		if (gameThriveId == null)
			gameThriveId = string.Empty;

		Encoding utf8 = Encoding.UTF8;
		// Each text value is escaped with UTF-8 after CompleteReverse. flgNewsLetter is sent
		// unescaped as "true" or "false".
		string fullUrl = uniqueID + "&firstName=" + WWW.EscapeURL (firstNameRev, utf8) + "&lastName=" + WWW.EscapeURL (lastNameRev, utf8) + 
			"&cellNumber=" + WWW.EscapeURL (cellNoRev, utf8) + "&address=" + WWW.EscapeURL (addressRev, utf8) + "&city=" + WWW.EscapeURL (cityRev, utf8) 
			+ "&zip=" + WWW.EscapeURL (zipRev, utf8) + "&houseNumber=" + WWW.EscapeURL (houseNoRev, utf8)  
			+ "&gameThriveId=" + WWW.EscapeURL (gameThriveId, utf8) + "&email=" + WWW.EscapeURL (emailRev, utf8) 
            + "&flgNewsLetter=" + news;

        fullUrl = url + "UpdateUser.aspx/?udid=" + fullUrl;
		
		if (!fullUrl.StartsWith("http://") )
		{
			fullUrl = "http://" + fullUrl;
		}

        Debug.Log(fullUrl);
		WWW updatedUser = new WWW(fullUrl);
		XmlDocument xmlDoc = new XmlDocument();
		// The loading screen covers only the wait for the reply. It is hidden before the reply is
		// checked.
		loadingScreen.SetActive (true);
		while (!updatedUser.isDone) {
			yield return null;
		}
		loadingScreen.SetActive (false);
        Debug.Log("UpdateUser=" + updatedUser.text);

        // A transport error and a server-reported error both lead to the same message path below.
        bool error = !string.IsNullOrEmpty (updatedUser.error);
		if (error) {
			errorMsg = "עקב בעיית חיבור לא ניתן לקלוט את פרטיך כעת, אנא ודא שמכשירך מחובר לרשת האינטרנט ונסה שנית.";
		}




		if (!error) {
			xmlDoc.LoadXml (updatedUser.text);
			XmlNode errorNode = xmlDoc.SelectSingleNode("/Response/Error");
			if (errorNode.InnerText == "true")
			{		
				error = true;
				XmlNode messageNode = xmlDoc.SelectSingleNode("/Response/Message");
				errorMsg = messageNode.InnerText;
			}
			else
			{
				// The cached values change only here, so a rejected upload leaves the previous
				// profile in the user* strings.
				userFirstName = firstName.text;
				userLastName = lastName.text;
				userCellNo = cellNo.text;
				userAddress = address.text;
				userHouseNo = houseNo.text;
				userCity = city.text;
                userEmail = email.text;
				userZip = zip.text;
				string[] lines = {userLastName + " " + userFirstName }; //added user name locally

                System.IO.File.WriteAllLines(Application.persistentDataPath +"/LocalUsername.txt", lines);
            }
		}
		
		// On success it shows a confirmation, closes the popup, returns to the opening panel,
		// marks the user registered and clears dataLock.
		if (error) {
            Debug.Log(errorMsg.Length);
			mainPanel.OpenMsg (errorMsg);
		} else {
            mainPanel.OpenMsg ("פרטיך נקלטו בהצלחה!");
			PopPanelScript.instance.ClosePop();
			mainPanel.OpenOpeningPanel();
			userRegistered = true;
			dataLock = false;
			CorrectData ();
		}
	}
	
    /// <summary>
    /// Stores the chosen picture index as given, with no range check.
    /// </summary>
    public void picToggled(int picNum)
    {
        profilePicNum = picNum;
    }

}
